/*
 * Plays scripted dialogue for two stages as coroutines on the shared cutscene manager, driving the
 * CutscenesPanel, the GameField and tween calls. Each coroutine waits on
 * WaitForGameFieldSetCoroutine, opens the panel, then repeats one beat per line of dialogue. A
 * beat sets a sprite slot's image, scale and position, the bubble's facing and the speaker title,
 * then starts TextAppearSlowlyCoroutine as a job and polls it each frame. Both coroutines reuse
 * the _textAppearSlowlyJob field, so each line finishes before the next begins. The panel closes,
 * control waits on WaitForVictoryCoroutine, and a second block of dialogue plays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Manages game battle cutscenes.
/// </summary>
public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    #region Cutscene level 2_18_1
    /// <summary>
    /// Runs the 2_18_1 scene in two phases split by WaitForVictoryCoroutine. Only slot 0 and slot 1
    /// of CutsceneSprites are touched, so the panel must expose at least two sprite renderers.
    /// </summary>
    private IEnumerator Cutscene2_18_1Coroutine() {
        // Nothing on the panel is touched until this wait returns, so the dialogue always starts
        // after WaitForGameFieldSetCoroutine finishes.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
        // Slot 0 is switched on only here; every later speaker change in this method reuses it
        // without re-enabling it, including after the victory wait.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        // Speakers on the right use positive x (240 here) with an unflipped bubble. Speakers
        // placed at negative x pair with a bubble scale of (-1, 1, 1), as at the next change.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        // The job is stored in the shared field, and the while loop yields null so Unity resumes
        // it once per frame until Completed becomes true. Without the loop the next speaker's
        // setup would overwrite this line at once.
        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("Lucky we had that nice boatman take us across the sea.", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Each speaker change resets sprite, scale and position together, because the slot keeps
        // whatever the previous beat or tween left on it.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("Let's see if Xenoasia's influence has hit this island as well..", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("I'm afraid of what we may find...", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Slot 1 carries the boss portrait, looked up from the stage's BossUnitId rather than by a
        // cutscene sprite name.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);    
        // The portrait starts at y = 1800 and is scaled 2x. The relative tween below moves it by
        // -1550, so it settles at y = 250 after 0.3 seconds.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0f, 1800f, 0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
        // The field shake and both tweens start in the same frame, and none of them is awaited, so
        // the boss line begins while they are still running.
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -1550f, 0f), true));
        // The second argument true makes the move relative: slot 0, left at x = 240 by the
        // previous Ross beat, slides to x = 1240 to clear the stage for the boss.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000f, 0f, 0f), true));

        // The boss's display name comes from its unit data. The result is dereferenced with no
        // check, so a unit id with no local data would stop the coroutine at this line.
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;

        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("YOU ARE TOO LATE FLESHLINGS.", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Hiding slot 1 removes the boss, and slot 0 is moved back on screen by the explicit
        // position below, undoing the +1000 tween offset.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        // A negative x scale mirrors Bob's sprite as well as the bubble, while Scylla at the left
        // keeps an unmirrored sprite.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("Oh no....", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // The panel is closed before the wait so play resumes during the first phase; the slots
        // keep their last state until the next AnimateIn.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

        // The rest of the method runs only after WaitForVictoryCoroutine completes.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

        // Slot 0 is assumed still active from the first phase, since it is not re-enabled after
        // AnimateIn.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("This isn't good! Let's try to get as many creatures out of here as possible!", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
    }
    #endregion

    #region Cutscene level 2_18_7
    /// <summary>
    /// Runs the 2_18_7 scene, following the same two-phase pattern with a longer closing exchange
    /// after WaitForVictoryCoroutine.
    /// </summary>
    private IEnumerator Cutscene2_18_7Coroutine()
    {
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("I think we've managed to get everyone out... Scylla! We should go and search the beaches before we make our way to the next island!", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // No sprite or title change comes before this beat, so the second line plays as a
        // continuation from Ross.
        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("AND BOB!", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        // Bob sits higher here (y = 500) than the usual 440, with both sprite and bubble mirrored
        // for the left side.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 500f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("Yes?", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // The ShadowflameParticle object is switched off at this point, before Ross's next line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("DON'T TOUCH ANYTHING!", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Godfrey takes the left slot at y = 500, mirrored like Bob, so the same left-side bubble
        // flip applies.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 500f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";

        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("!!!?", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // The boss entrance repeats the 2_18_1 sequence: portrait from BossUnitId at y = 1800,
        // dropping by 1550 to y = 250.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0f, 1800f, 0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -1550f, 0f), true));
        // Here the relative offset is negative: slot 0, left at x = -240 by Godfrey's beat, moves
        // to x = -1240 and leaves to the left.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(-1000f, 0f, 0f), true));

        // Same unchecked lookup as in 2_18_1; the boss must have local unit data for the title to
        // be set.
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;

        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("DEEEEAAAAAATHHH COMES....", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Slot 1 is hidden but keeps its 2x boss scale and tweened position until the final beat
        // resets them.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("Sigh..", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

        // As in the first scene, the second phase waits on WaitForVictoryCoroutine before
        // reopening the panel.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

        // Scylla uses the sad sprite on the left with the mirrored bubble for both of her
        // post-victory lines.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaSad");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("That isn't even funny! I should be able to stop this.. If only I had my powers back...", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("PULL YOURSELF TOGETHER! WE HAVE A DUTY! WE CAN'T BE FREAKING OUT OVER EVERY LITTLE THING!", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaSad");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("Uhh.. ok.. yeah.. You're right.", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Bob now faces unmirrored at x = 290, since slot 0's scale is reset to one after
        // Godfrey's mirrored beat.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290f, 440f, 0.5f);
        // The last beat is the only one that shows two characters at once, using slot 1 as a
        // second speaker instead of the boss.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        // The scale and position reset is needed here: slot 1 still holds the boss's 2x scale and
        // the y = 250 position from the earlier tween.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(-290f, 440f, 0.5f);
        // The bubble scale is not set in this beat, so it keeps the mirrored (-1, 1, 1) value from
        // Scylla's line before.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob and Godfrey";

        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("Ooo...", true)
        );
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // The scene ends with the panel closed and no further waits. Both slots stay active, so a
        // later scene must set or hide them itself.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
    }
    #endregion
}
