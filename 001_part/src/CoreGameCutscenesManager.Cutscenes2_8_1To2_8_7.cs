/*
 * Two coroutines script the dialogue for two stages on the shared cutscene manager. Each first
 * waits for the game field, opens the cutscenes panel, and then plays a chain of speaker beats. A
 * beat swaps the sprite in slot 0, sets its scale and position, mirrors the text bubble, sets the
 * speaker title, and waits for a typewriter text job to finish. Partway through, the boss portrait
 * drops into slot 1 with a field shake, and the panel then closes until victory before reopening
 * for the closing lines. The panel singleton's sprite slots and the _textAppearSlowlyJob field
 * carry over from beat to beat, so every beat re-sets what it relies on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager> {

    /// <summary>
    /// Plays one sequence in two halves: the lines before the boss fight, and then, after
    /// WaitForVictoryCoroutine returns, the lines after it.
    /// </summary>
    private IEnumerator Cutscene2_8_1Coroutine() {
        // No panel or sprite changes happen until WaitForGameFieldSetCoroutine has run to its end,
        // because this coroutine yields on it.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        // Opens the panel before any sprite or text is set, so the first beat fills a panel that
        // is already showing.
        CutscenesPanel.Instance.AnimateIn(0.0f);
            
        // Slot 0 is activated only here in this coroutine; later beats just swap its sprite, so it
        // stays active until the coroutine ends.
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        // Throughout both coroutines, a speaker placed at a positive x is paired with a bubble x
        // scale of 1, and one at a negative x with -1. Here Ross sits at 240, and the next line
        // sets 1.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240.0f, 440.0f, 0.5f);   
        
        // Bubble scale is a plain assignment rather than a tween, so the mirror flips at once when
        // the speaker changes.
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        
        // Job.Make starts the typewriter coroutine and returns a handle stored in the shared
        // field. The loop below yields one frame at a time until that handle reports Completed, so
        // the next beat cannot start early.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WHOA! What are these bones!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        
        
        // Scale and position are assigned again even when they match the last beat, because an
        // earlier beat (Godfrey's at -1 x scale, or the tween below) may have changed them.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        // Scylla at -182 follows the negative-x rule, so her bubble scale is -1 on the next lines.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182.0f, 440.0f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        
        // The two string pieces are joined into one line of dialogue before it is handed to the
        // typewriter.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("These are the remains of Xenoasia, the Great Dragon. Legend has it, she was blasted" +
            " out of the sky by a great force of Nature, crashing into the land and tearing it asunder..."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240.0f, 440.0f, 0.5f);
        
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wait.. Xenoasia? She was the consort to Xenoros, the dragon lord!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182.0f, 440.0f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Argh, I really want my memory back!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240.0f, 440.0f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Perhaps, he's trying to ..."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        // Slot 1 holds the boss portrait, found through the stage's BossUnitId. It starts at y
        // 1800 with a 2x scale and a z of 0.4, next to slot 0's 0.5.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0.0f, 1800.0f, 0.4f);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
        
        // The shake and both tweens are started but not awaited, so the boss line below begins to
        // type while the motion is still underway.
        GameField.Instance.ShakeField(25.0f);
        // Over 0.3 seconds, slot 1 moves from y 1800 to y -1550, and its z goes from 0.4 to 0.
        Go.to(CutscenesPanel.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0.0f, -1550.0f, 0.0f)));  
        // At the same time, slot 0 (Ross at x 240) is pushed out to x 1000, in the same direction
        // as its own positive side.
        Go.to(CutscenesPanel.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000.0f, 0.0f, 0.0f)));
        
        // The title uses the unit name looked up with the same BossUnitId as the portrait. The
        // bubble scale is not touched, so it keeps the 1 set for Ross.
        UnitData unitData = UnitDataService.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Perhaps you're too late tiny goddesses! The master should not have to deal with rabble like you!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        
        // The portrait is hidden before the next beat, so only slot 0 shows for Godfrey. Slot 1
        // stays inactive for the rest of the coroutine.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("godfreyHappy");
        // The -1 x scale mirrors Godfrey's sprite. The position is assigned directly, so slot 0
        // moves back from where the tween sent it.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240.0f, 440.0f, 0.5f);
        
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Another talking flower?!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        
        // Closes the panel with false before the fight. The coroutine stays paused in
        // WaitForVictoryCoroutine until that routine finishes.
        CutscenesPanel.Instance.AnimateOut(false);
        
        yield return StartCoroutine(WaitForVictoryCoroutine());
        
        // Slot 0 is not activated again here, so the closing half relies on it still being active
        // from the first half.
        CutscenesPanel.Instance.AnimateIn(0.0f);

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182.0f, 440.0f, 0.5f);
        
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("UGH I am sick of these tests! XENOROS, WHERE ARE YOU?! SHOW YOURSELF ALREADY!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        // Xenoros uses x 65 and y 500 instead of the usual 440, and still follows the positive-x
        // rule with a bubble scale of 1.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("xenorosHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(65.0f, 500.0f, 0.5f);
        // This is the only beat in these coroutines that tints slot 0. Nothing in either of them
        // sets the color back after it is made black.
        CutscenesPanel.Instance.CutsceneSprites[0].color = Color.black;

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Xenoros";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Soon little goddess... SOON...!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        
        // The coroutine ends with the panel closed. Slot 0 keeps the Xenoros sprite, its black
        // tint and its active state.
        CutscenesPanel.Instance.AnimateOut(false);
    }
    
    /// <summary>
    /// Has the same structure as the 2_8_1 sequence: a wait for the field, the opening beats, a
    /// boss entrance, the panel closing until victory, and then the closing beats.
    /// </summary>
    private IEnumerator Cutscene2_8_7Coroutine() {
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        
        CutscenesPanel.Instance.AnimateIn(0.0f);
            
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240.0f, 440.0f, 0.5f);   
        
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Careful Godfrey!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("godfreyHappy");
        // Godfrey is mirrored with -1 x scale at -240, paired with a bubble scale of -1.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240.0f, 440.0f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Careful Bob!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        // Scylla stands on the positive side here at 182, unlike the -182 used elsewhere, so her
        // bubble scale is 1 to match.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440.0f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Stop messing around you oversized blobs! There could be danger around the corner!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");
        // Bob is mirrored to the negative side at -240, so he faces the other way from his first
        // beat, which used scale 1 at 240.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240.0f, 440.0f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ohh look at these crystals! So pretty!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        
        // Slot 1 is set up exactly as in the 2_8_1 entrance: the boss portrait, y 1800, 2x scale
        // and z 0.4.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0.0f, 1800.0f, 0.4f);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
        
        GameField.Instance.ShakeField(25.0f);
        Go.to(CutscenesPanel.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0.0f, -1550.0f, 0.0f)));  
        // Slot 0 holds Bob at -240 at this point, so it is pushed to x -1000, out along its own
        // negative side. In 2_8_1 the push goes to +1000 from Ross at 240.
        Go.to(CutscenesPanel.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(-1000.0f, 0.0f, 0.0f)));
        
        UnitData unitData = UnitDataService.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        // The bubble scale is left at -1 from Bob's beat while the boss line types.
        CutscenesPanel.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("RAWRRRRRR!!!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        
        // Hides the portrait before Scylla's reply. The next lines also reposition slot 0 directly
        // after its tween.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182.0f, 440.0f, 0.5f);
        
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Argh, not again!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        
        // Closes the panel before the fight, and the coroutine then waits in
        // WaitForVictoryCoroutine.
        CutscenesPanel.Instance.AnimateOut(false);
        
        yield return StartCoroutine(WaitForVictoryCoroutine());
        
        // Reopens the panel for the closing lines. Slot 0 is still active from the first half, and
        // slot 1 remains hidden.
        CutscenesPanel.Instance.AnimateIn(0.0f);

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        // Ross is on the negative side here at -240, the reverse of the 2_8_1 layout, so his
        // bubble scale is -1.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240.0f, 440.0f, 0.5f);
        
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Stop touching everything Bob!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        // Bob returns to 240 with scale 1, and the bubble follows with 1.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240.0f, 440.0f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I'm sorrrrrryyyyy!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182.0f, 440.0f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmph! Well, at least defeating that Golem cleared a way out of these caves."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("godfreyHappy");
        // Godfrey is not mirrored in this beat: he is at positive 240 with scale 1, unlike his
        // earlier -1 beats.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240.0f, 440.0f, 0.5f);
        
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yay! One step closer to facing the Dragonlord!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182.0f, 440.0f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I'm not so sure we should be looking forward to that..."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        
        // The final close leaves slot 0 active with Scylla's sprite. Anything that runs after this
        // inherits that state.
        CutscenesPanel.Instance.AnimateOut(false);
    }
}
