/*
 * Plays two scripted dialogue sequences, each split around a battle. Each one waits until the game
 * field is set, then opens the cutscenes panel and steps through speaker lines. It then hides the
 * panel, waits for victory, plays a second set of lines and hides the panel again. Every line
 * follows one pattern: swap the sprite in slot 0, set its scale and position, orient the text
 * bubble, set the speaker title, then start the slow text job and poll it each frame. The shared
 * _textAppearSlowlyJob field and the CutscenesPanel singleton carry state from step to step, so
 * the lines must run strictly in order.
 */
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager> {
    /// <summary>
    /// Must be driven through StartCoroutine on this MonoBehaviour, because the nested waits and
    /// the per-frame polling only advance while Unity schedules it. Sprite slot 1 is used only for
    /// the boss entrance. Slot 0 carries every other portrait in turn.
    /// </summary>
    private System.Collections.IEnumerator Cutscene2_14_1Coroutine() {
        // Yielding the handle that StartCoroutine returns suspends this coroutine until
        // WaitForGameFieldSetCoroutine has fully completed. No panel work happens before then.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        CutscenesPanel.Instance.AnimateIn(0);
        // Slot 0 is switched on once here and reused for every later speaker. Only its sprite,
        // scale and position change between lines, so each line must set all three or it inherits
        // the previous speaker's layout.
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Speakers placed at positive x, like Ross at 240, pair with a text bubble scale of
        // (1,1,1). Speakers at negative x, like Scylla at -182 below, pair with (-1,1,1), which
        // mirrors the bubble. Every line in both cutscenes keeps these two signs matched, so a
        // portrait moved to the other side needs its bubble flipped too.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        // The job is stored in the shared field and its Completed flag is checked once per frame,
        // which blocks the sequence until this line's text has finished. Without the loop, the
        // next block would overwrite the sprite and title while this text was still appearing.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("This forest is old. Very old..", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yes, the Irie forest is one of the oldest forests on this continent. I don't sense Xenoros' presence in there, but there is something.. ARGH!", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossCrying");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Scylla! Godfrey!", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");
        // A negative x scale mirrors Bob's sprite horizontally. His portrait sits on the left at
        // -240, matching the flipped bubble set just after.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("The forest sucked them in!", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        // The portrait comes from the stage setup's BossUnitId rather than a named cutscene
        // sprite, so this entrance shows whichever unit the current stage names as boss.
        CutscenesPanel.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // The boss starts high at y 1800 with double scale, and at z 0.4 instead of the 0.5 used
        // for slot 0.
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0f, 1800f, 0.4f);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
        // The shake and both GoKit tweens are started without waiting, so they run at the same
        // time as the boss's text line below. The true flag makes the tween targets relative
        // offsets, not absolute positions.
        GameField.Instance.ShakeField(25f);
        // With the relative offset, the boss portrait drops from y 1800 to 1800 - 1550 = 250 over
        // 0.3 seconds.
        Go.to(CutscenesPanel.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -1550f, 0f), true));
        // Bob's portrait, last placed at x -240, slides by -1000 to x -1240 over the same 0.3
        // seconds.
        Go.to(CutscenesPanel.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(-1000f, 0f, 0f), true));
        // The title shows the boss unit's Name, looked up by the same BossUnitId that chose the
        // portrait, so picture and name always belong to one unit.
        UnitData unitData = UnitDataService.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You will not interfere, Roslinda!", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // Hiding slot 1 and giving slot 0 an absolute position again undoes the boss entrance. The
        // -1000 offset from the earlier tween does not carry over into this line.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Whoa, what is going on here!?", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // The panel is hidden for the battle. The coroutine then stays suspended until
        // WaitForVictoryCoroutine completes, so the second half never plays before that wait ends.
        CutscenesPanel.Instance.AnimateOut(false);
        yield return StartCoroutine(WaitForVictoryCoroutine());
        // Slot 0 was never switched off in the first half, so reopening the panel only needs its
        // content reset, not another SetActive call.
        CutscenesPanel.Instance.AnimateIn(0);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ROSS! Where are you??!", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("The way is shut! We can't get out by that way, Scylla!", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // Here the boss speaks from slot 0 instead of slot 1, at scale 1.5 and at (270, 200) on
        // the right, so the bubble below stays at (1,1,1).
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(270f, 200f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        // The boss name is looked up again here instead of reusing a local, so this line does not
        // depend on the earlier unitData.
        CutscenesPanel.Instance.TitleTextMesh.text = UnitDataService.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId).Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You will find the answers you want... go into the woods, Scylladreis...", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("...what?", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // Ends with the panel hidden. Nothing here deactivates slot 0 or clears the title, so
        // whatever starts the next cutscene sees them as they were left after Scylla's line.
        CutscenesPanel.Instance.AnimateOut(false);
    }

    /// <summary>
    /// Follows the same shape as Cutscene2_14_1Coroutine: a field wait, opening lines, a boss
    /// entrance in slot 1, a battle gap, then a longer closing exchange. That exchange adds a line
    /// from a speaker who has no portrait.
    /// </summary>
    private System.Collections.IEnumerator Cutscene2_14_7Coroutine() {
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        CutscenesPanel.Instance.AnimateIn(0);
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaSad");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Urgh.. I can't go on any more..", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hold on Scylla! I'm sure we'll get out! Help! Anyone!? Help!?!", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // This repeats the first cutscene's entrance. Slot 1 drops from y 1800 to 250, and
        // Godfrey's portrait, last at x -240, slides to -1240.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0f, 1800f, 0.4f);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
        GameField.Instance.ShakeField(25f);
        Go.to(CutscenesPanel.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -1550f, 0f), true));
        Go.to(CutscenesPanel.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(-1000f, 0f, 0f), true));
        UnitData unitData = UnitDataService.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("NO HELP WILL COME FOR YOU, SCYLLADREIS THE WEAK.", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // Slot 1 goes away again, and Scylla's absolute position (182, 440) replaces the offset
        // slot 0 received from the tween.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I don't need any help!", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        CutscenesPanel.Instance.AnimateOut(false);
        // The coroutine stays suspended here until WaitForVictoryCoroutine completes, with the
        // panel hidden for the whole battle.
        yield return StartCoroutine(WaitForVictoryCoroutine());
        // Slot 0 is still active from the first half, so only its sprite, scale, position and
        // bubble are reset.
        CutscenesPanel.Instance.AnimateIn(0);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We did it Godfrey.. we did it...", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // No sprite, position, bubble or title is set before this line. Scylla's portrait and name
        // from the previous line stay on screen, giving her two lines in a row.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("NOW YOU BETTER GIVE ME SOME ANSWERS YOU STUPID GOLEM! WHY DID YOU CALL ME SCYLLADREIS AND WHAT DO YOU WANT?!", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1f);
        // Unlike the first cutscene's closing line, the boss speaks from the left here at (-270,
        // 220), so the bubble is mirrored to (-1,1,1) to match.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-270f, 220f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        // As before, the title uses the boss's unit data and not a fixed string, so it follows
        // whichever unit the stage setup names.
        CutscenesPanel.Instance.TitleTextMesh.text = UnitDataService.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId).Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("That is your true name... you will find what you seek in the towering crystals, but the enemy you will face will not be the one you expect.", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What..?", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Scylla! A path cleared up! We can find the way out!", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Scylla! I was so worried!", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("The golem told me...", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // Hiding slot 0 and setting the title to ??? shows this line with no portrait at all. It
        // comes with a field shake of the same 25 strength as the boss entrance.
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        GameField.Instance.ShakeField(25f);
        CutscenesPanel.Instance.TitleTextMesh.text = "???";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("EARRRRRRRRRRRRRRRRRGGGGGGGGGGGGGGGGHHHHHHHHHHHHHHHHHHHHHHH!", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // Slot 0 has to be switched back on before Ross can appear, because the previous step left
        // it inactive. Skipping this would show only the bubble and title.
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What was that?!", true));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // The panel closes after Ross's line with slot 0 still active and showing his angry
        // sprite.
        CutscenesPanel.Instance.AnimateOut(false);
    }
}
