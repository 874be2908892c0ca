/*
 * Plays two scripted dialogue scenes over the game field. Each is split by a battle: an opening
 * exchange, a boss entrance, then a closing exchange after the win. Each coroutine waits for the
 * field, opens CutscenesPanel, and shows one line at a time. For each line it points
 * CutsceneSprites slot 0 at a speaker sprite, places and mirrors it, sets the title to the
 * speaker's name, and runs TextAppearSlowlyCoroutine through a Job kept in the shared
 * _textAppearSlowlyJob field. The boss entrance uses slot 1 for the boss portrait, slides speakers
 * away with relative Go.to tweens and shakes the field. Between the halves the panel animates out
 * and the coroutine blocks on WaitForVictoryCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using MelveLor;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    /// <summary>
    /// Three-character exchange with Scylla, Ross, Bob and Godfrey, followed by the boss entrance,
    /// and then a post-victory exchange. It uses sprite slots 0, 1 and 2 and leaves slot 0 active
    /// at the end.
    /// </summary>
    private IEnumerator Cutscene2_19_1Coroutine()
    {
        // Nested StartCoroutine with yield return suspends this coroutine until the field
        // coroutine finishes, so nothing below touches the panel or the GameField shake early.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
        // Slot 0 is switched on explicitly before use, so the scene does not depend on whatever
        // state an earlier cutscene left it in.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaSad");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f,1f,1f);
        // Speakers alternate between two mirrored spots at the same height. Here Scylla is at x
        // 182 on the right and Ross at x -240 on the left, and the text bubble x scale is flipped
        // to match the side.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        // The field is overwritten for every line, so it always refers to the job of the line
        // currently being typed out.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Everything looks so... dead..", true));
        // The dialogue advances only once the job reports Completed. The loop checks once per
        // frame by yielding null, so the next speaker setup never overlaps the previous line.
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rosshappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f,440f,0.5f);
        // A bubble x scale of -1 mirrors the text bubble for a speaker placed at a negative x. The
        // right-side speakers above and below reset it to 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Bob! Godfrey! Go see if you can find anyone left behind!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaSad");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Maybe Xenoasia IS right, everything IS hopeless...", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rosshappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Don't say that... I'm sure everything will become clear once we get to the crystals...", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        // Bob takes over slot 0 on the right at x 290. The bubble scale is not set for this line,
        // so it keeps the -1 that was set for Ross just before.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290f,440f,0.5f);
        // Slot 2 is used only for this joint line. It shows Godfrey mirrored by the -1 x scale at
        // x -290, opposite Bob, so both share one title.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].transform.localScale = new Vector3(-1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].transform.localPosition = new Vector3(-290f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob and Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("AHHHHHH!!!!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        // Slot 1 holds the boss portrait, chosen from the stage setup's BossUnitId rather than by
        // a fixed sprite name.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // Starts well above the view at y 1800, doubled in size, with z 0.4 against the speakers'
        // 0.5.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0,1800f,0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f,2f,1f);
        // The shake is started in the same frame as the tweens below, so the boss landing and the
        // field shake begin together.
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
        // The true flag makes the offset relative. Over 0.3 seconds the portrait moves from y 1800
        // by -1550 and comes to rest at y 250, with x and z unchanged.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig()
            .localPosition(new Vector3(0f,-1550f,0f), true));
        // Relative push of Bob sideways: from x 290 by +1000 to x 1290, which moves him out of the
        // speaker spot while the boss speaks.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig()
            .localPosition(new Vector3(1000f,0f,0f), true));
        // Godfrey in slot 2 is pushed the other way, from x -290 by -1000 to x -1290.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].transform, 0.3f, new TweenConfig()
            .localPosition(new Vector3(-1000f,0f,0f), true));
        // The boss title comes from the unit data looked up by the same BossUnitId that picked the
        // portrait, so the name and picture stay matched.
        var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("DEATH DEATH DEATH DEATH!!!!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // Only slots 1 and 2 are hidden after the boss line. Slot 0 stays active and is moved back
        // by the absolute position set for Scylla just below, which undoes the +1000 push.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaSad");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("See?? HOPELESS!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // The panel is put away before waiting, so play proceeds during the battle. Nothing
        // further in this coroutine runs until WaitForVictoryCoroutine completes.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
        yield return StartCoroutine(WaitForVictoryCoroutine());
        // Reopens the panel for the post-battle lines. Slot 0 was never deactivated, so it only
        // needs a new sprite and position.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
        // The sprite names passed here are looked up by DynamicAssetsManager exactly as written,
        // including their letter case.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("The undead creatures here are getting a lot more powerful, Xenoasia could already be at the Crystals!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        // Bob is shown on the left mirrored with sprite x scale -1, and the bubble is mirrored to
        // match. Godfrey then returns to the right with both scales at 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Then we'd better hurry!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Scylla, let's go!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f,1f,1f);
        // Scylla is placed at x -182, the mirror of her earlier x 182, so the bubble is flipped
        // for the left side.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Sure.. let's go..", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // The scene ends with the panel animated out. The last sprite and title set here stay on
        // the panel objects until another cutscene overwrites them.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
    }
    
    /// <summary>
    /// Two-line opening, boss entrance, Bob's reaction, then a four-line post-victory exchange.
    /// This scene only ever uses sprite slots 0 and 1.
    /// </summary>
    private IEnumerator Cutscene2_19_7Coroutine()
    {
        // As in the other scene, the panel and field are not touched until the field coroutine has
        // finished.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Look! I can see the crystals! Just over those hills!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeah.. let's try to get there without attracting any attention..", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // Same boss entrance as the other scene: portrait by BossUnitId in slot 1, starting at y
        // 1800 at double scale, then a relative -1550 drop to y 250 in 0.3 seconds alongside a
        // shake of 25.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0,1800f,0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f,2f,1f);
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig()
            .localPosition(new Vector3(0f,-1550f,0f), true));
        // Only one speaker is on screen here. Scylla, last placed at x -182, is pushed a relative
        // -1000 to x -1182, off toward the side she stands on.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig()
            .localPosition(new Vector3(-1000f,0f,0f), true));
        // The title shows the boss unit's Name, looked up by the same id as the portrait.
        var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ACCEPT THE SILENCE OF DEATH, MORTALS.", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // Hiding the portrait leaves slot 0 at its pushed position until the next absolute
        // localPosition puts Bob back at x 240.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I don't want to die!!!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // Hands control back to the battle. The closing lines below wait for
        // WaitForVictoryCoroutine to finish.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
        yield return StartCoroutine(WaitForVictoryCoroutine());
        
        // The panel reopens with slot 0 still active from before the battle.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Urgh, we barely made it... Is everyone alright?", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        // Bob on the left uses mirrored sprite and bubble scales of -1. Godfrey and Ross on the
        // right use 1, and Scylla on the left flips only the bubble.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yes!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Could be better!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f,440f,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's get this over and done with...", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // Closes the panel after Scylla's final line. This is the last statement, so the coroutine
        // ends here.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
    }
}
