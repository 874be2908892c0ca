/*
 * Plays two scripted story scenes as Unity coroutines, each running before and after a boss fight.
 * Each scene first waits for the game field, then opens the shared CutscenesPanel and shows a run
 * of dialogue lines. For each line it swaps the portrait, speaker name and bubble direction, then
 * waits for the line to finish. Partway through, the stage's boss portrait drops in while the
 * field shakes, and the panel closes until the victory wait returns. Afterwards the panel reopens
 * for the closing lines. Both scenes share the single _textAppearSlowlyJob field, so only one
 * scene can be tracked at a time.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Manages Core Game Cutscenes
/// </summary>
public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
	#region Cutscene Coroutines

	/// <summary>
	/// Play Cutscene 2-17-1
	///
	/// Expected Data: (1) boss vs xenoasia
	/// </summary>
	private IEnumerator Cutscene2_17_1Coroutine()
	{
		// ======================================
		// Wait until game field is set
		// ======================================
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());

		// ======================================
		// Strong <Cutscene> Setup
		// ======================================
		CutscenesPanel.Instance.AnimateIn();

		// First Sprite
		CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		// Portraits are fetched by name from DynamicAssetsManager, and one Image
		// (CutsceneSprites[0]) is reused for every speaker rather than one per character.
		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaSad");
		// Scale is reset on every speaker change, so a horizontal flip set for one portrait (as
		// for Bob later) never carries over to the next.
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		// Left-side speakers use a negative x and right-side speakers a positive x. The bubble
		// scale below follows the same sign.
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.50f);

		// Only flip the text bubble, do not flip the name with the second container
		CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		// Portrait, bubble direction and name must all be set before the message job starts,
		// because the text starts appearing as soon as the job is made.
		CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

		// First message
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Screams! The creatures are screaming!", true));
		// Polls once per frame (yield return null) until the typing job reports Completed. This
		// keeps the next speaker's setup from running while the current line is still showing.
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Second message
		CutscenesPanel.Instance.ShadowflameParticle.transform.localPosition = new Vector3(170, 195, 1);
		CutscenesPanel.Instance.ShadowflameParticle.Play();

		// The same portrait Image switches to Xenoasia at (85, 500), the right side, so the bubble
		// is unflipped below.
		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("xenoasiaNeutral");
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(85, 500, 0.50f);

		// A bubble scale of +1 points to a right-side speaker and -1 to a left-side one. This
		// matches the sign of the portrait's x position at each step.
		CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.TitleTextMesh.text = "Xenoasia";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Bow down to death!", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// The shadowflame effect is hidden while Ross speaks and shown again only for Xenoasia's
		// lines.
		CutscenesPanel.Instance.ShadowflameParticle.gameObject.SetActive(false);

		// Thrid message
		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.50f);

		CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("No!!! Stop!", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// The particle is re-enabled first and then Play is called, so the effect restarts for
		// Xenoasia's next line.
		CutscenesPanel.Instance.ShadowflameParticle.gameObject.SetActive(true);
		CutscenesPanel.Instance.ShadowflameParticle.Play();

		// Fourth Message
		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("xenoasiaNeutral");
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(85, 500, 0.50f);

		CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.TitleTextMesh.text = "Xenoasia";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ah goddesses. Your resistance is futile, you are but little girls... in a world that is so very vast...", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;
		
		// Fifth Message
		CutscenesPanel.Instance.ShadowflameParticle.gameObject.SetActive(false);

		// Repeats the Scylla setup from the scene's first line: the same portrait name, position
		// (-182, 440) and flipped bubble.
		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaSad");
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.50f);

		CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Why did you kill the Dragonlord? Why are you doing this?", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// The effect is turned back on before Xenoasia's sixth line, and it stays active through
		// the seventh line and the boss spawn.
		CutscenesPanel.Instance.ShadowflameParticle.gameObject.SetActive(true);
		CutscenesPanel.Instance.ShadowflameParticle.Play();

		// Sixth Message
		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("xenoasiaNeutral");
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(85, 500, 0.50f);

		CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.TitleTextMesh.text = "Xenoasia";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Foolish little girls.. I'm just helping the world along. That little man was weak! Seeking to conquer only this continent, such tiny dreams! I need a GREATER POWER!", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Seventh message
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("But oh, look at the time! I must be moving along! I shall leave you with my new friends!", true));
		// The seventh line keeps the portrait, name and bubble from the sixth, so only a new text
		// job is started.
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// ======================================
		// Spawn Boss Unit
		// ======================================
		CutscenesPanel.Instance.ShadowflameParticle.Stop();
		// Setting Transform.parent keeps the particle's world position, but from now on it moves
		// with portrait 0, including the slide-off tween below.
		CutscenesPanel.Instance.ShadowflameParticle.transform.parent = CutscenesPanel.Instance.CutsceneSprites[0].transform;

		// Open up second sprite container
		CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		// The second Image shows the boss portrait for the stage's BossUnitId, so the same scene
		// works for whatever boss the stage data names.
		CutscenesPanel.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		// The boss portrait starts at y = 1800, well above the dialogue positions (around
		// 440–500), and at double size.
		CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0, 1800, 0.4f);
		CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);

		// The shake and both tweens are started in the same frame without waiting, so they play
		// together while the boss line types.
		GameField.Instance.ShakeField(25f);
		// With the relative flag, the -1550 is added to the start position: y goes from 1800 to
		// 1800 - 1550 = 250 over 0.3 seconds.
		Go.to(CutscenesPanel.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -1550f, 0f), true));
		// Also relative: Xenoasia's portrait moves from x = 85 to 85 + 1000 = 1085, carrying the
		// reparented particle with it.
		Go.to(CutscenesPanel.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000f, 0f, 0f), true));

		// The name shown comes from the same BossUnitId as the portrait, so the title and image
		// always refer to the same unit.
		var unitData = UnitDataService.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
		CutscenesPanel.Instance.TitleTextMesh.text = unitData.Name;

		// This line is shown under the boss's name with the bubble still unflipped from Xenoasia's
		// last setup.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Deeeeaaathhhh....", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Eighth message
		CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);

		// With the boss Image hidden, portrait 0 is reused for Ross. The absolute localPosition
		// replaces the x offset added by the slide-off tween.
		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.50f);

		CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
		// This is the last line before the fight. The panel closes right after it finishes.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WAIT!", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// ======================================
		// Wait for victory
		// ======================================
		CutscenesPanel.Instance.AnimateOut(false);

		// The scene coroutine is suspended until the victory coroutine finishes. If that never
		// happens, the winning dialogue below never runs.
		yield return StartCoroutine(WaitForVictoryCoroutine());

		// ======================================
		// Strong <Cutscene> Winning Setup
		// ======================================
		CutscenesPanel.Instance.AnimateIn();

		// First sprite
		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		// Scylla appears on the right here (x = +182), unlike the left-side -182 used before the
		// fight, so the bubble is unflipped below.
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.50f);

		CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I don't understand anything! Why is everyone speaking in riddles?!", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// First sprite
		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.50f);

		CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I suppose being dead for a few millenia does that to you...", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// First sprite
		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaHappy");
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.50f);

		CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Well, she's definitely looking for more power. I guess heading towards the crystals would be a good start!", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// First sprite
		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");
		// A negative x scale mirrors Bob's portrait only. The next speaker setup in either scene
		// resets it to 1.
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.50f);

		// Bob stands on the left at x = -240, so the bubble is flipped even though the portrait
		// itself is mirrored.
		CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		CutscenesPanel.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeah!", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// ======================================
		// Close <Cutscene>
		// ======================================
		CutscenesPanel.Instance.AnimateOut(false);
	}

	#endregion

	#region Cutscene Coroutines

	/// <summary>
	/// Play Cutscene 2-17-7
	///
	/// Expected Data: (1) boss vs xenoasia
	/// </summary>
	private IEnumerator Cutscene2_17_7Coroutine()
	{
		// ======================================
		// Wait until game field is set
		// ======================================
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());

		// ======================================
		// Strong <Cutscene> Setup
		// ======================================
		CutscenesPanel.Instance.AnimateIn();

		// First Sprite
		CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		// Opens the same way as the first scene: the panel is animated in, portrait 0 is enabled,
		// and Scylla is placed on the left at (-182, 440).
		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaAngry");
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.50f);

		// Only flip the text bubble, do not flip the name with the second container
		CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

		// First message
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("The creatures won't stop coming! Argh!", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Second message
		CutscenesPanel.Instance.ShadowflameParticle.transform.localPosition = new Vector3(170, 195, 1);
		// The particle has not been reparented in this scene yet, so its position was set relative
		// to its existing parent before Play.
		CutscenesPanel.Instance.ShadowflameParticle.Play();

		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("xenoasiaNeutral");
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(85, 500, 0.50f);

		CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.TitleTextMesh.text = "Xenoasia";
		// Xenoasia has a single line here before the boss appears, compared with several lines in
		// the first scene.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ah, you are still here? Why don't I let my new friend take care of you?", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// ======================================
		// Spawn Boss Unit
		// ======================================
		CutscenesPanel.Instance.ShadowflameParticle.Stop();
		// As in the first scene, the particle becomes a child of portrait 0 and keeps its world
		// position, so it slides off with that portrait.
		CutscenesPanel.Instance.ShadowflameParticle.transform.parent = CutscenesPanel.Instance.CutsceneSprites[0].transform;

		// Open up second sprite container
		CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		// The boss Image is enabled and assigned the stage boss portrait, using the same start
		// values as the first scene: y = 1800 and scale 2.
		CutscenesPanel.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0, 1800, 0.4f);
		CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);

		GameField.Instance.ShakeField(25f);
		// A relative tween from y = 1800 to 250 over 0.3 seconds, started in the same frame as the
		// shake.
		Go.to(CutscenesPanel.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -1550f, 0f), true));
		// A relative move of portrait 0 from x = 85 to 1085. The particle follows as its child.
		Go.to(CutscenesPanel.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000f, 0f, 0f), true));

		var unitData = UnitDataService.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
		// The title switches to the boss's unit name just before the roar line starts typing.
		CutscenesPanel.Instance.TitleTextMesh.text = unitData.Name;

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("RAWRRRRR!!!!!", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// ======================================
		// Wait for victory
		// ======================================
		CutscenesPanel.Instance.AnimateOut(false);

		// The closing lines wait until the victory coroutine completes. The panel was animated out
		// just before this.
		yield return StartCoroutine(WaitForVictoryCoroutine());

		// ======================================
		// Strong <Cutscene> Setup
		// ======================================
		CutscenesPanel.Instance.AnimateIn();

		// First Sprite
		CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		// The boss Image was disabled on the line above, and the particle is still a child of
		// portrait 0. Playing it here puts the effect on Xenoasia again.
		CutscenesPanel.Instance.ShadowflameParticle.Play();

		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("xenoasiaNeutral");
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		// Resetting portrait 0 to (85, 500) also undoes the +1000 slide-off from before the fight,
		// and the child particle moves back with it.
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(85, 500, 0.50f);

		// Only flip the text bubble, do not flip the name with the second container
		CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.TitleTextMesh.text = "Xenoasia";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("My, you are persistent... well follow me if you must, but do know you will fail!", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// First Sprite
		CutscenesPanel.Instance.ShadowflameParticle.gameObject.SetActive(false);
		// The particle is deactivated first, so it does not show over Scylla's portrait on the
		// same Image.
		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("scyllaAngry");
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.50f);

		// Only flip the text bubble, do not flip the name with the second container
		CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

		// First message
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("She's crossing the sea!", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// First Sprite
		CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		// Ross is placed on the right at x = +240 here, so the bubble is unflipped below, unlike
		// Ross's left-side lines elsewhere.
		CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.50f);

		// The bubble scale's sign matches Ross's positive x, following the same rule as every
		// other speaker.
		CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Then that's where we're going!", true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// ======================================
		// Close <Cutscene>
		// ======================================
		CutscenesPanel.Instance.AnimateOut(false);
	}

	#endregion
}
