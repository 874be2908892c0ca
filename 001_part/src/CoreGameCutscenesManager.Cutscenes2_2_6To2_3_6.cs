/*
 * Scripts three cutscenes (2-2-6, 2-3-1 and 2-3-6) as coroutines on the cutscenes manager. Each
 * plays one dialogue before the battle and another after it is won. Each coroutine first waits for
 * the game field to be set and opens the CutscenesPanel. It then steps through talk beats; each
 * beat swaps the one shared sprite CutsceneSprites[0], places and scales it, orients the text
 * bubble, sets the speaker title and waits on _textAppearSlowlyJob until the line has finished
 * appearing. Between the two dialogues the panel is animated out and control stays in
 * WaitForVictoryCoroutine, after which the panel is animated in again for the closing beats.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    #region Cutscene 2-2-6
    /// <summary>
    /// Plays the 2-2-6 dialogue: four beats before the battle (Scylla, boss, Ross, Scylla) and six
    /// after victory (boss, Ross, Bob, Scylla, Bob, Scylla). The boss's name is read once in the
    /// first half and reused in the second.
    /// </summary>
    private IEnumerator Cutscene2_2_6Coroutine()
    {
        // Nesting with yield return StartCoroutine suspends this coroutine until the field-set
        // wait finishes, so the panel is not opened and no sprite is touched before that wait
        // ends.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        // Open panel
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        // Set cutscene sprite visible
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);

        // Scylla - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        // Vector3.one equals the (1, 1, 1) that later beats write out explicitly. All beats share
        // one sprite and the boss beats enlarge it, so every beat in these cutscenes writes the
        // scale again rather than trusting the previous one.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        // Positions are local to the sprite's parent, and z is 0.5 in every beat. Here Scylla sits
        // at x = 182 on the right, while later beats also place her at x = -182 on the left.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
        // This first beat leaves TextBubble.scale unchanged, so the bubble keeps whatever
        // orientation the panel already holds. Every later beat in these cutscenes sets it
        // explicitly.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        // Job.Make wraps the text coroutine, and the handle goes into the shared field
        // _textAppearSlowlyJob, replacing the previous beat's handle. The loop below polls
        // Completed once per frame, so the next speaker's sprite and title are not changed until
        // this line is done.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Looks like the last of them...", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Boss - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // Boss beats enlarge the portrait to 1.5 in x and y, keeping z at 1. They also move it
        // lower, to y = 150, than the character sprites at y = 440.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1f);
        // A negative x places the speaker on the left side, and the bubble scale set on the next
        // line uses the same sign.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-180f, 150f, 0.5f);
        // Setting the bubble's x scale to -1 mirrors it horizontally. Across these cutscenes the
        // sign of this x matches the sign of the sprite's x position: -180 pairs with -1 here, and
        // Ross at 240 pairs with 1 below.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        // The boss's unit data is looked up from the same BossUnitId that chose the portrait. It
        // is held in unitData, which the post-victory boss beat reuses for its title.
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You will not cross over this channel! We will not allow it!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Ross - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
        // Ross's beat brings the scale back to 1 from the boss's 1.5 and restores the bubble to
        // positive x, matching his position at x = 240.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("There's so many of them!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Scylla - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
        // Scylla appears at the same right-hand spot as the opening beat, x = 182, so the bubble
        // is set to 1 rather than flipped.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        // The player's name is read from PersistentDataController's User when this beat runs. For
        // example, a User.Name of "Player" gives the line "Let's go, Player".
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's go, " + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name, true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Close panel
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();

        // Wait for game victory to happen
        yield return StartCoroutine(WaitForVictoryCoroutine());

        // Open panel
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        // Boss - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // After victory the panel reopens without calling SetActive on the sprite again. This beat
        // therefore relies on CutsceneSprites[0] being in whatever state the earlier
        // SetActive(true) and the AnimateOut call left it. Scale and position repeat the
        // pre-battle boss beat.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-180f, 150f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        // unitData is the value fetched before the victory wait and is not looked up again, so the
        // title shows the name read at the start of this cutscene.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("No... you must not pass...", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Ross - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        // Ross uses the rossHappy sprite here instead of rossAngry. His scale, position and bubble
        // orientation repeat his earlier beat.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wonder why they were trying to stop us from crossing...?", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Bob - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        // Bob stands further right than Ross, at x = 290 against 240, at the same y of 440, with
        // the bubble unflipped.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Maybe there's something happening on the mainland!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Scylla - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        // Scylla moves to the left side here, x = -182, so the bubble is flipped to -1 for this
        // beat.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... very perceptive of your little friend...", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Bob - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        // Bob's second beat repeats his earlier placement exactly, which includes setting the
        // bubble back to 1 after Scylla's -1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hey, my name is Bob!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Scylla - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        // Scylla's closing beat reapplies the left-side placement and flip. After its text job
        // completes, the panel is animated out and the coroutine ends.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ok Bob ... let's stop stalling and look for a boat!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Close panel
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
    }
    #endregion

    #region Cutscene 2-3-1
    // Burninating the mainland
    private IEnumerator Cutscene2_3_1Coroutine()
    {
        // 2-3-1 follows the same sequence of open, talk, close, wait for victory, reopen, talk and
        // close. It has four beats before the battle (Bob, Scylla, Ross, boss) and three after
        // (Scylla, Ross, Scylla).
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        // Open panel
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        // Set cutscene sprite visible
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);

        // Bob - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        // The first beat of this cutscene writes the scale, position and bubble orientation
        // itself, so none of them depends on what the panel held before.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("The forest is burning!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Scylla - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Scylla at x = -182 pairs with the bubble flipped to -1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("No it's not, the leaves are just naturally red...", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Ross - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Ross returns to the right side at x = 240, so the bubble goes back to 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("No look! It's really burning!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Boss - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // This boss portrait is the largest in these cutscenes at scale 2. It sits further left
        // than in 2-2-6, at (-260, 170).
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(2f, 2f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-260f, 170f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        // unitData here is local to this coroutine. No beat after the victory wait uses it,
        // because the closing dialogue has no boss line.
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("BURNINATION!!!!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Close panel
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();

        // Wait for game victory to happen
        yield return StartCoroutine(WaitForVictoryCoroutine());

        // Open panel
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        // Scylla - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        // After victory this Scylla beat brings the scale from the boss's 2 back to 1. That is why
        // each beat writes the scale even where it looks unchanged.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("This is really getting out of hand! We have to stop this before the whole forest is gone!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Ross - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Ross keeps his usual right-side placement and unflipped bubble, with the rossHappy
        // sprite in place of the pre-battle rossAngry.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Right! Aren't you the Goddess of Water? Can't you just put out the fire?", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Scylla - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        // The final Scylla beat uses the happy sprite at the left-side placement. After it
        // completes, the panel is animated out and the coroutine ends.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... Er... Let's keep moving!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Close panel
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
    }
    #endregion

    #region Cutscene 2-3-6
    /// <summary>
    /// 2-3-6 has the same two-part structure, with five beats before the battle (Ross, Godfrey,
    /// Scylla, boss, Godfrey) and four after (Scylla, Ross, Scylla, Ross). Godfrey appears only in
    /// this cutscene.
    /// </summary>
    private IEnumerator Cutscene2_3_6Coroutine()
    {
        // As in the other cutscenes, nothing on the panel is touched until the field-set wait has
        // returned.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        // Open panel
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        // Set cutscene sprite visible
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);

        // Ross - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Ross opens at his usual x = 240 with the bubble explicitly set to 1, so this cutscene
        // does not inherit the bubble orientation from earlier panel use.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We always seem to end up in a garden, don't we?", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Godfrey - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        // Godfrey's x scale of -1 mirrors his sprite horizontally, which no other speaker here
        // does. The beat that follows must therefore set the x scale back to 1, and it does.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        // Godfrey stands at x = -240, so the bubble is flipped to -1 to match the left-side
        // position.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("But this garden is burning up!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Scylla - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        // Resetting the scale to (1, 1, 1) here both sizes Scylla's sprite and undoes Godfrey's
        // mirrored x.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What's causing this fire?!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Boss - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // The boss portrait uses scale 1.5. Its x of -220 lies between the -180 used in 2-2-6 and
        // the -260 used in 2-3-1, and its y of 200 is the highest of the three boss placements.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-220f, 200f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        // As in 2-3-1, the boss's unit data is read only for this beat's title. No later beat in
        // this coroutine uses it.
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Taste the flames of Kagan!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Godfrey - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        // Godfrey's second beat repeats the mirrored scale, and the panel is animated out right
        // after it. The next beat to run, after victory, resets the scale to 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("EEK!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Close panel
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();

        // Wait for game victory to happen
        yield return StartCoroutine(WaitForVictoryCoroutine());

        // Open panel
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        // Scylla - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        // Scylla returns with the angry sprite at the left-side placement. The closing beats then
        // alternate her with Ross, so the bubble flips between -1 and 1 on each beat.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Alright! We put the fire out! Let's keep moving!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Ross - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // Every beat sets the bubble orientation again because the speakers alternate sides, and
        // skipping this line would leave Ross's text in Scylla's left-facing bubble.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I really don't get why you couldn't just put it out..", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Scylla - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        // Scylla's short line reuses the scyllaAngry sprite and the same left-side placement as
        // her first post-victory beat.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... Let's go!", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Ross - TALK
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // Ross's last line uses rossAngry, placed like his other beats. When its job completes,
        // the panel is animated out and the coroutine ends.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... Hmph, you weren't so sulky in your past lives...", true));
        while (!_textAppearSlowlyJob.Completed) yield return null;

        // Close panel
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
    }
    #endregion
}
