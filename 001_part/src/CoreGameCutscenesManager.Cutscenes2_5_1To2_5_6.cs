/*
 * Plays two scripted dialogue sequences for the cutscene manager. Each is a coroutine that drives
 * the shared CutscenesPanel singleton through a fixed list of spoken lines. Each one first waits
 * for WaitForGameFieldSetCoroutine and animates the panel in. For every line it then sets a sprite
 * slot's image, scale and position, the bubble's mirror state and the speaker title, starts
 * TextAppearSlowlyCoroutine as a Job held in the shared _textAppearSlowlyJob field, and polls that
 * job each frame until it is Completed. Midway, each sequence hides the panel, yields on
 * WaitForVictoryCoroutine, then animates back in for a second block of lines before a final
 * AnimateOut, and boss lines take their portrait and name from the stage's BossUnitId rather than
 * a fixed sprite name.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>


{
    /// <summary>
    /// A pre-battle exchange of five lines, a hold on WaitForVictoryCoroutine, then five
    /// post-battle lines. Only slot 0 of CutsceneSprites is used, so every line replaces the
    /// previous speaker's image, scale and position in that single slot.
    /// </summary>
    private IEnumerator Cutscene2_5_1Coroutine()
    {
        // yield return StartCoroutine suspends this coroutine until the nested wait finishes, so
        // the panel cannot appear before that wait ends.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
                SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // Slot 0 is activated once here and never turned off in this method; later lines only swap
        // its sprite and transform, so its active state carries through both dialogue blocks.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(1f,1f,1f);
        // Named speakers in this method all sit at y 440 and z 0.5, with x of plus or minus 240
        // (182 for Scylla) choosing the side; the boss pose further down uses a different y and
        // scale.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(240f,440f,.5f);
        // The bubble scale is set again on every line because an earlier line may have left it at
        // x = -1; skipping the reset would keep the bubble mirrored from the previous speaker.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // Each line is a Job wrapping TextAppearSlowlyCoroutine, stored in the field shared by
        // both cutscenes and overwritten per line. The loop below yields one frame at a time until
        // Completed, which is what keeps one line from starting before the last has finished.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wow! What is this place!"));
        
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }     
        // Each line repeats the same five assignments on slot 0 (sprite, scale, position, bubble
        // scale, title), because nothing is restored between lines and any field left out would
        // keep the previous speaker's value.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(-182f,440f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("These are the Ivory Shores of the Lake Selene, one of the most magical places in all of Xenoasia's Rest!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(240f,440f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Oh look! Sheep!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }     
        // The boss image is looked up by unit id through GetPortraitSpriteByUnit instead of by
        // cutscene sprite name, so this line shows whichever boss the current stage data names.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // An x scale of -1.5 both mirrors the portrait and enlarges it by half, and y 80 sits well
        // below the 440 of the named speakers; the next line's reset to (1,1,1) and y 440 is what
        // undoes both.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(-1.5f,1.5f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(-200f,80f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1,1,1);
        // The title comes from the same BossUnitId through UnitDataService, so the shown name and
        // portrait always refer to the same unit.
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("BAAAAAHHHH!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }     
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(182f,440f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine("Stay back! They're not the friendly kind..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }  
        // The panel leaves for the battle; the next statement holds this coroutine until
        // WaitForVictoryCoroutine returns, so the remaining lines run only after it.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
        yield return StartCoroutine(WaitForVictoryCoroutine());
        // Slot 0 still holds the scyllaAngry pose at (182, 440) from the last pre-battle line; the
        // assignments below restate it in full so this line does not depend on that leftover
        // state.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(182f,440f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Even here! Why are they still affected even here?!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }     
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(-240f,440f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
                _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Scylla..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }     
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(182f,440f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "This was Xenoasia's most sacred place! Somebody owes me an explanation!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        } 
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(240f,440f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("That's the spirit!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        } 
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        // Bob appears mirrored here with x scale -1 and at x -240, the opposite side from his
        // unmirrored pose at (240, 440) earlier.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(-1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(-240f,440f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("At least she's angry with someone else this time!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        } 
        // Ends with the panel hidden and slot 0 still active, holding Bob's sprite and mirrored
        // transform.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
    }
    /// <summary>
    /// Follows the same pattern as above, but uses three slots: 0 and 1 for the party, and 2 for
    /// the boss portrait, which slides in with tweens while the party slides out. The boss's
    /// UnitData is fetched once and reused for each of its lines.
    /// </summary>
    private IEnumerator Cutscene2_5_6Coroutine()
    {
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(240f,440f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Are we reaching the other side of the lake? I see a valley!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }     
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(-182f,440f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeah magic was emanating from here, but not any more... this is way too quiet..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }       
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(1f,1f,1f);
        // Bob and Godfrey stand at x +290 and -290, wider apart than the single-speaker 240, with
        // Godfrey mirrored by x scale -1; both share one bubble and the combined title.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(290f,440f,.5f);
        // Slot 1 is activated only in this method and is turned off again before Scylla's next
        // line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale= new Vector3(-1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition= new Vector3(-290f,440f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob and Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Look out!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }  
        // Slot 2 is placed at y 1800 and scale 2 before the tween starts, since the tween's offset
        // is added to whatever position the slot holds at that moment.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].transform.localPosition= new Vector3(0f,1800f,.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].transform.localScale= new Vector3(2f,2f,1f);
        
        // With the true argument, each tween adds its offset to the current local position over
        // 0.3 seconds: slot 2 moves from y 1800 to 150, slot 0 from x 290 to 1290, and slot 1 from
        // x -290 to -1290. Go.to returns without waiting, so the boss line below starts while the
        // sprites are still moving.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f,-1650f,0), true));
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000f,0f,0), true));
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(-1000f,0f,0), true));
        // Captured once here and reused at the boss's second pre-battle line, after the slots have
        // been rearranged.
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You shall not pass, weaklings! My master demands it!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }   
        
        // Slots 1 and 2 are hidden, and slot 0's position is set back to (-182, 440) because the
        // tween above pushed it 1000 units to the side.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(-182f,440f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You will tell us what is happening! Or I will.. I will! Attack you!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }     
        // The swap uses SetActive alone, so slot 2 keeps its sprite, scale 2 and tweened position.
        // The bubble also keeps the x -1 mirror from Scylla's line, since it is not reset here.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You have no power yet, puny Goddess!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // The panel is hidden for the battle, and the post-battle block starts only once
        // WaitForVictoryCoroutine returns.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
        yield return StartCoroutine(WaitForVictoryCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // This line assigns no sprite, title or bubble, so what it shows is whatever state the
        // last pre-battle line left: slot 2 active and the boss's name as title.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Dragonloorrddd.. I have failed youu..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }   
        // Slot 2 is hidden, and slot 0, off since the boss's second line, is turned back on for
        // the party's closing exchange.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(-240f,440f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Dragonlord... no it can't be! Xenoros has returned? Why didn't you say Scylla? You of all people should have sensed ..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }     
        // A second line by the same speaker needs no setup, because the sprite, transform, bubble
        // and title from the previous line still hold.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("It makes sense now! Scylla! You haven't regained your full strength?! Why didn't you tell!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }     
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaSad");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(182f,440f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("*sulk* I didn't want to appear weak in-front of my sister? *sobs*"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }     
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale= new Vector3(1f,1f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition= new Vector3(-240f,440f,.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1,1,1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("There there... There's nothing to be embarrassed about... *hugs*"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }     
        // Only the sprite changes; the position (-240, 440), the bubble mirror and the Ross title
        // all carry over from the previous line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Now.. let's hunt down this Dragonlord!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }     
        // Ends with slot 0 still active and slots 1 and 2 left hidden from earlier steps.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);      
    }
}
