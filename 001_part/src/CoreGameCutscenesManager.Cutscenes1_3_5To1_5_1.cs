/*
 * Plays four scripted dialogue sequences on the shared CutscenesPanel singleton, each as a Unity
 * coroutine that sets up portraits, a speech bubble and its icon, then shows lines one at a time.
 * Every line is started as a Job stored in the _textAppearSlowlyJob field and polled once per
 * frame until Completed, so each step waits for the previous line to finish. Each sequence waits
 * on WaitForGameFieldSetCoroutine before its first AnimateIn. The two boss sequences split their
 * dialogue around WaitForBossAppearCoroutine and WaitForVictoryCoroutine, and call AnimateOut
 * before each of those waits. Speakers are switched by changing portrait alpha, bubble mirroring
 * and the title text, not by rebuilding the panel.
 */
using System.Collections;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager> {

	/// <summary>
	/// Puts Ross and Bob's portrait in slot 0 and the boss portrait in slot 1, then runs three
	/// dialogue phases: one before the boss appears, one after it appears and one after victory.
	/// The boss slot starts inactive and is switched on only when the boss first speaks.
	/// </summary>
	private IEnumerator Cutscene1_3_5Coroutine()
	{
		// Show bob and the boss according to the story:
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		// Slots 1 and 2 are switched off up front so no portrait left over from an earlier
		// sequence shows; slot 1 is turned on again later, just before the boss's first line.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		// Loaded directly with Resources.Load from a Resources path, while the later sprite swap
		// in this method goes through DynamicAssetsManager.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		// All four sequences in this file place the left portrait at this same local position
		// (-240, 440, 0.5).
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

		// The boss portrait is looked up from the current stage's BossUnitId through
		// CoreGameManager.Setup, so this sequence shows whichever boss the stage data names rather
		// than a fixed sprite.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325f, 135f, 0.5f);
		// Doubled in x and y; 1_4_6 applies the same 2x scale to its boss portrait.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);

		// These four colors are assigned as tints. Alpha 1 shows a portrait and alpha 0 hides it
		// while its GameObject stays active, so changing speakers takes only a color assignment.
		Color fullAlpha = new Color(1f, 1f, 1f, 1f);
		Color invisible = new Color(1f, 1f, 1f, 0f);
		// Despite the name, this has full alpha with red at 1 and green and blue at 0.3, which
		// gives the boss portrait a red cast when shown; 1_4_6 declares a gray color under the
		// same name.
		Color fullBlackAlpha = new Color(1f, 0.3f, 0.3f, 1f);
		// Alpha is 0, so the near-black RGB values never show; this hides the portrait just as
		// invisible does.
		Color darkInvisible = new Color(0.05f, 0.05f, 0.05f, 0f);

		// First animate in
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		// Runs only after WaitForGameFieldSetCoroutine has finished, so the panel is not shown
		// before that wait ends.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		// Ross: talks
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		// The line is wrapped in Job.Make and stored in the shared _textAppearSlowlyJob field,
		// replacing the previous reference. The loop below yields one frame at a time until the
		// job reports Completed, and that wait is what holds the next speaker back.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ack! My dress is Soaked!\n\nWell at least we're almost across... I hope there's nothing else in the way...", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Tiwulf: talks
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		// This is where the boss slot is activated; before it, only Ross's portrait can show.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		// GUISprites[0] is the bubble behind the icon in GUISprites[1]. Both get their sprites by
		// name and their positions before they are activated below.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].SetSprite("speechBubble");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].scale = new Vector3(1.2f, 1.2f, 1f);
		// An x of 324 lines the bubble up with the boss portrait at x 325.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].transform.localPosition = new Vector3(324f, 653f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleAngryFace");
		// Shares the bubble's x and y so the icon sits on it; its z is -1 against the bubble's
		// 0.5.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].transform.localPosition = new Vector3(324f, 653f, -1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
		// TextBubble gets an x scale of 1 when the boss speaks and -1 when Ross or Bob speaks,
		// which mirrors the bubble toward whichever portrait is lit.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Tiwulf";
		// The color tags are part of the string handed to TextAppearSlowlyCoroutine and mark the
		// name in yellow.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Grrr... How dare you trespass! This river belongs to my master, <#ffff44>Kagan</color>!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Bob: talks
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		// Both bubble sprites are turned off before a left-side speaker, because in this sequence
		// they appear only with the boss.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		// Switches the left portrait to the angry sprite for Bob's line. It stays angry for the
		// rest of this method, including the later Ross and Bob lines.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobRossAngry");
		// Hides the boss portrait through alpha instead of deactivating it, so a color change
		// alone can bring it back.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wolves!! In the water?!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Animate out
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

		// Wait a little while and then appear the boss:
		yield return StartCoroutine(WaitForBossAppearCoroutine());

		// Animate in again
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		// Another talk of tiwulf
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		// Reached after AnimateOut, WaitForBossAppearCoroutine and a fresh AnimateIn. The bubble
		// sprite set earlier is reused and only the icon changes, to the skull.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleSkull");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Tiwulf";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Haha! <#ffff44>Kagan</color> would have you suffer!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Tiwulf: talks 2 done
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

		// Wait for victory
		yield return StartCoroutine(WaitForVictoryCoroutine());

		// Animate in again
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		// Tiwulf: final talk
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		// The bubble and icon are still active from the previous boss line because nothing
		// deactivated them across the victory wait, so only the icon sprite is replaced here.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleIconExclaimation");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Tiwulf";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Kagan</color>... will finish my hunt...", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Ross: talks
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		// Hides the boss portrait and both bubble sprites before the closing left-side lines.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("This is really weird... Why would the <#ffff44>Wolves of Kagan</color> venture this close to <#ffff44>Collie Town</color>? I thought the <#ffff44>Council</color> had dealt with them!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Bob: Last talk
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		// Nothing about sprites, colors or the bubble changes before this line, so Bob speaks with
		// the same angry portrait and mirrored bubble used for Ross's line.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We better get out of here!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Animate Out
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
	}

	/// <summary>
	/// Bob and Ross only, with no boss: slots 1 and 2 are switched off and four lines alternate
	/// between the two names, with only the title changing between them. There are no boss or
	/// victory waits, so AnimateOut follows as soon as the last line completes.
	/// </summary>
	private IEnumerator Cutscene1_4_1Coroutine()
	{
		// Show bob according to the story:
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		// Fetches the happy sprite through DynamicAssetsManager by name, where 1_3_5 loads it from
		// a Resources path.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobRossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

		// First animate in
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		// Bob: talks
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ross? Are you sure we have to be here? It's SOOOO HOT!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Ross: talks
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ugh! I know... but that's what it says here on the Game Guide! LOOK!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Bob: talks
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What rubbish... I don't like this one bit!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Ross: Last talk
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		// Inserts the player's NameForTranslation from PersistentDataController inside a color
		// tag. The value is read when this line starts, not when the coroutine begins.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Oh hey, <#ffff44>" + PersistentDataController.Instance.User.NameForTranslation + "</color>! Remember, <#ffff44>Water aligned Spheres</color> are strong against <#ffff44>Fire</color> creatures... use them well!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Animate out
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

	}

	/// <summary>
	/// Same three-phase shape as 1_3_5 with a different boss and colors. Here the boss slot is
	/// active from the start and hidden by color, and the method ends by clearing HoldStageEndPanel
	/// on CoreGameManager.
	/// </summary>
	private IEnumerator Cutscene1_4_6Coroutine()
	{
		// Show bob and the boss according to the story:
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		// The icon is turned off before the panel appears and is turned on again with a new sprite
		// when the boss first speaks.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobRossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325f, 135f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);

		Color fullAlpha = new Color(1f, 1f, 1f, 1f);
		Color invisible = new Color(1f, 1f, 1f, 0f);
		// Shares its name with the red tint in 1_3_5, but here it is a mid-gray at full alpha, so
		// this boss portrait is darkened rather than reddened.
		Color fullBlackAlpha = new Color(0.6f, 0.6f, 0.6f, 1f);
		// Pure black at alpha 0, which hides the portrait just as invisible does.
		Color darkInvisible = new Color(0f, 0f, 0f, 0f);

		// First animate  in
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		// Ross: talks
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		// The boss slot is already active, so it has to be hidden by color before Ross's first
		// line or it would show next to her.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I see some low ground without any lava...\n\nLet's head there!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Fewulf: Talks
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].SetSprite("speechBubble");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].scale = new Vector3(1.2f, 1.2f, 1f);
		// The bubble and icon get the same layout as the boss bubble in 1_3_5.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].transform.localPosition = new Vector3(324f, 653f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleAngryFace");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].transform.localPosition = new Vector3(324f, 653f, -1f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Fewulf";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ARH-WOOOOOOOOOOOOOOoooo!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Bob: Talks
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("More wolves!!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Animate out
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

		// Wait a little while and then appear the boss:
		yield return StartCoroutine(WaitForBossAppearCoroutine());

		// Animate in again
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		// Another talk of Fewulf
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		// The bubble sprite from the first phase is kept. Only the icon changes, to the
		// exclamation icon, before both are activated again.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleIconExclaimation");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Fewulf";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You...\n\nSo you are the ones who ended my brother's hunt! You will pay!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Ross: talks 2
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		// Back to Ross: the boss is hidden by alpha, both bubble sprites are turned off and
		// TextBubble is mirrored to -1.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We're participants of the <#ffff44>Council's 496th Games</color>! You're not supposed to attack us!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Fewulf: talks 2
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		// The icon changes to the skull. Both bubble parts are activated again because Ross's line
		// turned them off.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleSkull");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Fewulf";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Defilers!!\n\nI will bring you to my master...", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Fewulf: talks 2 done
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
		// Both bubble sprites are turned off right after AnimateOut, so the lines after victory
		// show only the text bubble and Ross's portrait.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);

		// Wait for victory
		yield return StartCoroutine(WaitForVictoryCoroutine());

		// Animate in again
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		// Final words
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		// The left portrait is shown and the boss is hidden, both through alpha, so only
		// visibility changes.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = invisible;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Quick! Run for the low lands!\n\nThat was a little too close... We should really have a word with <#ffff44>the Council</color> about this, huh Bob?", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// The left portrait switches from the angry sprite to the happy one between the two final
		// lines, at the same time as the title changes to Bob.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobRossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Phew! Yeah and we should warn the other participants not to venture so far out...", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Animate out
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
		// Set after the last AnimateOut. Of the four sequences here, only this one writes
		// HoldStageEndPanel on CoreGameManager.Instance.
		CoreGameManager.Instance.HoldStageEndPanel = false;
	}

	/// <summary>
	/// Bob and Ross only, like 1_4_1. Its first line passes false to TextAppearSlowlyCoroutine,
	/// after which this method swaps the portrait and waits for a click itself. The player's
	/// NameForTranslation appears in three of its lines.
	/// </summary>
	private IEnumerator Cutscene1_5_1Coroutine()
	{
		// Show bob according to the story:
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobRossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

		// First animate in
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		// Ross: talks
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		// This is the only call in the file that passes false where the others pass true; the code
		// after it handles the pause before Bob's line.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What have we gotten ourselves into now, Bob...? This place gives me the creeps!\n\n<#ffff44>" + PersistentDataController.Instance.User.NameForTranslation + "</color>?? What are you doing here!?", false));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Runs once the first line's job completes and before the click wait, so the happy
		// portrait is on screen while the player reads the finished text.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobRossHappy");

		//Wait for click to continue:
		while (!Input.GetMouseButtonDown(0)) {
			yield return null;
		}

		// Bob: talks
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Err... maybe... we could get <#ffff44>" + PersistentDataController.Instance.User.NameForTranslation + "</color> to help us clear out this <#ffff44>Dark</color> swamp?\n*nervous laugh*", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Ross: talks
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Great idea Bob!\nWould you? Please <#ffff44>" + PersistentDataController.Instance.User.NameForTranslation + "</color>?\n... ...\n\nOh, Okay? Great! Thank youuuu!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Ross: ends
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Be careful! <#ffff44>Light aligned Spheres</color>, like Bob here, are strong against <#ffff44>Dark</color> creatures, but also weak to <#ffff44>Dark</color> attacks!\nYou lead the way... Bob and I will follow...\n*nervous laugh*", true));
		// The title is not changed for this closing line, so it keeps "Ross" from the line before.
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Animate out
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
	}
}
