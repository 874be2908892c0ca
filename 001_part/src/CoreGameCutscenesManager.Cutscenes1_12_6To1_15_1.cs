/*
 * Each coroutine stages one scripted dialogue scene on the shared CutscenesPanel singleton, and
 * they all follow the same steps. First it resets the three sprite slots, puts the stage boss's
 * portrait in slot 0 and positions slots 0 and 1, then waits for WaitForGameFieldSetCoroutine
 * before animating the panel in. Each spoken line sets the title, the bubble scale and the visible
 * slot, then starts TextAppearSlowlyCoroutine through Job.Make and stores it in the shared
 * _textAppearSlowlyJob field. It then polls that job once per frame, so lines play strictly one
 * after another. Some scenes animate out, wait on WaitForVictoryCoroutine, and reopen the panel
 * for a closing exchange.
 */
using System.Collections;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    /// <summary>
    /// Plays two exchanges: one after the field is set and one after WaitForVictoryCoroutine
    /// returns. Every sprite and transform is set before the first wait, so the panel is fully
    /// configured by the time AnimateIn runs.
    /// </summary>
    IEnumerator Cutscene1_12_6Coroutine()
    {
        // All three slots are reset here because the panel is a singleton and an earlier scene may
        // have left any of them active. Slot 2 is switched off and not used anywhere in this file.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        // The portrait comes from the boss unit id in the current stage data, so slot 0 shows
        // whichever boss this stage is configured with, not a fixed sprite.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // Slot 1 sits right and high at (325, 440) and slot 0 sits left and low at (-240, 135).
        // Every coroutine in this file uses these same positions, with z at 0.5 for both slots.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobRossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 135, 0.5f);
        // This scene enlarges the portrait to scale 2, where the others use 1.5. The second
        // exchange resets it to 1 before slot 0 is reused for a character sprite.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(2, 2, 1);

        // Running the wait through StartCoroutine and yielding on it suspends this scene until
        // that coroutine finishes, so nothing below happens before the game field is set.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Naiad";

        // No bubble scale is set before this first line, so the bubble keeps whatever scale the
        // panel last held. The job handle replaces any earlier value of _textAppearSlowlyJob,
        // which is safe here because each earlier job has already completed.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("HALT! ... Guards, dispose of the trespassers!", true));

        // This loop polls the job, and yield return null resumes it on the next frame. The next
        // line therefore starts, at the earliest, on the frame after this job reports Completed.
        // Without the loop, the next Job.Make would start a second text coroutine while this one
        // is still running.
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // A speaker switch sets the title, the bubble scale and the visible slot before the next
        // text job starts, so the line appears already attributed to its speaker.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        // Throughout this file, scale (1, 1, 1) goes with slot 1 (right) becoming visible and (-1,
        // 1, 1) goes with slot 0 (left). The bubble is mirrored on x toward the side that is
        // speaking.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WHOA?!", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Naiad";

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);

        // The <#ffff44> … </color> pairs are rich-text colour tags passed through in the string.
        // Here they wrap the proper names to be highlighted in that yellow.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Council's</color> orders! None are to pass through these lands!!", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wait.. What?? We're LOOKING for the <#ffff44>Council</color>....", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // The panel is animated out before the victory wait, so it is out of the way while the
        // stage is played.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

        // The closing exchange runs only after this wait returns. If victory never happens, the
        // rest of this coroutine never runs.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        // Slot 0 is raised to y 440 and returned to scale 1, matching slot 1's height, because
        // further down it carries the rossAngry and rossHappy sprites instead of the double-size
        // boss portrait.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        // The title is set to "Bob" here, and the slot toggles below make slot 1 the one shown for
        // this line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        // The sprite is swapped after the slot is activated, but both happen in the same frame
        // before the next yield, so the earlier bobRossAngry image is not rendered again.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Ross</color>! We are going to be crushed to a pulp!", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        // Slot 0 is activated while it still holds the boss portrait. The rossAngry assignment two
        // lines down happens in the same frame, so only the new sprite is drawn.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I don't get it... I'm getting the feeling the <#ffff44>Council</color> is trying to hide something!", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // The same speaker continues, so only the sprite changes; the title, bubble scale and
        // visible slot are kept from the previous line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's see if anyone up the <#ffff44>Rief Coast</color> has any idea what's going on...", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // After this call the scene is over; the panel is left animated out for whatever runs
        // next.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

        yield break;
    }
    
    /// <summary>
    /// Plays a single exchange with no victory wait. The portrait is at 1.5 scale, and slot 1's
    /// sprite is not assigned during setup; it is assigned just before slot 1 first appears.
    /// </summary>
    IEnumerator Cutscene1_13_1Coroutine()
    {
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 135, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Frozlop";

        // The boss line is spoken from slot 0 with the bubble scale left unchanged from whatever
        // the panel last held.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Muahahaha! <#ffff44>Wizard of Coast</color> command us to destroy you!", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        // Slot 1 receives its sprite only now, in the same frame it is activated, so whatever
        // sprite it held from a previous scene is never drawn.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobRossAngry");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We just need passage through to the <#ffff44>Pallid Peaks</color>! We're representatives of the <#ffff44>Council of Spherea</color>!", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Frozlop";

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);

        // The escaped quotes keep the quotation marks inside the C# string, so the dialogue shows
        // the quoted phrase with its colour tags.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Trickery!! <#ffff44>Council</color> say, \"<#ffff44>Great Evil</color> is coming!\", me thinks \"<#ffff44>Great Evil</color>\" is you!", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        // The same slot 1 stays visible and only its image changes to bobHappy for Bob's line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Uh oh...", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // The panel animates out and the coroutine ends; nothing here waits for victory, so no
        // further dialogue follows the fight from this method.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

        yield break;
    }

    /// <summary>
    /// Plays two exchanges separated by WaitForVictoryCoroutine, with the same setup values as the
    /// previous scene.
    /// </summary>
    IEnumerator Cutscene1_13_6Coroutine()
    {
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 135, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Swondine";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("So it falls to me to apprehend the insurgents... The <#ffff44>Wizard</color> will not be too pleased with you when I bring you to him...", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // Bob takes over from the boss: the title, right-side bubble and slot 1 are set before
        // slot 1's sprite is replaced.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Who is this mysterious \"<#ffff44>Wizard of the Coast</color>\" anyway?", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // Ross speaks from the same slot 1 by swapping its sprite; the bubble stays at scale 1
        // from the Bob line and no slot is toggled.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Sounds like someone we should avoid! Run!!", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

        // The fight happens during this wait; the panel was animated out just before it.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        // After victory the title is reset to the boss name. Slot 0 still holds the boss portrait
        // assigned during setup, because this method never reassigns it.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Swondine";

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);

        // The \n\n sequence inserts a blank line between the two sentences inside the bubble.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("And so, now the responsibility rests on the <#ffff44>Hero of the Savannah</color> to rid this land of you...\n\nI must... rest...", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        // Slot 1 last showed rossAngry, so it is switched back to bobRossAngry for this closing
        // line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobRossAngry");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We don't have to fight!\nWe're only looking to make contact with the <#ffff44>Council</color>!\nWhy don't any of the denizens believe us??", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
        
        yield break;
    }

    /// <summary>
    /// Plays a single exchange with no victory wait; the boss speaks twice in a row before the duo
    /// replies.
    /// </summary>
    IEnumerator Cutscene1_14_1Coroutine()
    {
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 135, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Calerin";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Stop right there!\n\nYou must be the terrorists the <#ffff44>Wizard of the Coast</color> was talking about! Leaving a trail of havoc in your wake...", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // Nothing is changed between these two jobs, so the second line keeps the boss title, slot
        // 0 and the bubble scale of the first.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WE WILL STOP YOU!!", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        // The sprite is assigned in the same frame slot 1 is activated, so slot 1's previous image
        // is not shown.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobRossAngry");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Oh no...", true));
        
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // The scene ends with the panel animated out and no wait on victory.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

        yield break;
    }

    /// <summary>
    /// Plays an opening boss line, waits for victory, then continues the boss's speech before Ross
    /// answers.
    /// </summary>
    IEnumerator Cutscene1_14_6Coroutine()
    {
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 135, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Calerin";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("These intruders must be stopped!\n\nRally the elite guard!", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // The panel is animated out before the victory wait so it is out of the way while the
        // stage is played.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

        yield return StartCoroutine(WaitForVictoryCoroutine());

        // No title, slot or bubble is set after AnimateIn. These two lines rely on the "Calerin"
        // title and the visible slot 0 set earlier in this method, since nothing here changes them
        // between the two exchanges.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Why are you doing this to us?? You MUST be the \"<#ffff44>Great Evil</color>\" the <#ffff44>Council</color> told us about...", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // A second consecutive line from the same speaker: again only a new text job is started
        // and awaited.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Our land is now broken, take what you want and leave us be...", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        // Slot 1 gets rossAngry directly, because this scene never assigned it a sprite during
        // setup.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... ...", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // Closes the panel after Ross's wordless reply; the coroutine then ends.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

        yield break;
    }

    /// <summary>
    /// Opens with the duo rather than the boss: slot 0 receives the boss portrait during setup but
    /// stays hidden until the third line.
    /// </summary>
    IEnumerator Cutscene1_15_1Coroutine()
    {
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 135, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // The title, bubble scale and slot toggles are set straight after AnimateIn, so Ross's
        // opening line is attributed before any text appears.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("No no no no no... This is going all wrong...", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // Ross keeps speaking, so the title, slot and sprite from the previous line are reused
        // unchanged.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Spherea's</color> inhabitants think we're the bad guys now...", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // The "Lerat" line is shown with the boss portrait that was put in slot 0 during setup,
        // mirrored to the left with bubble scale -1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lerat";

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("*squeal* *squeak* *squeak* *squeak*", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        // Slot 1 last showed rossAngry, so it is switched to bobHappy for Bob's line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Uh oh... more trouble up ahead!", true));

        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // The panel animates out and the coroutine ends without waiting on victory.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

        yield break;
    }
}
