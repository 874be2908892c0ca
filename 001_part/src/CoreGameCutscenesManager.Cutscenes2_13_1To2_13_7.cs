/*
 * Two scripted dialogue coroutines on CoreGameCutscenesManager, each split into a pre-battle and a
 * post-victory half. Each half opens CutscenesPanel and shows one line at a time. Before each line
 * it sets the portrait sprite, its position, the bubble's facing and the speaker title, then
 * starts the text and polls the shared _textAppearSlowlyJob field until it completes. Partway
 * through the first half, the boss portrait drops into a second sprite slot, the field shakes and
 * the current speaker slides away. The panel then closes and the coroutine waits for victory
 * before reopening it for the closing lines.
 */
using System.Collections;
using MelveLor;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    /// <summary>
    /// Pre-battle dialogue ending with the boss entrance, then a wait for victory, then closing
    /// dialogue. Nested waits use StartCoroutine on this MonoBehaviour, so this method has to run
    /// as a coroutine on this component.
    /// </summary>
    private IEnumerator Cutscene2_13_1Coroutine()
    {
        // Nothing on the panel is touched until the field is set, and the later ShakeField call
        // acts on GameField.Instance.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        CutscenesPanel.Instance.AnimateIn(0);
        
        // Slot 0 is reused by every speaker; between lines only its sprite, transform, the bubble
        // scale and the title change.
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite =
            DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        // Speakers on the right use x = 240 with bubble x scale 1. Speakers on the left use x =
        // -182 with bubble x scale -1, which mirrors the bubble horizontally.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        // The job is stored in the shared field so the loop below can poll it; each new line
        // overwrites the previous job reference.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"Well, we know that he's " +
                                                                  $"definitely planning to bring back" +
                                                                  $" something.. he was trying to invoke " +
                                                                  $"the power of water...", true));

        // Yields one frame per check. Without this loop, the next speaker's sprite and title would
        // replace the current ones while this text is still appearing.
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite =
            DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"How do you know that?", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite =
            DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"I think it's my Goddess powers, he was speaking in the ancient language..", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite =
            DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"Oh..", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Same speaker continues, so only the text changes; the sprite, position and title from
        // the previous setup stay as they are.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"That's not fair..", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite =
            DynamicAssetsManager.Instance.GetCutsceneSpriteByName("godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"Watch out Scylla!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The boss drops in from above and pushes the speaker off screen
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        // The boss portrait comes from the stage's BossUnitId instead of a named cutscene sprite,
        // so any boss unit can fill this slot.
        CutscenesPanel.Instance.CutsceneSprites[1].sprite =
            DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // Starts well above the panel at double scale. Its z of 0.4 differs from slot 0's 0.5.
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0, 1800, 0.4f);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2, 2, 1);
        GameField.Instance.ShakeField(25);
        // The true flag makes both tween targets relative offsets. The boss goes from y 1800 to
        // 1800 - 1550 = 250 in 0.3 s, and Godfrey goes from x 240 to 1240. Neither tween is
        // awaited, so the boss line starts while they run.
        Go.to(CutscenesPanel.Instance.CutsceneSprites[1].transform, 0.3f,
            new TweenConfig().localPosition(new Vector3(0, -1550, 0), true));
        Go.to(CutscenesPanel.Instance.CutsceneSprites[0].transform, 0.3f,
            new TweenConfig().localPosition(new Vector3(1000, 0, 0), true));

        // The title uses the same BossUnitId looked up in UnitDataService, so the name always
        // matches the portrait shown.
        UnitData unitData =
            SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData
                .BossUnitId);
        CutscenesPanel.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"Don't toss me!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Slot 1 stays active while the panel is hidden; it is switched off only after the panel
        // reopens.
        CutscenesPanel.Instance.AnimateOut(false);

        // The second half does not start until this coroutine finishes.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        CutscenesPanel.Instance.AnimateIn(0);
        // The boss slot is hidden first. Slot 0 is still at x 1240 from the tween, which is why
        // the next lines set localPosition explicitly again.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite =
            DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        // Every speaker setup resets position and scale rather than relying on earlier values,
        // because the entrance tween moved slot 0 off screen.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"Godfrey! What were you thinking?!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite =
            DynamicAssetsManager.Instance.GetCutsceneSpriteByName("godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";
        // Long line; how long the wait below takes depends on the text's length, through
        // TextAppearSlowlyCoroutine.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine(
            $"You looked like you were sad that you haven't awakened! I wanted to remind you that there's more to this mission than that!",
            true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite =
            DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"Godfrey...", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Continuation by the same speaker; only the text is replaced.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"That was still a stupid thing to do..", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Closes the panel after the last closing line; the coroutine then ends.
        CutscenesPanel.Instance.AnimateOut(false);
    }

    /// <summary>
    /// Same two-phase layout as the first cutscene, but the sides are swapped. Scylla stands on the
    /// right at x = 182 with bubble scale 1, and Ross stands on the left at x = -240 with bubble
    /// scale -1.
    /// </summary>
    private IEnumerator Cutscene2_13_7Coroutine()
    {
        // Same gate as the first cutscene: waits for the field before opening the panel.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        CutscenesPanel.Instance.AnimateIn(0);
        
        // Slot 0 is activated explicitly here rather than relying on its state from any earlier
        // cutscene.
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite =
            DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"Those lava fields are too hot!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite =
            DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        // Ross's left-side values (-240, bubble -1) are the mirror of his right-side placement in
        // the first cutscene.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"We've been through worse...", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite =
            DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"Still too hot! ARGH!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The boss drops in again
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[1].sprite =
            DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // Same entrance values as before. The boss lands at y 250, and Scylla's portrait slides
        // from x 182 to 1182.
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0, 1800, 0.4f);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2, 2, 1);
        GameField.Instance.ShakeField(25);
        Go.to(CutscenesPanel.Instance.CutsceneSprites[1].transform, 0.3f,
            new TweenConfig().localPosition(new Vector3(0, -1550, 0), true));
        Go.to(CutscenesPanel.Instance.CutsceneSprites[0].transform, 0.3f,
            new TweenConfig().localPosition(new Vector3(1000, 0, 0), true));

        // Looked up again rather than shared with the first cutscene, since each coroutine keeps
        // its own local.
        UnitData unitData =
            SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData
                .BossUnitId);
        CutscenesPanel.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"THEN LEAVE! STOP WHINING!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Unlike the first cutscene, the boss slot is hidden right after its line, while the panel
        // is still open.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite =
            DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        // Reset from the tweened x 1182 back to the left-side position for Ross.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"AHHHHH!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // The panel is hidden for the battle. Slot 1 is already inactive, so nothing of the boss
        // remains on the panel.
        CutscenesPanel.Instance.AnimateOut(false);
        
        
        // Blocks until victory; the closing line is never shown if this wait does not finish.
        yield return StartCoroutine(WaitForVictoryCoroutine());
        CutscenesPanel.Instance.AnimateIn(0);
        
        // Slot 0 is still active from the first half, so only the sprite and transform are set.
        // Ross moves back to the right side with an unmirrored bubble.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite =
            DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine($"We're finally out of that inferno! Thank the Gods!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // The panel is hidden after the final line, and the coroutine ends here.
        CutscenesPanel.Instance.AnimateOut(false);
    }
}
