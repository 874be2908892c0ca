/*
 * Scripts three stage dialogue scenes on the shared CutscenesPanel singleton, each as a coroutine
 * on this manager. Each one first sets up the panel's portrait slots, then waits for
 * WaitForGameFieldSetCoroutine, animates the panel in and plays its lines one at a time. It swaps
 * portrait colours, bubble icons and the TextBubble flip between speakers. Every line reuses the
 * shared _textAppearSlowlyJob field and is polled to completion before the next line starts.
 * Cutscene1_5_6Coroutine and Cutscene1_6_4Coroutine split their dialogue around
 * WaitForVictoryCoroutine and end by clearing HoldStageEndPanel; Cutscene1_6_1Coroutine does
 * neither.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    /// <summary>
    /// Plays a two-part scene: Ross, the boss and Bob speak before play starts, then Ross speaks
    /// alone after WaitForVictoryCoroutine returns.
    /// </summary>
    IEnumerator Cutscene1_5_6Coroutine()
    {
        // Slots 0 and 1 are both used here, for the duo and the boss; slot 2 is switched off so a
        // sprite left from an earlier scene does not show.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        // The second portrait comes from the current stage's BossUnitId, so it follows the stage
        // data rather than a fixed name.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325, 135, 0.5f);
        // Doubles the boss portrait's width and height in the panel's local space; z stays 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2, 2, 1);

        // Four tints reused to switch speakers: opaque white shows a sprite as drawn, white with
        // alpha 0 hides it, 0.6 grey at full alpha shows it dimmed, and black with alpha 0 hides
        // it.
        var fullAlpha = new Color(1, 1, 1, 1);var invisible = new Color(1, 1, 1, 0);var fullBlackAlpha = new Color(0.6f, 0.6f, 0.6f, 1);
        var darkInvisible = new Color(0, 0, 0, 0);

        // All sprite setup happens before this wait, so the panel already holds the right images
        // when AnimateIn runs.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // Ross speaks first, so the duo portrait is opaque and the boss portrait is fully
        // transparent.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // Job.Make wraps the typewriter coroutine; the loop below yields one frame at a time until
        // Completed is true, so the next line cannot start while this one is still printing.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ugh... I feel so weak... It's like the marsh is just draining my energy..."));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Hands the turn to the boss: the duo goes transparent and the boss appears, tinted to 0.6
        // grey.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].SetSprite("speechBubble");
        // The negative x scale mirrors the speech-bubble sprite horizontally while keeping its
        // size 1.2 on both axes.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].scale = new Vector3(-1.2f, 1.2f, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].transform.localPosition = new Vector3(27, 677, -1.0f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleIconExclaimation");
        // Same x and y as the bubble, with a lower z (-2 against -1), so the icon and bubble stack
        // at one spot in a fixed depth order.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].transform.localPosition = new Vector3(27, 677, -2.0f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
        // An x scale of 1 sets the text bubble's orientation for the boss; the duo's lines use -1,
        // which mirrors it.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Qaelion";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("RAAWRRR!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Turn passes back to the duo: the duo is opaque again, the boss is hidden, and the bubble
        // icons are switched off.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("AHHHHHHH!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // The panel leaves during play; this coroutine stays suspended in the wait below until
        // WaitForVictoryCoroutine finishes.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();

        yield return StartCoroutine(WaitForVictoryCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        // Only the duo portrait is shown after victory; slot 1 is deactivated rather than tinted.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ugh... finally near the edge of the Selvim Marsh...\n\nI can feel my strength returning!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        // A second line by the same speaker needs no title or sprite change, only a fresh job.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmm... Why are all these creatures so riled up though??"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
        // Set only after the closing AnimateOut, so the flag is cleared only once the post-victory
        // lines have finished.
        SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageEndPanel = false;
    }
    /// <summary>
    /// A dialogue scene with no fight split. It uses slot 0 first and brings in slot 1 partway
    /// through, and it leaves HoldStageEndPanel untouched.
    /// </summary>
    IEnumerator Cutscene1_6_1Coroutine()
    {
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        // Slot 1 starts hidden because the opening lines show only the combined duo image in slot
        // 0.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // Slot 0's colour is not set here, so it keeps whatever tint the panel already holds.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Whoa! Look at these ancient ruins... beautiful!\n\nI like this place..."));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        // The <#ffff44>…</color> tags are rich-text markup passed through with the string to
        // colour the name.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("These must be the ruins of the legendary <#ffff44>Rygal Monastery</color>!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // The combined duo image is replaced by two separate portraits, Ross in slot 0 and Bob in
        // slot 1 placed at x 290.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(290, 440, 0);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        // The bubble flips to x scale 1 for Bob's line, while the title stays "Bob" from the
        // previous line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Oh look! A cave! Time to go relic hunting!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        // Flips the bubble to -1 for Ross; the next switch back to Bob restores 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hey, I am sure you already know, but <#ffff44>Light</color> is the opposite of <#ffff44>Dark</color>. Your <#ffff44>Darkness aligned Spheres</color> would do well here, but are also vulnerable to <#ffff44>Light</color> attacks!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Be ready! There's no telling what we'll find in there!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        // Ends with AnimateOut alone and does not wait for victory.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
    }
    /// <summary>
    /// Follows the same pre-fight and post-victory structure as Cutscene1_5_6Coroutine, with more
    /// speaker changes and a third speaker after the fight.
    /// </summary>
    IEnumerator Cutscene1_6_4Coroutine()
    {
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        // As in the 1_5_6 scene, the boss portrait comes from the stage's BossUnitId, placed and
        // scaled 2x in slot 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325, 135, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2, 2, 1);

        var fullAlpha = new Color(1, 1, 1, 1);var invisible = new Color(1, 1, 1, 0);var fullBlackAlpha = new Color(0.6f, 0.6f, 0.6f, 1);
        var darkInvisible = new Color(0, 0, 0, 0);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // Here the boss speaks first, so the opening tints are the reverse of the 1_5_6 scene: the
        // duo is hidden and the boss is dimmed grey.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].SetSprite("speechBubble");
        // A positive x scale leaves this bubble unmirrored, unlike the mirrored bubble used for
        // the 1_5_6 boss.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].scale = new Vector3(1.2f, 1.2f, 1);
        // Placed over the boss portrait; the icon's lower z (-1 against 0.5) keeps it layered
        // against the bubble in a fixed order.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].transform.localPosition = new Vector3(324, 653, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleAngryFace");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].transform.localPosition = new Vector3(324, 653, -1.0f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lowulf";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("So... you've made it this far, defilers!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Ross's turn: duo opaque, boss hidden, both bubble sprites off, text bubble mirrored.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Whoa! Wait till the <#ffff44>Council</color> hears about this!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
        // Only the icon is changed; the bubble keeps the sprite, scale and position set earlier,
        // since those properties persist while the object is inactive.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleSkull");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lowulf";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("No matter... We will silence you!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // The bubble and icon are still active from Lowulf's last line; switching them off here
        // stops them from showing when the panel animates in again after victory.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
        // The coroutine is suspended here for the whole fight and resumes only when
        // WaitForVictoryCoroutine finishes.
        yield return StartCoroutine(WaitForVictoryCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
        // Slot 0 changes from the combined angry image to Bob alone for the post-victory line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        // Slot 1 is turned off so only Bob shows; it is reused for a new speaker a few lines
        // later.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Uhh... I think maybe we should head back... I don't think I am so keen on that souvenir hunt after all..."));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
        // Slot 1 is reloaded with the portrait for a fixed unit id rather than the stage boss,
        // dimmed to 0.6 grey and reactivated.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(103);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        // The bubble moves to a new spot, x -33, y 715, and is mirrored by the negative x scale
        // set just below; the icon shares x and y and sits at a lower z.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].transform.localPosition = new Vector3(-33, 715, -1.0f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleIconExclaimation");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].transform.localPosition = new Vector3(-33, 715, -2.0f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].scale = new Vector3(-1.2f, 1.2f, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
        // The text bubble is unmirrored for the creature's line, matching the other non-duo
        // speakers.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Unknown Creature";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ARH-WOOOOOOooooOOOOoo... Growl!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Back to the duo: the creature is hidden and its bubble icons are switched off, and slot
        // 0 returns to the combined angry image.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("EEK! Too late..."));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // As in the 1_5_6 scene, HoldStageEndPanel is cleared only after the final AnimateOut.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
        SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageEndPanel = false;
    }
}
