/*
 * Plays two scripted dialogue cutscenes as coroutines on the cutscene manager. Each waits for
 * WaitForGameFieldSetCoroutine, brings the singleton CutscenesPanel in, and steps through lines of
 * dialogue. For each line it sets the portrait sprite, its scale and position, the bubble's
 * mirroring and the speaker title, then types the text through TextAppearSlowlyCoroutine wrapped
 * in a Job and polls it every frame. Partway through, the stage boss's portrait drops in on a
 * second sprite slot with a field shake. The panel then animates out, the coroutine waits on
 * WaitForVictoryCoroutine while play continues, and the panel returns for a closing exchange.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager> {

    /// <summary>
    /// Runs as one coroutine in two halves: pre-battle dialogue ending in the boss's entrance,
    /// then, after WaitForVictoryCoroutine completes, a post-battle conversation. Slot 0 of
    /// CutsceneSprites carries every speaker in turn. Slot 1 is used only for the boss drop-in.
    /// </summary>
    IEnumerator Cutscene2_16_1Coroutine() {
        // Nothing on the panel is touched until this nested coroutine finishes, so the dialogue
        // and the later ShakeField call start only once WaitForGameFieldSetCoroutine has
        // completed.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		// Slot 0 is enabled once here and never disabled in this method. The post-victory half
		// relies on that and sets only its sprite, scale and position.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaSad");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		// Speakers sit at y 440 with z 0.5. Throughout both cutscenes a positive x (182 or 240) is
		// paired with a bubble x-scale of 1, and a negative x with -1. Keep the pair in step when
		// moving a portrait.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);
		// A bubble scale of (1,1,1) leaves it unmirrored. The later (-1,1,1) blocks flip it
		// horizontally to match a portrait on the negative-x side.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		
		// Each line is typed by TextAppearSlowlyCoroutine inside a new Job stored in the shared
		// _textAppearSlowlyJob field. That field is overwritten for every line, so only the latest
		// job is tracked. The while loop yields one frame at a time until Completed is true, so
		// the next speaker is not set up before the current text finishes.
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("Oh no!", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;

		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("She's destroying everything! All living things, everything is becoming corrupted!", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		// The speaker changes by reassigning sprite, scale, position, bubble scale and title as
		// one block. Each value is written in full rather than relying on the previous speaker's
		// state, because the previous block may have left a different position or bubble side.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("This is really bad...", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("That's an understatement! I need to get to the Crystals now, before anything else happens!", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("Crystals? What?", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		// This speaker stands at x 240 with an unmirrored bubble, which sets up slot 0's starting
		// x before the relative tween below shifts it.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("Godfrey, that sheep looks hurt... let's see if it's okay!", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;

		// Slot 1 shows the boss's portrait, looked up by the stage's BossUnitId. It starts at y
		// 1800, z 0.4, scale 2, so it is larger than the speaker portraits and sits at a different
		// depth from slot 0's z 0.5.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0, 1800, 0.4f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2, 2, 1);
	    // The field shake is started at the same moment as both tweens, and none of them is
	    // awaited. The boss line below begins typing while the portrait is still moving.
	    SolvaraMonoSingleton<GameField>.Instance.ShakeField(25);
		// The tween's second argument marks the target as relative, so over 0.3 seconds the boss
		// portrait moves by (0,-1550,0). From the start set above, y goes from 1800 to 250.
		Go.to( SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0,-1550,0), true));
		// Also relative: slot 0 is pushed 1000 units along x. From the 240 set for the last
		// speaker it ends at 1240, moving it aside while the boss speaks.
		Go.to( SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000,0,0), true));
		
		// The title shows the boss unit's Name from UnitDataService, looked up by the same
		// BossUnitId as the portrait, instead of a fixed string.
		UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("Baaaaaaaaaaaaaaa...!!!", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		// Only slot 1 is hidden here. Slot 0 stays active but keeps the +1000 x offset until the
		// post-victory block writes an absolute position again.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
		
		// The panel is out while the game runs. This coroutine resumes only after
		// WaitForVictoryCoroutine completes.
		yield return StartCoroutine(WaitForVictoryCoroutine());
		
		
		// The panel returns with slot 0 still active. The absolute localPosition written just
		// below overrides the offset left by the earlier tween, so offsets do not pile up.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("You stupid Blob!", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
		// A localScale x of -1 mirrors the portrait itself, so this sprite faces the other way
		// from its earlier appearance at scale (1,1,1).
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("OW!", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("But why the crystals?", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		// Here the speaker sits at x -182, the mirror of the 182 used earlier, and the bubble
		// flips to -1 to match.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("I never got to tell you! The golem of the forest.. told me to seek the crystals. I have no idea what will happen there, but we have to try!", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("We got nothing to lose anyway!", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		// Closes the panel after the last line. Slot 0 is left active, since nothing in this
		// method disables it.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();		
    }


    /// <summary>
    /// Same two-phase layout as the cutscene above, with different lines. The boss slot is hidden
    /// right after the boss speaks, not when the panel closes. The post-victory half opens with the
    /// boss portrait shown in slot 0 instead of slot 1.
    /// </summary>
    IEnumerator Cutscene2_16_7Coroutine() {
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		// Slot 0 is enabled again at the start, so this cutscene does not depend on the state the
		// previous method left it in.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("So much.. undead everywhere!", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("She must be trying to create an army that would overrun the entire continent...", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("But to what end? She mentioned Great Evil..", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;

		// Boss drop-in set up exactly as in the first cutscene: slot 1 enabled, portrait by
		// BossUnitId, start at y 1800 and scale 2.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0, 1800, 0.4f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2, 2, 1);
	    SolvaraMonoSingleton<GameField>.Instance.ShakeField(25);
		// Relative tween: y 1800 becomes 250 over 0.3 seconds, while the shake and the text run
		// alongside it.
		Go.to( SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0,-1550,0), true));
		// Slot 0 was last placed at x 182, so this relative move ends at 1182.
		Go.to( SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000,0,0), true));
		
		UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("ROAR! BEWARE THE UNDEAD!", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		// Slot 1 is turned off before the next speaker appears, so the boss portrait does not stay
		// on screen behind the remaining lines.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
		// The absolute position and the x-scale of -1 set here replace both the tween's offset and
		// the prior orientation for this speaker.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("Be careful!", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		// The panel closes for gameplay. It returns only after WaitForVictoryCoroutine completes.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
		
		yield return StartCoroutine(WaitForVictoryCoroutine());
		
		
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		// After victory, slot 0 is reused for the boss through GetPortraitSpriteByUnit rather than
		// a named cutscene sprite. It is set at scale 1.5 and placed at (-270,195), lower than the
		// y 440 of speaker portraits. The bubble is flipped to -1 to match the negative x.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-270, 195, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
		// The boss name is looked up again from UnitDataService with the same BossUnitId, giving
		// the same title as during the drop-in.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId).Name;
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("Go... to the... crystals, Goddess... There is great power there...", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
		// Scale must go back to (1,1,1) here. Otherwise the 1.5 used for the boss portrait would
		// carry over to this and later speakers.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("Crystals again? Great power?", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("If you are heading to the crystals to find the answer to your awakening, then maybe Xenoasia is headed there too!", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("For more power!", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
		// Negative x -182 is paired with bubble -1, consistent with the other left-side
		// placements.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		
		_textAppearSlowlyJob = Job.Make( TextAppearSlowlyCoroutine("Like I'd let her!", true));
		while ( !_textAppearSlowlyJob.Completed )
		    yield return null;
			
		// Final exit of the panel. Slot 0 stays active with the last speaker's sprite, and nothing
		// here resets it.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();	
		
    }
}
