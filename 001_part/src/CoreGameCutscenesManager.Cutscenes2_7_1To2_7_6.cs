/*
 * Two scripted story cutscenes for the partial cutscene manager, each driving the singleton
 * cutscene panel line by line. Each one waits for the game field to be set, slides the panel in,
 * and plays a dialog. For each speaker it reuses one sprite slot, swapping the sprite, scale and
 * position, mirrors the text bubble to match, and shows the speaker's name as the title. Each line
 * starts a typing job, stores it in the shared _textAppearSlowlyJob field and polls it every
 * frame, so lines play strictly one after another. Partway through, the stage boss's portrait
 * drops in while the field shakes. The panel then slides out, the coroutine waits on
 * WaitForVictoryCoroutine, and a closing dialog runs before the panel slides out again.
 */
using UnityEngine;
using System.Collections;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    #region Cutscene2_7_1
    /// <summary>
    /// Plays in two phases: a dialog before the fight that ends with the boss portrait and its cry,
    /// then a short dialog once WaitForVictoryCoroutine returns. Sprite slot 0 carries every named
    /// speaker; slot 1 is used only for the boss.
    /// </summary>
    private IEnumerator Cutscene2_7_1Coroutine()
    {
        // yield return StartCoroutine suspends this coroutine until the nested one ends, so the
        // panel animates in only after that wait.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        CutscenesPanel.Instance.AnimateIn();

        // Slot 0 is activated once here and reused for every speaker. Each speaker block below
        // resets sprite, scale and local position together, so no value carries over from the
        // previous speaker or from the slide tween further down.
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        // A bubble x scale of -1 mirrors the bubble. Throughout, -1 is paired with a speaker at
        // negative x (here -240) and 1 with a speaker at positive x.
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);

        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        // The typing coroutine is wrapped in a Job and kept in the shared field. The loop below
        // yields null, one frame per pass, until Completed is true, which is what keeps one line
        // from starting before the previous one ends.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("How is it you don't remember the Ancient Beast Wars?"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        // Scylla sits at x 182 with an unmirrored bubble here; later she appears at -182 with the
        // bubble flipped, so side and bubble are always set as a pair.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I don't have all my memories back! There may be holes in them!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Uhh.. ok, millennia ago, a huge battle for Spherea was waged by The Five Beast Lords. The Goddesses had no choice but to intervene."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Same speaker continues, so sprite, bubble and title are left as Ross's block set them.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We banished The Five to The Depths in their weak, corporeal forms, sealing away their power in powerful monuments."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Bob moves to x 240 but the bubble scale is not reassigned; it is still 1 from Scylla's
        // block, which already suits a speaker at positive x.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("The Dragonlord Xenoros, was the Lord of the Torrents and was a powerful opponent in battle, even for us Guardians..."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("So... He's trying to break the seals on his power?"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Maybe, but the question is..."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Slot 1 holds the boss portrait. It is activated, placed high at y 1800 and doubled in
        // scale before being tweened into view.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        // The portrait is chosen by the stage's BossUnitId, so this shared script shows whichever
        // boss the current stage defines.
        CutscenesPanel.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0, 1800, 0.4f);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2, 2, 1);

        GameField.Instance.ShakeField();

        // With the relative flag set, each tween adds its vector to the current local position
        // over 0.3 seconds. The boss moves from y 1800 to 1800 - 1550 = 250, and the speaker in
        // slot 0 slides from x 240 to 1240. Go.to returns at once, so both tweens run while this
        // coroutine continues.
        Go.to(CutscenesPanel.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0, -1550, 0), true));
        Go.to(CutscenesPanel.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000, 0, 0), true));

        // The display name comes from local unit data for the same BossUnitId that picked the
        // portrait, so title and picture refer to the same unit.
        var bossUnitData = UnitDataService.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);

        CutscenesPanel.Instance.TitleTextMesh.text = bossUnitData.Name;

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WARRRRRKKKK!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The panel slides out before the fight. It is brought back only after
        // WaitForVictoryCoroutine ends.
        CutscenesPanel.Instance.AnimateOut();

        yield return StartCoroutine(WaitForVictoryCoroutine());
        CutscenesPanel.Instance.AnimateIn();


        /// dialog with characters after victory

        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        // Slot 1 is hidden just before this and slot 0 is shown again. Slot 0's position is
        // reassigned because the tween above moved it 1000 units along x.
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("The question is! How has he returned?! He must have had outside help!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Uh.. Ross... I have a sneaking suspicion that all these creatures under Xenoros' control are spying on us..."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("godfreyHappy");
        // Godfrey's sprite gets an x scale of -1, which mirrors the image itself. Every other
        // speaker has this reset to 1.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Maybe the trees are listening!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Don't be ridiculous! C'mon, let's get moving!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The coroutine ends after this slide-out; nothing further is waited on.
        CutscenesPanel.Instance.AnimateOut();


    }
    #endregion Cutscene2_7_1

    #region Cutscene2_7_6
    /// <summary>
    /// Same pattern as Cutscene2_7_1Coroutine with two differences. The boss portrait is hidden
    /// again before the fight so Scylla can answer the boss's cry. The boss also settles at y 200
    /// instead of 250.
    /// </summary>
    private IEnumerator Cutscene2_7_6Coroutine()
    {
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        CutscenesPanel.Instance.AnimateIn();

        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);

        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Watch out! The ice is slippery!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Don't worry, I can fly."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Well I can't! You smug little....."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        // The wait loop after this line still governs when the boss appears: slot 1 is shown only
        // once this line's job is Completed.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("When you get your powers back, I'm sure this ice won't be an issue!"));



        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        CutscenesPanel.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(
            CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0, 1800, 0.4f);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2, 2, 1);

        GameField.Instance.ShakeField();

        

        // Relative tween: 1800 - 1600 leaves the boss at y 200, and slot 0 moves from x 240 to
        // 1240.
        Go.to(CutscenesPanel.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0, -1600, 0), true));
        Go.to(CutscenesPanel.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000, 0, 0), true));

        var bossUnitData = UnitDataService.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);

        CutscenesPanel.Instance.TitleTextMesh.text = bossUnitData.Name;

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("RAWWWWRRRRR!!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The boss portrait is hidden before the fight here. Scylla's position is reassigned to
        // -182, which places slot 0 back on screen after the slide above.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ARGH! As if things couldn't get any worse!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The panel hides for the fight, followed by the same wait-for-victory step as the earlier
        // cutscene.
        CutscenesPanel.Instance.AnimateOut();

        yield return StartCoroutine(WaitForVictoryCoroutine());
        CutscenesPanel.Instance.AnimateIn();


        /// dialog with characters after victory

        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        // Slot 1 was already hidden before the fight, and slot 0 was never deactivated here, so
        // only slot 0's sprite, layout, bubble and title are reset.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I hope we're not biting off more than we can chew.."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We're Goddesses Scylla! What's the worst that can happen?"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Famous last words..."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.AnimateOut();

        // Ends the iterator explicitly; reaching the closing brace would have the same effect.
        yield break;

    }

    #endregion Cutscene2_7_6
}
