/*
 * Two cutscene coroutines of CoreGameCutscenesManager drive the shared CutscenesPanel singleton
 * through scripted dialogue. Each one first sets which sprite slots are active, what they show and
 * where they sit. It then waits for WaitForGameFieldSetCoroutine, animates the panel in and plays
 * its lines one at a time through TextAppearSlowlyCoroutine. Each line is wrapped in a Job held in
 * the shared _textAppearSlowlyJob field and polled until Completed. The first coroutine closes the
 * panel mid-scene, waits on WaitForVictoryCoroutine, then reopens it for a second exchange. Title,
 * bubble and slot settings persist on the panel, so each change of speaker sets them again.
 */
using System.Collections;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
	/// <summary>
	/// Cutscene for chapter 1, level 15 and after.
	/// </summary>
	/// <returns>The cutscene1 coroutine.</returns>
	IEnumerator Cutscene1_15_6Coroutine()
	{
		// Set UI for this cutscene
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		// Slots 1 and 2 start hidden so only the boss portrait in slot 0 shows; slot 2 is never
		// turned on in this method.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		
		// Boss icon
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.
			GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);

		// Set positions
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new UnityEngine.Vector3(325, 440, 0.5f);
		// The 1.5 scale on slot 0 is never reset in this method, so the portrait stays enlarged
		// each time slot 0 is shown again.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new UnityEngine.Vector3(-240, 135, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new UnityEngine.Vector3(1.5f, 1.5f, 1.0f);

		// Layout is finished before this wait, and the panel appears only after the game field
		// coroutine ends.
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0.0f);
		
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		// Across speakers only the sign of the x component changes (1 here, -1 for Grondine),
		// which selects the bubble's horizontal orientation.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(1.0f, 1.0f, 1.0f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");
		
		
		// Text Action
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("UGH! Where is the <#ffff44>Council</color>!?", true));
		// Checking Completed once per frame means the next line starts only after this one
		// finishes, so two lines never run at once and the shared job field is replaced only after
		// its previous job is done.
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Why would they ask the inhabitants of the land to block access to their retreat... then not be here?!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		
		
		// Grondine's line shows slot 0, which still holds the boss portrait set at the start of
		// the method.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Grondine";
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(-1.0f, 1.0f, 1.0f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		
		// Text Action
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Grrrrr...", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(1.0f, 1.0f, 1.0f);
		
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
		
		// Text Action
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("C.. C.. C.. CAT!!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		
		// The panel closes here while play continues; the rest of the method waits for the
		// coroutine on the next line.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
		
		// The second dialogue block runs only once WaitForVictoryCoroutine ends.
		yield return StartCoroutine(WaitForVictoryCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0.0f);
		
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(1.0f, 1.0f, 1.0f);
		
		// The slots are set again after reopening because the panel keeps whatever state it had
		// when it closed.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");
		
		// Text Action
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Look Bob! Someone's left a trap door open!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		
		// Only the sprite in slot 1 is swapped; the title stays "Ross", so this changes the
		// portrait without changing the speaker.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
		
		// Text Action
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ewww, what is that stench? ... This must lead to... the forbidden pits of the <#ffff44>Nef Abyss</color>!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");
		
		// Text Action
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("C'mon, we have to go, if they're down there, we have to find them!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		
		// Closing the panel is the last step, so the coroutine ends right after the out animation
		// starts.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
	}
	
	
	/// <summary>
	/// Cutscene for chapter 1, level 16.
	/// </summary>
	/// <returns>The cutscene1 coroutine.</returns>
	IEnumerator Cutscene1_16_1Coroutine()
	{
		// Set UI for this cutscene
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		
		// Images
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.
			GetCutsceneSpriteByName("bobHappy");
		// Both portraits are assigned up front. Slot 1 stays hidden until Ross speaks, so speaking
		// turns only toggle visibility.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.
			GetCutsceneSpriteByName("rossAngry");
		
		// Set positions
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new UnityEngine.Vector3(-240, 440, 0.5f);
		// Nothing here sets localScale, so each slot keeps whatever scale the panel last held.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new UnityEngine.Vector3(325, 440, 0.5f);

		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0.0f);
		
		
		// Speaking: Bob
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		
		// Text Action
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("*Chattering of teeth*", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		
		
		// Speaking: Ross
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		
		// Hiding slot 0 and showing slot 1 switches the view to the rossAngry portrait loaded
		// earlier.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new UnityEngine.Vector3(1.0f, 1.0f, 1.0f);
		
		// Text Action
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("C'mon Bob this is no time to be scared, its too late to turn back now... Let's get a move on!", true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		
		// This is the only out animation in this method, and the coroutine finishes right after
		// it.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
	}
}
