/*
 * Two coroutine cutscenes play scripted dialogue on the shared CutscenesPanel singleton. Each one
 * waits for the game field, plays a run of speaker lines, hides the panel for the battle, then
 * resumes after victory. Every line follows the same steps: configure sprite slot 0 (and sometimes
 * slot 1), mirror the text bubble to the speaker's side, set the title, then start
 * TextAppearSlowlyCoroutine through Job.Make and poll the shared _textAppearSlowlyJob field each
 * frame until it reports Completed. Panel state is never reset between lines, so anything a step
 * leaves out, such as bubble scale or slot 1 visibility, carries over from the step before. Both
 * cutscenes bring the stage boss in through slot 1 with a field shake and relative tweens, taking
 * the portrait and the display name from the same BossUnitId.
 */
using System.Collections;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{

    /// <summary>
    /// Plays the first cutscene in two halves split by WaitForVictoryCoroutine: the pre-battle
    /// exchange ending with the boss entrance, then the post-victory talk. Because every wait is a
    /// yield, the sequence spreads over many frames and only advances when run through
    /// StartCoroutine.
    /// </summary>
    private IEnumerator Cutscene2_10_1Coroutine()
    {
        // Nothing on the panel changes until this nested coroutine finishes, because yielding the
        // StartCoroutine result resumes this method only after it ends.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // For most lines, slot 0 is the single speaker portrait. It is reconfigured in full
        // (sprite, scale, position) at each speaker change, since the previous line may have left
        // it mirrored or moved.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        // Speakers sit at the same height on either side, and the bubble scale set next follows
        // that side: negative x pairs with bubble x scale -1, positive x with 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale       = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // Each line overwrites the shared job field. The loop below yields one frame at a time
        // until the job is Completed, so lines never overlap and the next speaker's setup waits
        // for the previous text.
        _textAppearSlowlyJob                                                  = Job.Make(TextAppearSlowlyCoroutine("Oh, finally! Flat ground! Thank the Gods!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale       = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("For a Goddess, you really do have irrational fears."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        // A localScale x of -1 mirrors the sprite horizontally. Slot 0 shows the same sprite at
        // the same spot as the first line, but mirrored.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale   = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale                              = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text                      = "Ross";
        _textAppearSlowlyJob                                                                         = Job.Make(TextAppearSlowlyCoroutine("Shush!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // There is no SetActive call here because slot 0 is still active from the previous line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale   = new Vector3(1, 1, 1);
        // x 182 places this speaker closer to the centre than the 240 used for others, still on
        // the positive side with bubble scale 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale                              = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text                      = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmmmm... If I were Xenoros, what would I be doing? Where would I go?"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale   = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale                              = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text                      = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Well.. it is pretty obvious that he plans to break the seals on his full power..."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // Boss entrance: slot 1 gets the portrait of the stage's boss unit and starts at y 1800 at
        // double size. Its z is 0.4 rather than the 0.5 used for slot 0.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1]
            .transform.localPosition = new Vector3(0, 1800, 0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1);
        // The shake fires in the same frame the two tweens start, so the drop and the shake play
        // together.
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
        // The true argument makes the GoKit tween relative, so slot 1 moves by -1600 over 0.3 s,
        // from y 1800 to y 200.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f,
              new TweenConfig().localPosition(new Vector3(0, -1600, 0), true));
        // This tween is also relative. Slot 0, left at x -240 by the previous line, slides by
        // -1000 to x -1240. The dialogue below does not wait for either tween.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f,
              new TweenConfig().localPosition(new Vector3(-1000, 0, 0), true));

        // The title comes from UnitDataService using the same BossUnitId as the portrait, so name
        // and picture follow the stage's configured boss. The bubble keeps the -1 scale set for
        // the previous speaker.
        var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("HA! Hahahahaha! HAHAHA, hahaha!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // Slot 1 is hidden before the reply. Slot 0 must be given a position again because the
        // tween above left it at x -1240.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale   = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale                              = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What's so funny! Why you little..."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // The panel animates out for the battle. WaitForVictoryCoroutine holds the rest of this
        // method until it finishes, so the post-battle lines play only after it ends.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
        yield return StartCoroutine(WaitForVictoryCoroutine());
        // Slot 1 is already inactive and slot 0 is reconfigured below, so the returning panel
        // shows no boss portrait.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale       = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob                                                  = Job.Make(TextAppearSlowlyCoroutine("Now that THAT'S settled..."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale   = new Vector3(1, 1, 1);
        // x -182 mirrors the 182 used earlier for this speaker, paired with bubble scale -1 for
        // the left side.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale                              = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text                      = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What about Xenoasia, could it be that he's trying to resurrect her?"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale       = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob                                                  = Job.Make(TextAppearSlowlyCoroutine("Haha... that's just ridiculous.. right? I mean her bones are all over the place...?"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale   = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale                              = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text                      = "Ross";
        _textAppearSlowlyJob                                                                         = Job.Make(TextAppearSlowlyCoroutine("Well Bob... Scylla may have a point..."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        // Vector3.one equals the (1, 1, 1) used on the other lines.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale    = Vector3.one;
        // Two speakers share the final line. Slot 0 moves to x 290, and slot 1 is reused for a
        // second portrait at x -290 with x scale -1. The bubble scale is not set here, so it keeps
        // the -1 from the line before.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290, 440, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale    = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(-290, 440, 0.5f);
        // A single title names both speakers, since the panel has only one title text.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob and Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("*gulp*"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // The panel animates out without deactivating either slot, so both keep their last
        // sprites, scales and positions.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
    }


    /// <summary>
    /// Plays the second cutscene. Before the battle, the dialogue ends with the boss entrance.
    /// After victory come the boss's last line, a fade and shake removing its portrait, and the
    /// closing exchange.
    /// </summary>
    IEnumerator Cutscene2_10_7Coroutine()
    {
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale       = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // This uses the same setup and wait pattern as the first cutscene, with the speaker on the
        // right at x 240 and bubble scale 1.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmmm.. what did Xenoros mean when he said he'd have enough power to deal with us BOTH?"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // A second line from the same speaker only starts a new job, leaving portrait, bubble and
        // title as they are.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Surely ONE Beast Lord is not match for TWO Goddesses and their Guardians.. even with his mate..?"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale   = new Vector3(1, 1, 1);
        // x -182 with bubble scale -1 places this speaker on the left.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale                              = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text                      = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ahh.... I think I've got it!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // This is the same entrance as in the first cutscene, except slot 1 moves by -1550 here
        // and ends at y 250 rather than 200.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1]
            .transform.localPosition = new Vector3(0, 1800, 0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f,
              new TweenConfig().localPosition(new Vector3(0, -1550, 0), true));
        // Slot 0 was left at x -182, so this relative move ends at x -1182.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f,
              new TweenConfig().localPosition(new Vector3(-1000, 0, 0), true));

        var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        // The bubble is not touched, so it keeps the -1 set for the previous speaker.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("YOU HAVE NOTHING! Tiny Goddess.. ME SMASH YOU!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // Nothing is reset before hiding the panel. Slot 1 keeps the boss portrait at y 250
        // through the battle, and the title still holds the boss name.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
        yield return StartCoroutine(WaitForVictoryCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // Since slots and title were not changed after the battle, this line appears under the
        // boss's portrait and name left from before the fight.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ARGHhhhHhhHhhhhh *crumbles*"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // The shake and the alpha tween start in the same frame. The tween runs over slot 1's
        // GameObject with QuadIn easing, and its completion callback deactivates slot 1, so slot 1
        // is hidden by the callback rather than by a direct call.
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(
            SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject, 0.7f, 1f, 0f,
            c => SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false), 0f,
            true, EaseType.QuadIn);
        // This waits the same 0.7 passed to the fade call above before the next speaker appears.
        // The wait and the fade are separate values, so changing one does not change the other.
        yield return new WaitForSeconds(0.7f);
        // Slot 0 is moved back from x -1182, where the entrance tween left it, to the left-side
        // spot.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-182, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale       = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("If he and Xenoasia are no match for two Goddesses.. Xenoros must be betting that I won't get my powers back before he does!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale    = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale                              = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text                      = "Bob";
        // The escaped quotes put quotation marks inside the spoken text.
        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("Wasn't someone mentioning some \"Crystal of Power\" in some hard to get to cave somewhere..?"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // From here two speakers alternate on slot 0. Each switch resets sprite, scale, position,
        // bubble and title, even though only sprite, side and title actually differ.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale   = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale                              = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text                      = "Scylla";
        _textAppearSlowlyJob = Job.Make(
            TextAppearSlowlyCoroutine("... I know where that is... that could just be the key! For once, something good out of that big mouth of yours Bob!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale       = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob                                                  = Job.Make(TextAppearSlowlyCoroutine("... HEY! That's not a nice thing to..."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale   = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale                              = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text                      = "Scylla";
        // This is the last line, with the speaker on the left and bubble scale -1 like the other
        // lines at x -182.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("XENOROS!! THE RACE IS ON! DO YOU HEAR ME, WE WILL TAKE YOU DOWN!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // The panel animates out with slot 0 still showing the last speaker. Slot 1's deactivation
        // is left to the fade callback started earlier.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
    }
}
