/*
 * Plays this stage's cutscene in two halves. The first is a dialogue shown once the game field is
 * ready; then the panel closes and the method waits for victory before a second dialogue. Each
 * line is staged on the shared CutscenesPanel: the code swaps the sprite, position, scale, bubble
 * facing and title on its sprite slots. It then starts TextAppearSlowlyCoroutine through Job.Make
 * and polls that job every frame until it completes. The shared _textAppearSlowlyJob field holds
 * only the current line, so each line finishes before the next one replaces it. Slot 0 carries
 * most speakers, and slot 1 is switched on only where a second figure appears.
 */
using System.Collections;
using System.Collections.Generic;



using UnityEngine;


public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    #region Coroutines

    #region Cutscene 2_9_7 - final one

    /// <summary>
    /// The scene is spread across frames by yielding between steps, so typed text, tweens and the
    /// battle all run while it waits. Panel, asset and data singletons are fetched at every step,
    /// so each must exist when its step runs.
    /// </summary>
    private IEnumerator Cutscene2_9_7Coroutine()
    {
        // Blocks until WaitForGameFieldSetCoroutine finishes, so the panel opens only once the
        // field is set; the ShakeField call further down also goes through the GameField
        // singleton.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        // Sprites are fetched by string name from DynamicAssetsManager, so each name here has to
        // match a cutscene sprite that manager can return.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        // Layout rule used throughout: a speaker placed at negative x (left side) is paired with a
        // text bubble whose x scale is -1, mirroring it toward them, while a speaker at positive x
        // gets 1. Here Ross sits left at -240, so the bubble flips.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new UnityEngine.Vector3(-240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        // Job.Make starts the typing coroutine; the loop below yields one frame at a time until
        // the job reports Completed, holding the scene on this line.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We're finally at the top! I never want to do that again!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new UnityEngine.Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Uhh Ross, you have wings too you know...?"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        // Slot 1 shows the boss portrait looked up by the stage's BossUnitId, parked far above the
        // view at y 1800 and drawn at double scale.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new UnityEngine.Vector3(0f, 1800f, 0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new UnityEngine.Vector3(2, 2, 1);

        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
        // GoKit relative tween (the true flag): the portrait drops by 1650 over 0.3 s and lands at
        // y 150, while the tween below pushes slot 0 right by 1000, from x 240 to 1240. The field
        // shake of 25 starts together with the drop.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig()
            .localPosition(new Vector3(0f, -1650f, 0f), true));

        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig()
            .localPosition(new Vector3(1000f, 0, 0), true));

        // The title uses the Name from local unit data for the same BossUnitId, so the portrait
        // and the name both follow the stage setup.
        var boss = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = boss.Name;

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("*STOMP* Ohh how delightful... Now my meals climb my mountain by themselves!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Hides the boss portrait and puts Bob back at x 240; the position reset is needed because
        // the earlier tween left slot 0 shifted to x 1240.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new UnityEngine.Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Meals.. MEALS?!! TAKE THE BLUE BLOB! He's the most nutritious!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Closes the panel so play can go on; the post-fight dialogue below starts only after
        // WaitForVictoryCoroutine finishes.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

        yield return StartCoroutine(WaitForVictoryCoroutine());

        // Reopens the panel. Slot 0 is not re-activated here because this method never deactivates
        // it, so only its sprite and layout are changed.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenorosHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new UnityEngine.Vector3(65f, 500f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoros";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("HA! How entertaining!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new UnityEngine.Vector3(270f, 440f, 0.5f);

        // Two speakers share one title: Scylla in slot 0 at x 270 and Ross in slot 1 at x -270,
        // mirrored about the centre.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new UnityEngine.Vector3(-270f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla and Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Xenoros ..."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Slot 1 is turned off again so Xenoros stands alone at x 65.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenorosHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new UnityEngine.Vector3(65f, 500f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoros";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Roslinda.. how pleasant it is to see you again! Oh and you've unlocked your powers too, Goddess of Light..."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossBigAngry");
        // Ross is flipped with an x scale of -1 and placed left at -150, with the bubble flipped
        // to match, unlike the other sprites, which keep scale 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new UnityEngine.Vector3(-150, 500, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new UnityEngine.Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Roslinda, Goddess of Light";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(-1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeah... AND YOU'RE ABOUT TO BURN IN IT!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenorosHappy");
        // Restores scale 1 after the flip above; without it the Xenoros sprite would be drawn
        // mirrored.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new UnityEngine.Vector3(65f, 500f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoros";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Oh, but your sister here. She's not much more than a little girl isn't she?"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // When the same speaker says several lines in a row, only a new text job is started; the
        // sprite, bubble and title from the previous line remain.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("HAH! You and your guardian don't have the power to slay me AND protect her!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The player's NameForTranslation from persistent user data is concatenated into the line,
        // so this text depends on that User being available.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("If you attack me, she DIES! Along with your friend, " + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + " here... MUAHAHAHA!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaSad");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        // Scylla speaks from the left at -182, so the bubble is mirrored with -1, following the
        // same left-side rule as Ross.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new UnityEngine.Vector3(-182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... ... DO IT ROSS!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenorosHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new UnityEngine.Vector3(65f, 500f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoros";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("HAHAHA! She can't! That's the thing with the Light you see..."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Next we meet, I'll have enough power to deal with BOTH of you... ONCE AND FOR ALL!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Starts an alpha tween on slot 0's object and its children with arguments 0.7, 1 and 0,
        // so Xenoros fades while his exit line types out.
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject, 0.7f, 1f, 0f);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("(disappears in a puff of smoke *poof*)"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Sets slot 0's color back to opaque white, undoing the fade above; without it the next
        // sprite placed in this slot could keep the faded alpha.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = UnityEngine.Color.white;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossCrying");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new UnityEngine.Vector3(-240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("*sobs* I... I.. really couldn't."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        // Scylla moves to the right at 182, so the bubble scale goes back to 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new UnityEngine.Vector3(182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        // The same player-name insertion as earlier; this is the last dialogue line of the scene.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Don't sweat it Ross... I am sure " + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + " is glad to be alive too..."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Closes the panel with the same false argument as the first half, and the coroutine ends.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
    }

    #endregion

    #endregion
}
