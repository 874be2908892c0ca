/*
 * Plays two scripted dialogue cutscenes, each split into an opening part and a closing part around
 * a battle. Each method waits for WaitForGameFieldSetCoroutine and opens the cutscenes panel. It
 * then steps through dialogue lines: for each it sets the speaker sprite with its scale and
 * position, the text bubble's horizontal flip and the title, then starts TextAppearSlowlyCoroutine
 * through Job.Make and polls Completed once per frame. After the opening lines the panel is
 * animated out, and the method waits for WaitForVictoryCoroutine before animating it back in for
 * the closing lines. Both methods share state through the CutscenesPanel singleton and the
 * _textAppearSlowlyJob field, so anything a step does not set carries over from the step before
 * it.
 */
using System.Collections;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    /// <summary>
    /// The yields make each step run only after the one before it is done, so the order of the
    /// statements fixes the order of the lines on screen.
    /// </summary>
    private IEnumerator Cutscene2_1_6Coroutine()
    {
        // yield return StartCoroutine suspends this coroutine until WaitForGameFieldSetCoroutine
        // has finished, so the panel does not open before that.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        CutscenesPanel.Instance.AnimateIn();

        // Slot 0 is the speaker slot that is reused for every line. Activating it here makes it
        // visible whatever state an earlier cutscene left it in.
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        // Positions are in the panel's local space. A positive x such as 240 puts the speaker on
        // one side and a negative x such as -182 on the other, at height 440 and z 0.5.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);

        // The bubble scale is not set for this first line, so it keeps whatever value the panel
        // already had.
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        // The job field is replaced for each line. The loop below yields null, so Completed is
        // checked again once per frame, and the next line's sprite and title changes wait until
        // this text job reports completion.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Where are we! It looks like a sort of garden!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);

        // Setting the bubble's x scale to -1 mirrors it horizontally. In this method, -1 is paired
        // with speakers at negative x and 1 with speakers at positive x.
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yes.. there doesn't seem to be anything here though... maybe it's an.."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290, 440, 0.5f);

        // Slot 1 is switched on only for this joint line, so two characters show at once. Its x
        // scale of -1 mirrors the sprite, which sits at -290, opposite slot 0 at 290.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(-290, 440, 0.5f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Bob and Godfrey";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ambush!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The boss portrait comes from GetPortraitSpriteByUnit with the stage's BossUnitId rather
        // than from a named cutscene sprite. It is drawn larger (1.5) and lower (y 150) than the
        // dialogue sprites.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-180, 150, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        // Slot 1 is turned off again so only the boss remains; nothing later in this method
        // reactivates it.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);

        // The same BossUnitId is used to look up the unit data whose Name becomes the title, so
        // the portrait and the name come from one id.
        UnitData unitData = UnitDataService.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);

        CutscenesPanel.Instance.TitleTextMesh.text = unitData.Name;

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Welcome to my garden! It'll be your doom!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // AnimateOut(false) closes the panel before the wait below. The closing half begins only
        // once WaitForVictoryCoroutine finishes.
        CutscenesPanel.Instance.AnimateOut(false);

        yield return StartCoroutine(WaitForVictoryCoroutine());

        CutscenesPanel.Instance.AnimateIn();

        // No sprite, scale, bubble or title is set before this line. It is therefore shown with
        // the boss portrait at 1.5 scale, the bubble at -1 and the boss name still in place from
        // before the battle.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You... defilers..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobRossAngry");
        // Resetting the scale to Vector3.one is needed because slot 0 still carries the boss
        // portrait's 1.5 scale; without it this sprite would be drawn enlarged.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("The corrupt energy... It seemed to be emanating from that Fleur... Now it's gone!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Then let's get out of here and try to find its roots!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobRossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Where should we go next?"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's check out the beach and the channel. Maybe we can find a boat there to get to the mainland."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Only the sprite, position, scale and title change here. The bubble keeps the x scale of
        // 1 set for the previous speaker at positive x, which matches this x of 240.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Good Idea! I love the sea!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ugh... I hate boat rides..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The method ends with the panel closing and slot 0 still active with the last sprite.
        // Cutscene2_2_1Coroutine activates slot 0 and assigns its sprite afresh at its start.
        CutscenesPanel.Instance.AnimateOut(false);
    }

    /// <summary>
    /// Follows the same pattern as Cutscene2_1_6Coroutine but uses only slot 0. Slot 1 is never
    /// touched, and most steps reassign slot 0's sprite, scale and position before their line.
    /// </summary>
    private IEnumerator Cutscene2_2_1Coroutine()
    {
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        CutscenesPanel.Instance.AnimateIn();

        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        // The bubble scale is not set before this first line, so it carries over from whatever the
        // panel last used.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wow, look at this beach Bob! The sands are so white!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("This is no time to play! I did not bring you along for fun! Let's check out that ..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");
        // Here the bubble flips to x scale 1, with Bob at positive x 290. The next step flips it
        // back to -1 for Godfrey at -240.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290, 440, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Woohoo! Chubby G, let's swim!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("godfreyHappy");
        // An x scale of -1 mirrors Godfrey's sprite here, while the same sprite at 240 in the
        // first cutscene uses scale 1.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeaaah!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // This second Godfrey line reuses the sprite, bubble and title from the step above, so
        // only a new text job is started.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wait ... who are you calling fat! We're exactly the same size, you and I!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... Chubby G? We're on a first initial basis now are we??"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("AhhhH!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Only the sprite, scale, position and title are set. The bubble keeps the x scale of -1
        // from the Godfrey step above.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Slimes!?"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.AnimateOut(false);

        // As in the first cutscene, the panel is closed and the closing dialogue waits until
        // WaitForVictoryCoroutine completes.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        CutscenesPanel.Instance.AnimateIn();

        // The closing half sets a new speaker straight after AnimateIn. The first cutscene, by
        // contrast, opened its closing half on the leftover boss portrait.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Looks like the creatures here are also affected by the corrupt energy..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobRossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmmm... Okay... Lead the way!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Closing the panel is the last step, and the coroutine finishes here.
        CutscenesPanel.Instance.AnimateOut(false);
    }
}
