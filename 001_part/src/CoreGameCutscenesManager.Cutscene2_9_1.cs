/*
 * Plays a two-phase dialogue cutscene around a stage battle: one conversation after the game field
 * is ready, and another after victory. Each dialogue step reuses sprite slot 0 of the cutscenes
 * panel. It sets that slot's sprite, scale and position, mirrors the text bubble toward the
 * speaker's side, sets the speaker title, then starts the text reveal as a job and polls it every
 * frame. The shared _textAppearSlowlyJob field is overwritten for each line, and lines play
 * strictly in order. Midway, slot 1 briefly shows the stage boss's portrait. The panel is hidden
 * while the battle plays and again at the very end.
 */
using System.Collections;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    /// <summary>
    /// Everything runs sequentially inside one coroutine, so the order of statements is exactly the
    /// order the player sees, and each line waits for the previous line's reveal.
    /// </summary>
    private IEnumerator Cutscene2_9_1Coroutine()
    {
        // Nothing below runs until WaitForGameFieldSetCoroutine has finished, so the panel only
        // animates in once that wait is over.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        
        // Slot 0 is activated once here and then reused for every speaker in both phases. This
        // method never deactivates it.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        // Scylla keeps scale 1 at x -182. Compare Godfrey, who also stands on the left at x -240
        // but is drawn with x scale -1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-182f, 440f, 0.5f);
        
        // In every step of this method the bubble's x scale follows the speaker's side: a negative
        // localPosition.x (left) pairs with -1, and a positive x (right) pairs with 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        // The reveal is wrapped in a Job, and the loop below yields one frame at a time until
        // Completed is true. The next speaker's setup therefore waits for this line to finish.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Careful! These ridges are really dangerous!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // Only the sprite, transform, bubble scale and title change between speakers. Any other
        // state on slot 0 or the panel carries over from the previous step.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("HA! Luckily, I can fly!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        // Godfrey is mirrored horizontally with x scale -1, and every Godfrey step in this method
        // repeats that scale.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Actually, I would call that more of floating..."));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Are you absolutely sure that this is the right way?"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("My gut feeling tells me so."));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ARGH!! IT'S TOO SCARY!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Guys, let's rest on this snowbank here! It's so fluffy..."));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Slot 1 is used only for the boss. Its sprite comes from the stage's BossUnitId through
        // GetPortraitSpriteByUnit rather than a cutscene sprite name.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // The portrait starts high above the panel at y 1800 and at double scale, ready for the
        // drop tween below.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition =
            new Vector3(0, 1800f, 0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale =
            new Vector3(2f, 2f, 1f);
        // The field shake is fired without waiting and starts at the same moment as the two
        // tweens.
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
        // The true argument makes each tween offset relative. Slot 1 moves by -1600 over 0.3 s,
        // from y 1800 to y 200. Slot 0 moves by -1000 in x, from -240 to -1240. Neither tween is
        // awaited, so the boss's line starts revealing while they run.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, .3f,
            new TweenConfig().localPosition(new Vector3(0f, -1600f, 0), true));
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, .3f,
            new TweenConfig().localPosition(new Vector3(-1000f, 0f, 0), true));

        // The title uses the boss unit's data name, so it matches whichever unit the stage's
        // BossUnitId refers to.
        var unitData =
            SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("BrrrAAAAAHH! WHO DARES SIT ON OLD JINKI?"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // Slot 1 is hidden before Godfrey replies. Its next use would start by setting its
        // position and scale again, as above, so the tweened values left here do not matter.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        // Slot 0 was slid off to the left by the tween. Setting its localPosition again brings it
        // back to -240, 440 for Godfrey.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("AHHH! Everything is alive here I tell you... EVERYTHING!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // The panel is hidden so the battle can be played. The coroutine stays alive and only
        // waits from here on.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
        
        // The after-victory dialogue runs only once WaitForVictoryCoroutine finishes. Until then
        // the coroutine stays suspended at this point.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        // Slot 0 is not re-activated here, so this phase relies on the earlier SetActive(true)
        // still being in effect.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-182f, 440f, 0.5f);
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Touch this... Sit on that?! When are you bunch gonna quit fooling around!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Only the sprite changes for this step. Position, scale, bubble side and title carry over
        // from the previous step, so Scylla keeps speaking.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaSad");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Sigh... I give up!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        // Hiding the panel is the last step, after which the coroutine ends.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
    }
}
