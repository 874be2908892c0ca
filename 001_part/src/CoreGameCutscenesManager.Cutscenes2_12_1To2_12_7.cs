/*
 * Plays two scripted dialogue cutscenes, 2_12_1 and 2_12_7, as coroutines on the cutscene manager.
 * Each one has a pre-battle exchange and a post-battle exchange, split by WaitForVictoryCoroutine,
 * with the panel animated out while the battle is played. Both drive the CutscenesPanel singleton.
 * Slot 0 of CutsceneSprites shows whoever is speaking and is reconfigured for each speaker, while
 * slot 1 shows the stage boss portrait dropping in during a field shake. Every line is started
 * through the shared field _textAppearSlowlyJob and polled once per frame, so lines play strictly
 * one after another; the TRACE symbol is defined for this file only.
 */
#define TRACE
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelveLor;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
	/// <summary>
	/// Runs cutscene 2_12_1. Ross, Scylla and Bob talk, the stage boss drops in and Godfrey speaks.
	/// Control then goes to gameplay until victory, after which a short closing exchange plays. The
	/// coroutine is expected to be started with StartCoroutine on this manager, because its nested
	/// waits also use StartCoroutine.
	/// </summary>
	private IEnumerator Cutscene2_12_1Coroutine()
	{
		// Nothing on the panel or the GameField is touched until this nested coroutine finishes,
		// so every sprite, title and shake below happens only after the field is set.
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		
		// AnimateIn is not awaited, so the sprite and title set on the following lines are already
		// in place while the panel animates in.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

		// Slot 0 is activated only here. Each later speaker change reuses the same renderer by
		// swapping its sprite, scale, position, bubble scale and title, so every one of those five
		// values must be set again or the previous speaker's value carries over.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		// Speakers on the right sit at x 240 with the bubble scale at +1 on x. Speakers on the
		// left sit at x -182 or -240 with the bubble mirrored to -1, which keeps the bubble's tail
		// on the speaker's side.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

		// Each line replaces the class field with a new job wrapping TextAppearSlowlyCoroutine and
		// then yields one frame at a time until Completed is true. The next speaker is therefore
		// set up only after the current line's coroutine ends, and whatever that coroutine waits
		// on decides how long each line stays.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's try to stick together from now on."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
		// The bubble is mirrored on x because Scylla is on the left at x -182.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Alright."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What is this place?"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("These are the Murke Swamps. It's normally quite murky, but I sense something isn't right..."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You're more in tune with this continent, maybe that's your powers telling you something!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
		// A localScale x of -1 mirrors Bob's image horizontally while he stands on the left at x
		// -240.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1.0f, 1.0f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's check it out!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Slot 1 is turned on only for the boss entrance. Its sprite is the portrait of the
		// current stage's boss unit, looked up by BossUnitId rather than by a cutscene sprite
		// name.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);

		// The boss starts at y 1800 at double size, a starting point the tween below moves down
		// from.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0f, 1800f, 0.4f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2.0f, 2.0f, 1f);

		// The shake is started just before the tweens so the drop and the shake happen together.
		// The argument is passed through as given.
		SolvaraMonoSingleton<GameField>.Instance.ShakeField(25);

		// Both tweens are relative, taking 0.3 seconds. The boss moves from y 1800 by -1550 and
		// ends at y 250. Slot 0 moves by -1000 on x, so Bob goes from x -240 to -1240 and is
		// pushed aside.
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -1550f, 0f), true));
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(-1000f, 0f, 0f), true));

		// The title shows the boss unit's Name from its local unit data, using the same BossUnitId
		// as the portrait, so the name and the picture always refer to the same unit.
		UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
		// The tweens are not awaited. The boss line starts typing while both sprites are still
		// moving.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ARGHHHH!!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}


		// The boss portrait is hidden before Godfrey speaks. Setting slot 0's localPosition
		// absolutely on the following lines undoes the -1000 offset the tween added.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Definitely something wrong here!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// The panel leaves before the battle and keeps slot 0 configured as Godfrey. Nothing is
		// reset here.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();

		// Control passes to gameplay, and the rest of the method runs only once this nested
		// coroutine returns.
		yield return StartCoroutine(WaitForVictoryCoroutine());

		// After victory the panel comes back in. It still holds Godfrey's setup until the lines
		// below overwrite it with Ross.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ARGH ENOUGH MUSHROOM SQUISHING BOB!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Ross keeps speaking, so the sprite, position, bubble and title are left exactly as set
		// for the previous line and only the text changes.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's get to the bottom of this! And Scylla?"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// The sprite is looked up by this exact string, so whatever GetCutsceneSpriteByName
		// returns for it is what appears.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("ScyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yes, yes, no running off..."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Bob stands on the right here at x 240 with scale +1 on x, so unlike his earlier line his
		// image is not mirrored.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We'll keep an eye on Scylla!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// The method ends with the panel animating out. Slot 0 stays active with Bob's setup, and
		// any later cutscene sets its own sprite again before showing anything.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();

	}

	/// <summary>
	/// Runs cutscene 2_12_7. Scylla and Ross meet Xenoros, who summons the stage boss before the
	/// battle. After victory, Xenoros speaks once more and Bob and Scylla close. The structure
	/// matches Cutscene2_12_1Coroutine: a field wait, a pre-battle exchange with a boss drop, a
	/// victory wait and a post-battle exchange.
	/// </summary>
	private IEnumerator Cutscene2_12_7Coroutine()
	{
		// As in 2_12_1, nothing is shown until the game field is set.
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

		// Slot 0 is activated once and then reconfigured for each speaker, exactly as in the
		// earlier cutscene.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("The air in the swamp.. feels heavier the deeper we move in... It's giving me a headache.."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Are you alright Scylla? We can always stop for a short rest."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Do you hear that...?"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenorosHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		// Xenoros uses his own placement at (65, 500), higher and nearer the centre than the other
		// speakers, with the bubble unmirrored.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(65f, 500f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoros";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("O nina imimoya amanzi , ngenanele amandla akho bese uphendula ucingo lwami..."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		// Ross stands on the left here at x -240 with the bubble mirrored, the reverse of his
		// right-side placement in 2_12_1.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Xenoros! Stop right there!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenorosHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(65f, 500f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoros";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I really don't have time to be interrupted, ladies. Dragon of Water, answer my call!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// The boss entrance repeats 2_12_1: the stage boss portrait is enlarged to scale 2 and
		// starts at y 1800.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0f, 1800f, 0.4f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2.0f, 2.0f, 1f);

		SolvaraMonoSingleton<GameField>.Instance.ShakeField(25);

		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -1550f, 0f), true));
		// Here slot 0 is pushed +1000 on x instead of -1000. Xenoros goes from x 65 to 1065, off
		// the opposite side from the one Bob left by in 2_12_1, while the boss again settles at y
		// 250.
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000f, 0f, 0f), true));

		// The boss name is read from local unit data by the same BossUnitId used for the portrait.
		UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ROAR!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Unlike 2_12_1, slot 1 is not hidden before the panel animates out. The boss portrait
		// stays active on the panel through the battle.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();

		yield return StartCoroutine(WaitForVictoryCoroutine());

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

		// Slot 1 is deactivated only now, after AnimateIn has already been called. Only Scylla's
		// slot 0 setup below is meant to show.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

		// Scylla uses her angry sprite with the usual left-side placement at x -182 and a mirrored
		// bubble.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Xenoros!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenorosHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		// Xenoros comes back at his absolute position (65, 500), which overwrites the +1000 offset
		// the pre-battle tween left on slot 0.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(65f, 500f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoros";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I would love to stay, little goddess, but I must run. Your efforts to stop me will be futile in the end, you will see."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
		// Bob is mirrored on x and placed on the left at x -240, matching his pre-battle layout in
		// 2_12_1.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1.0f, 1.0f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("He's gone..."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.0f, 1.0f, 1f);
		// Scylla stands on the right this time at x 182 with the bubble unmirrored, the mirror
		// image of her usual x -182 placement.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Tch!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// The panel animates out with slot 0 still active and set to Scylla's last layout. The
		// coroutine then ends without waiting for the animation to finish.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
		
	}
}
