/*
 * Runs three scripted dialogue scenes on the shared cutscene panel, each in two halves: one that
 * starts once the game field is ready and one that starts after the battle is won. Each line of
 * dialogue is shown by setting portrait slot 0, the title and the text bubble. The line is then
 * revealed by TextAppearSlowlyCoroutine, which is wrapped in a Job and kept in
 * _textAppearSlowlyJob. The scene polls that job every frame, so lines play strictly one after
 * another. Partway through the first half, a boss entrance uses slot 1, shakes the field and
 * slides slot 0 aside. Between the halves the panel animates out until WaitForVictoryCoroutine
 * returns. The panel and field singletons are shared state that keeps whatever the previous line
 * set, so each speaker block writes every property it depends on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager> {

    /// <summary>
    /// First scene: Scylla and Ross argue, the boss interrupts, and after the win Bob and Godfrey
    /// find that Scylla has gone. The coroutine ends as soon as the panel starts animating out.
    /// </summary>
    private IEnumerator Cutscene2_11_1Coroutine() {
        // Yielding on StartCoroutine suspends this coroutine until the field-setup wait has
        // finished, so the panel is only animated in after that.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0.0F);
        
        // Slot 0 holds the speaking portrait for every line in these scenes. It is activated here
        // and then reconfigured for each speaker.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        // Scylla is placed at x 182 and Ross at x -240. Both use y 440 and z 0.5.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(182F, 440F, 0.5F));
        // An x scale of 1 or -1 mirrors the bubble horizontally. It is written again for each
        // speaker because the panel keeps the last value it was given.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        // The line's reveal is wrapped in a Job and stored in the shared field. The loop below
        // yields until the job's Completed flag is set, which is what holds the next speaker back
        // until this line finishes.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We're moving too slowly!", true));
        // Yielding null resumes on the next frame, so this is a per-frame poll that leaves the
        // game running.
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // Switching speaker overwrites sprite, scale, position, bubble and title together, so none
        // of the previous speaker's values carry over.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(-240F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We really need to think this through! You're rushing into this too much! I know you really want to stop Xenoros, but...", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(182F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("But nothing! If we don't stop him, he'll bring back another powerful ancient being, and there's only one of us that has awakened here! Let's go!", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(-240F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Scylla wait!", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // Boss entrance: slot 1 is used only here. It is activated, given the boss portrait and
        // placed high above the panel at double size.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        // The portrait here and the name below both come from the stage's BossUnitId, so they
        // always refer to the same unit.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // The start position is set absolutely because the tween below is relative: it adds -1550
        // to y, giving 1800 - 1550 = 250 after 0.3 seconds. Without this reset the drop would
        // start wherever slot 1 was last left.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = (new Vector3(0F, 1800F, 0.4F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2, 2, 1);
        // Shakes the game field with argument 25 at the moment the portrait starts to drop.
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25);
        // The true flag makes the GoKit tween relative to the current position. Go.to returns at
        // once, so the boss's line starts while the portrait is still moving.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3F, new TweenConfig().localPosition(new Vector3(0F, -1550F, 0F), true));
        // Slides Ross's portrait 1000 units left, from x -240 to -1240, to make room for the boss.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3F, new TweenConfig().localPosition(new Vector3(-1000F, 0F, 0F), true));
        // Only the name is taken from the unit data. Slot 0's sprite is left unchanged while the
        // boss speaks.
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        // The title now shows the boss's name, and this line plays while slot 1 is visible.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Stop right there!", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // After the boss line, slot 1 is hidden. Slot 0 is given an absolute position again, which
        // puts the speaker back at x -240 after the relative slide moved it off.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(-240F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Not now!", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // The panel leaves for the battle. No sprite is reset here, so the second half sets slot
        // 0's properties before its first line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
        
        // Suspends until WaitForVictoryCoroutine returns. If that wait never finishes, the
        // after-battle dialogue never plays.
        yield return StartCoroutine(WaitForVictoryCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0.0F);
        
        // Slot 0 is not activated again here. It was activated at the start of this scene and is
        // not deactivated by the code shown.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(-240F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I'm glad that's over, now... Scylla, where were we..", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // The same speaker continues, so slot 0, the title and the bubble are left as they are and
        // only the text changes.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Scylla?", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // Bob stands on the right at x 240 with an unmirrored bubble.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(240F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("She's gone!", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        // Godfrey's portrait uses an x scale of -1, which mirrors the image. Any block that
        // follows writes the scale again, so the mirroring does not carry over.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(-240F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Scylla...", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // Starts the panel's exit, after which the coroutine finishes.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
    }

    /// <summary>
    /// Second scene: Scylla finds herself alone, the boss appears, and after the win she admits she
    /// is scared. It has the same two-half structure and per-line polling as the first scene.
    /// </summary>
    private IEnumerator Cutscene2_11_2Coroutine() {
        // Waits for the field to be set before showing anything, as in the other scenes.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0.0F);
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(182F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("C'mon, we haven't got any time to lose, we have to...", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // The same speaker continues, and only the text changes.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ah?", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // Only the sprite is swapped, to show a new expression. Position, scale, bubble and the
        // title Scylla stay as they were set above.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaSad");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ross?", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Anyone?", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // Same boss entrance as in the first scene: slot 1 starts at y 1800 at scale 2, the field
        // shakes with 25, and a relative drop of -1550 lands it at y 250.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = (new Vector3(0F, 1800F, 0.4F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2, 2, 1);
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25);
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3F, new TweenConfig().localPosition(new Vector3(0F, -1550F, 0F), true));
        // Here the slide is +1000 in x, moving Scylla from 182 to 1182, off to the right.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3F, new TweenConfig().localPosition(new Vector3(1000F, 0F, 0F), true));
        // The name lookup uses the same BossUnitId as the portrait above.
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Stop intruder!", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // Hides the boss portrait and restores Scylla with an absolute position, which undoes the
        // earlier relative slide.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(182F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("That was NOT the reply I wanted!", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // Hides the panel for the battle phase.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
        
        // The after-battle part runs only once the victory wait returns.
        yield return StartCoroutine(WaitForVictoryCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0.0F);
        
        // Every slot 0 property is written again, because the battle phase may follow any panel
        // state.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaSad");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(182F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Looks like I'm on my own for a while...", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // Scylla keeps speaking, so only the text changes.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I'm really scared..", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // Ends the scene by starting the panel's exit.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
        
    }

    /// <summary>
    /// Third scene: Scylla is cornered by the boss, Ross arrives, and after the win Ross and
    /// Godfrey scold and reassure her.
    /// </summary>
    private IEnumerator Cutscene2_11_7Coroutine() {
        // The same field-ready wait comes first, before the panel animates in.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0.0F);
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaSad");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(182F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I can't do this anymore... Why can't I awaken my powers?! Argh!", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // Scylla's portrait, title and bubble carry over into this line. The boss block below then
        // changes the title.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Oh no, not another one!", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // Boss entrance with the same numbers as the other scenes, keyed on the stage's
        // BossUnitId.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = (new Vector3(0F, 1800F, 0.4F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2, 2, 1);
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25);
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3F, new TweenConfig().localPosition(new Vector3(0F, -1550F, 0F), true));
        // Scylla slides right by 1000, from x 182 to 1182.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3F, new TweenConfig().localPosition(new Vector3(1000F, 0F, 0F), true));
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        // This line plays under the boss's name while slot 1 is still shown.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Did you think you can stop us, little girl?", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // Ross reuses slot 0, so Scylla's portrait is replaced rather than joined. Its absolute
        // position also cancels the earlier slide.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(-240F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Scylla! Over here!", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // Back to Scylla at x 182 with an unmirrored bubble.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(182F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ross!", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // The panel animates out for the battle.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
        
        // The second half waits here until victory.
        yield return StartCoroutine(WaitForVictoryCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0.0F);
        
        // Ross is set up in full, since this is the first line after the battle.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(-240F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("How could you be so silly? Don't run off like that again! I thought we would never find you!", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaSad");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(182F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I...!", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // Godfrey is mirrored with an x scale of -1 at x -240. The next block sets the scale back
        // to 1 for Scylla.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(-240F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We were really worried about you Scylla!", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaSad");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = (new Vector3(182F, 440F, 0.5F));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I'm really sorry...", true));
        while (!_textAppearSlowlyJob.Completed)
          yield return null;
        
        // The last line has finished, so the panel is animated out and the coroutine ends.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
        
    }

}
