/*
 * Two scripted dialogue coroutines on the cutscene manager share one pattern. Each waits for the
 * game field to be set, then slides the cutscene panel in and plays a chain of lines. For each
 * line it sets a portrait sprite, its scale (the x sign mirrors it), its position, the bubble
 * orientation and the speaker title, then starts a slow text job and polls it until it completes.
 * After the opening exchange the panel slides out, the coroutine waits for victory, and a short
 * post-battle exchange plays before the panel slides out again. All state lives in the
 * CutscenesPanel singleton and the shared _textAppearSlowlyJob member, which every line overwrites
 * only after the previous job has completed.
 */
using System.Collections;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager> {

    /// <summary>
    /// Plays four lines before the battle and five after it, all through portrait slot 0 only.
    /// </summary>
    private IEnumerator Cutscene2_4_1Coroutine () {

        // Yielding StartCoroutine suspends this coroutine until the nested one ends, so no panel
        // setup happens before the field is ready.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        CutscenesPanel.Instance.AnimateIn();
        // Slot 0 is switched on once here and never switched off in this scene, so every later
        // line just swaps its sprite.
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // The bubble's x scale sign follows the side the speaker stands on. Ross at x 240 gets
        // bubble x 1, while Godfrey at -240 and Scylla at -182 get -1, whatever their own sprite
        // mirroring.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        // The loop below yields one frame at a time until Completed is true, so the title and
        // portrait must not change until the text has finished.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I don't like this mountain...", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("godfreyHappy");
        // A negative x scale flips this portrait horizontally; its bubble is set to -1 as well
        // because it stands at x -240.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("It's dark!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Stop complaining! What was that?! There's something in that cavern! Let's go!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Urgh, I'll never get used to this whole Darkness thing!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // The panel is hidden before waiting so that it is out of the way during play.
        CutscenesPanel.Instance.AnimateOut();

        // Everything below runs only once WaitForVictoryCoroutine has finished.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        // No SetActive call is needed, because slot 0 is still active from the start of the scene.
        CutscenesPanel.Instance.AnimateIn();

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I told you this was a bad idea!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We already have one foot in the door! Aren't we getting to the bottom of this? Scared now? Roslinda, \"Goddess\" of light?", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Bob is placed at x 290, further right than Ross at 240, so the bubble stays at x 1.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Sigh chunky G.. Why do they keep fighting?", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("It's quite funny sometimes, but I'm getting tired of it...", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // No portrait, title or bubble change here. Godfrey keeps the stage from the previous step
        // and speaks a second line.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("And last warning on the chubby jokes, jelly-belly!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Slot 0 stays active when the panel animates out.
        CutscenesPanel.Instance.AnimateOut();

    }

    /// <summary>
    /// Follows the same pattern, but adds a boss silhouette, a reveal and a line that shows two
    /// portraits at once.
    /// </summary>
    private IEnumerator Cutscene2_4_6Coroutine () {

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        CutscenesPanel.Instance.AnimateIn();
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Do you hear that?!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // The portrait is looked up by the stage's BossUnitId rather than by a fixed name, so the
        // scene shows whichever boss the current stage data names.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // Multiplying the sprite by a 0.05 grey draws it almost black, as a silhouette. The tint
        // stays on slot 0 until the next step resets it to white, so leaving out that reset would
        // darken every later portrait.
        CutscenesPanel.Instance.CutsceneSprites[0].color = new Color(.05f, .05f, .05f, 1f);
        // Scale 1.5 with a mirrored x and a lower y of 120 (against 440 for the cast) draws the
        // boss larger and lower than the speakers.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1.5f, 1.5f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-200f, 120f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        // The "???" title hides the boss's identity until it is revealed two steps later.
        CutscenesPanel.Instance.TitleTextMesh.text = "???";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Rwaaaaaarrr...", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        // This resets the silhouette tint. Because of it, the boss drawn again at the next-but-one
        // step appears in full colour, which makes the reveal.
        CutscenesPanel.Instance.CutsceneSprites[0].color = new Color(1f, 1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("That's probably just the wind! Hold it together!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Only the sprite is set again here, not the colour, so the boss shows untinted. Scale and
        // position repeat the silhouette step so the reveal lands in the same spot.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1.5f, 1.5f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-200f, 120f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        // The revealed title comes from the unit data for the same BossUnitId, so the name always
        // matches the portrait shown.
        var bossData = UnitDataService.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.TitleTextMesh.text = bossData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ROAAAAAR!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(325f, 440f, .5f);
        // Slot 1 is activated only for this joint line, with the two portraits placed at x 325 and
        // -325 on either side of the centre.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(-325f, 440f, .5f);
        // Bubble x is 1 here even though the speakers stand on both sides, since the title names
        // them both.
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla and Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("AHHHHHH!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Both slots remain active while the panel is hidden during the fight.
        CutscenesPanel.Instance.AnimateOut();

        yield return StartCoroutine(WaitForVictoryCoroutine());

        CutscenesPanel.Instance.AnimateIn();
        // No SetActive call is needed for slot 0, which stayed active. Its tint is still white
        // from the earlier reset.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, .5f);
        // Slot 1 is still active from the joint line before the battle, so it must be turned off
        // here; otherwise Ross's second portrait would remain beside each single-speaker line.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("That was close!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Scylla moves to x -182, the left side, so the bubble below flips to -1.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Too close!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // The scene ends with slot 0 active and slot 1 off.
        CutscenesPanel.Instance.AnimateOut();

    }
}
