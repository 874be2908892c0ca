/*
 * Plays the scripted dialogue for stage 20-1 as one coroutine on the cutscene manager singleton.
 * It opens the cutscene panel once the game field is set, then steps through the spoken lines one
 * at a time. Before each line it reconfigures the shared portrait slot and the speech bubble, then
 * waits for the typed text to finish. Midway it brings in the stage boss with a screen shake and
 * tweens, closes the panel so the battle can run, and reopens it after victory for the closing
 * exchange.
 */
using System.Collections;
using UnityEngine;
public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    #region Cutscene 20-1: The Crystals Grow
    /// <summary>
    /// Every spoken line follows the same steps on CutsceneSprites[0]: swap its sprite, set its
    /// scale and position, mirror TextBubble to match the side, set the speaker title, then type
    /// the text. The shared field _textAppearSlowlyJob is overwritten for each line. The polling
    /// loops keep a new line from starting until the previous job reports Completed.
    /// </summary>
    private IEnumerator Cutscene2_20_1Coroutine()
    {
        // The panel must not open until the field is ready. Otherwise the portraits and text would
        // be laid out over a board that is still being built.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // Slot 0 is the only portrait used for the whole first exchange, so it is switched on once
        // here and then reconfigured for each speaker.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Right-hand speakers sit at x = 240 and left-hand ones at x = -240 or -182.
        // TextBubble.scale.x is set to +1 or -1 to match, so the bubble faces the current
        // speaker's side.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        // TextAppearSlowlyCoroutine runs inside a Job rather than a yield, so this coroutine
        // checks Completed itself. It yields one frame per check until the text has finished.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("CRYSTALS!", true));
        while (!_textAppearSlowlyJob.Completed) 
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy"); 
        // A negative X scale mirrors the sprite horizontally. Later right-side lines set it back
        // to 1, because scale carries over between lines on this shared slot.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeah! They are really tall!!!", true));
        while (!_textAppearSlowlyJob.Completed) 
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Scylla, do you feel anything from the crystals?", true));
        while (!_textAppearSlowlyJob.Completed)
        yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Scylla stands at x = -182 on the left with an unflipped sprite, while the bubble is
        // still mirrored with -1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("They do feel powerful.. but.. I don't think I can do anything with the power..", true));
        while (!_textAppearSlowlyJob.Completed) 
            yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Try focusing on it! I'm sure you can..", true));
        while (!_textAppearSlowlyJob.Completed) 
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I can't! Argh!", true));
        while (!_textAppearSlowlyJob.Completed) 
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Don't play with that blob!", true));
        while (!_textAppearSlowlyJob.Completed) 
            yield return null;
        
        // Slot 1 holds the boss portrait, which is taken from StageData.BossUnitId rather than a
        // named cutscene sprite. It starts at y = 1800 at double size.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0, 1800f, 0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
        // The shake and both tweens are started without waiting, so the boss line below begins
        // typing while they are still moving.
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
        // The true flag makes the offset relative to the current position. Over 0.3 s the boss
        // moves from y = 1800 to 1800 - 1550 = 250.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0, -1550f, 0), true));
        // The last speaker, Ross at x = 240, is pushed by the same relative means to x = 1240,
        // making way for the boss.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000f, 0, 0), true));

        // The boss's display name comes from its local unit data, so the title follows whatever
        // unit the stage sets as boss.
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name; 
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("BRAAAAAIIIINNNSSSSS....", true));
        while (!_textAppearSlowlyJob.Completed) 
            yield return null;
        
        // The panel is closed here so the battle can be played. The coroutine then stays suspended
        // until the win.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

        // If victory never comes, the closing dialogue below is never shown.
        yield return StartCoroutine(WaitForVictoryCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        // The boss portrait is hidden for the closing exchange, since only slot 0 is used from
        // here on.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // This absolute position also undoes the +1000 offset the entrance tween left on slot 0.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // The closing exchange reuses the same per-line steps as the opening one, alternating Ross
        // on the right with Scylla on the left.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Phew... Scylla, are you alright?", true));
        while (!_textAppearSlowlyJob.Completed) 
            yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I'm fine! Let's keep moving, we have to reach Xenoasia!", true));
        while (!_textAppearSlowlyJob.Completed) 
            yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("But the vision the Golem gave you.. your powers...", true));
        while (!_textAppearSlowlyJob.Completed) 
            yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We can move on with just you and Bob! Let's go!", true));
        while (!_textAppearSlowlyJob.Completed) 
            yield return null;
        
        // Only the panel's animate-out is called at the end. Slot 0 is left active, holding its
        // last sprite and position.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
    }
    #endregion
}
