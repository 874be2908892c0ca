/*
 * Plays two scripted dialogue scenes as Unity coroutines on the partial CoreGameCutscenesManager
 * singleton. Each scene waits for the game field, then brings in the cutscenes panel. It drives
 * one portrait slot, the title text and the speech bubble, rewriting sprite, position, scale and
 * bubble facing before each line. It then waits for that line's typed-out text to finish through
 * the shared _textAppearSlowlyJob field. Partway through, each scene hides the panel, waits for
 * WaitForVictoryCoroutine, then shows the panel again for the rest of the dialogue and closes it
 * at the end. Panel properties that a step does not write carry over from the previous step or
 * scene, so what each step sets decides what is on screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    /// <summary>
    /// First scene: seven dialogue lines before the pause for victory and eight after it. The
    /// coroutine only ends after every nested wait and every typed line has finished and the panel
    /// has been animated out. A caller that yields on it therefore resumes after the whole scene.
    /// </summary>
    private IEnumerator Cutscene2_1_1Coroutine()
    {
        // yield return StartCoroutine suspends this coroutine until the nested
        // WaitForGameFieldSetCoroutine ends, so nothing on the panel changes before that wait is
        // over.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        // Slot 0 of CutsceneSprites is the only portrait image this file uses. Each change of
        // speaker swaps its sprite and moves it rather than using another slot.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // Nothing later in either scene deactivates slot 0, so once enabled here it stays active
        // through the victory pause and after the scene closes.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
                       
        // Sprites are looked up by string key in DynamicAssetsManager, so each name here must
        // match a cutscene sprite that manager knows.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = 
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
        // Resets the image scale first. The second scene ends with Bob's portrait at scale x -1,
        // and without this reset a flip left by an earlier scene would show on Ross's first
        // portrait.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        // Positive x places the portrait on one side of the panel; later steps use negative x for
        // the other side.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);

        // The title is written before the typed line starts, so the speaker's name is already
        // shown when the text begins to appear.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // Job.Make wraps TextAppearSlowlyCoroutine, and the job is stored in _textAppearSlowlyJob.
        // The loop below checks Completed once per frame, since yield return null resumes on the
        // next frame. The field is replaced only after the previous job reports completion, so
        // this coroutine runs at most one typing job at a time.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ah we're finally here! Ugh... That boat trip was terrible!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Only the sprite changes here. Title, position, image scale and bubble scale all carry
        // over from the previous step, so Ross keeps his place with a different expression.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's take a look around and see if we can identify the source of the corruption energy I felt!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // A change of speaker rewrites title, sprite, position and bubble scale together. Bob sits
        // at x 290 rather than Ross's 240.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290, 440, 0.5f);
        // Bubble scale x of 1 or -1 mirrors the speech bubble horizontally. The value set here
        // persists until a later step writes it again.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Look, there's someone there!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Scylla moves to negative x, and the next line flips the bubble with x -1 to match that
        // side.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Who are you?", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Ross's step sets bubble x back to 1 because Scylla's step left it at -1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I'm Ross! What's a young lady like yourself doing here out on your own?", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // The same four properties as Scylla's earlier step are written again in full, so this
        // step does not depend on what Ross's step left behind.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Who are you calling young lady?! ... Young lady! Anyway, that's none of your business! Why don't you..", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // Bob's step restores x 290 and bubble x 1 after Scylla's negative-side placement.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        // This is the last line before the pause. When it completes, the panel is hidden while
        // slot 0 still holds Bob's sprite and position.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ah! Watch out!!!!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // Hides the panel, then suspends until WaitForVictoryCoroutine finishes. AnimateIn then
        // brings the panel back, so the rest of the dialogue plays only after that wait ends.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
        yield return StartCoroutine(WaitForVictoryCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        
        // The first step after the pause rewrites title, sprite and position but not bubble scale,
        // which is still 1 from Bob's line before the pause.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What's gotten them so riled up? Do you think it's the same as before Bob?", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Scylla's step writes all four properties, including bubble x -1 for her negative-x side.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Bob?", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // Bob's step flips the bubble back to x 1 for his positive-x placement.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290, 440, 0);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("That's me! Rochbert, Guardian of Light!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmmmm...", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // Godfrey goes to the negative side. Setting localScale x to -1 mirrors the portrait image
        // itself, not just the bubble.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ahhhhh!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // Bob's step has to reset localScale to 1. Without it, this portrait and every later one
        // would be drawn flipped, because Godfrey's flip persists.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Another me?!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // Ross's step sets neither bubble scale nor image scale. It relies on Bob's previous step
        // having set both to 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You! You're a Goddess! Curious... Why couldn't I sense your power?", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Scylla's step flips the bubble to x -1 for the negative side. Image scale stays 1 from
        // Bob's step.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("...", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // Closes the panel. Slot 0 is left active with Scylla's sprite, and the next scene's setup
        // overwrites its sprite, scale and position before its first line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
    }

    /// <summary>
    /// Second scene, with the same structure as the first: six dialogue lines before the pause for
    /// victory and five after it.
    /// </summary>
    private IEnumerator Cutscene2_1_2Coroutine()
    {
        // Waits for the same game-field coroutine as the first scene before touching the panel.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
                       
        // Opens with Scylla at positive x 182, unlike her negative placement in the first scene.
        // TextBubble.scale is not written before this line, so the bubble shows whatever value the
        // panel last had.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = 
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        // As in the first scene, localScale is reset at the opening so a flip left by any earlier
        // step does not carry in.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("So... Ross... What are you doing here? This is my domain, in case you haven't noticed...", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Ross's steps in this scene rewrite localScale together with sprite and position, so his
        // portrait never inherits a flipped image.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        // Ross sits at negative x 240, and the bubble is mirrored to x -1 to match.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yes! I came to warn you, there's something terribly wrong with...", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Scylla's steps here set sprite, image scale and position but not bubble scale, so the
        // bubble keeps x -1 from Ross's preceding step.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I don't need your help!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // The same Ross block as before is repeated in full, so this step reads the same whatever
        // the previous step left.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("But! ... But we have to figure out what's wrong and fix it!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I don't need your help to do that!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // Godfrey appears at positive x with both bubble and image at scale 1, the reverse of his
        // placement in the first scene.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Sigh.. Looks like all that ruckus attracted some unwanted attention!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // Same pause pattern as the first scene. The panel is hidden, the coroutine waits for
        // WaitForVictoryCoroutine to end, and the panel is animated back in before the remaining
        // lines.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
        yield return StartCoroutine(WaitForVictoryCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        
        // After the pause, Ross's step writes sprite, scale, position, bubble and title. Nothing
        // here depends on state left by Godfrey's step.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("See! We can help you!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Scylla again keeps the bubble at x -1 from Ross's step, because this block does not
        // write TextBubble.scale.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Fine! You can come along... as long as you stay useful!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // This uses the sprite keyed "bobRossHappy" in place of "bobRossAngry", at the same
        // position and scales as Ross's earlier steps.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("That's great! Let's...", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We go where I go! I definitely know these lands better than you bunch!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // Bob is placed at negative x 290 with localScale x -1 flipping the image, while the
        // bubble is set to x 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-290, 440, 0.5f);
        // This flip is not undone before the scene closes. Both scenes reset localScale at their
        // opening step, so it does not reach the next scene's first portrait.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... So bossy!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        
        // Closes the panel with the same AnimateOut(false) call the first scene uses. Slot 0 stays
        // active with Bob's flipped portrait until the next scene's setup rewrites it.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
    }

}
