/*
 * Plays three scripted dialogue scenes, each as a coroutine that shows the cutscenes panel over
 * the game field. A scene waits for the field to be set, then plays pre-battle lines, a boss
 * entrance, and more lines. It then animates the panel out, waits for victory, and plays a short
 * post-battle exchange. Every line follows the same recipe: choose a sprite for slot 0 of
 * CutsceneSprites, place and scale it, mirror the text bubble to match, set the title, then run
 * TextAppearSlowlyCoroutine as a job and poll it each frame. The panel singleton's sprites, bubble
 * and particle keep whatever state the previous step left, so each step re-sets the values it
 * relies on. The shared _textAppearSlowlyJob field holds only the line currently being revealed.
 */
using System.Collections;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
	/// <summary>
	/// Runs four pre-battle lines with a boss drop-in after the second, then one line after the
	/// battle is won.
	/// </summary>
	private IEnumerator Cutscene2_15_1Coroutine()
	{
		// Yielding a started coroutine suspends this one until it ends, so nothing on the panel
		// changes until WaitForGameFieldSetCoroutine finishes.
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		// Slot 0 is activated once here and stays active for the rest of the scene; each later
		// speaker only swaps its sprite, scale and position.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(value: true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		// Speakers on the right use positive x with bubble scale x of 1, and speakers on the left
		// use negative x with bubble scale x of -1. All three scenes follow this pairing.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		// Overwrites the shared job field; the previous job has already reported Completed,
		// because every line waits in the loop below before moving on.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I have a bad feeling! We need to get to the Sol Shrine now!"));
		// yield return null resumes next frame, so Completed is checked once per frame and the
		// next speaker is set up only after the text job finishes.
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Ross moves to x -240, so the bubble below is mirrored with x scale -1.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("But they are at least a day away!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// The boss uses slot 1, so it can fall into view while slot 0 still shows the previous
		// speaker.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(value: true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		// The boss starts at y 1800 at double scale; the tween below takes it to y -1550 in 0.3
		// seconds, a drop of 3350 units, with a target z of 0 rather than the 0.4 set here.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0f, 1800f, 0.4f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
		// Shakes the field at the same moment the two tweens start.
		SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -1550f, 0f), useLocalPosition: true));
		// The Go.to calls return at once, so the boss drop and slot 0 sliding out to x -1000 run
		// alongside the boss's text reveal.
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(-1000f, 0f, 0f), useLocalPosition: true));
		// Looks up unit data by the same BossUnitId used for the portrait, so the title matches
		// the face. TextBubble.scale is not touched, so the bubble keeps Ross's mirrored -1.
		UnitData localGameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = localGameUnitData.Name;
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You will not interrupt!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Hides the boss again. Slot 0 was tweened to x -1000, which is why its position is set
		// back to (182, 440) before Scylla speaks.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(value: false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Oh for the love of god!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// setInactive is false, so the panel is animated out but left active. The
		// coroutine then stays suspended for the whole battle.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(setInactive: false);
		yield return StartCoroutine(WaitForVictoryCoroutine());
		// Slot 0 is still active from before the battle, so this post-battle part only sets its
		// sprite and transform.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hurry Ross! Let's go!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Ends the scene the same way as the pre-battle part, with the panel left active.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(setInactive: false);
	}

	/// <summary>
	/// Has the same shape as the first scene: Ross and Bob speak, the boss drops in, and Ross
	/// replies. After victory, Scylla and Ross speak in turn.
	/// </summary>
	private IEnumerator Cutscene2_15_2Coroutine()
	{
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(value: true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		// Ross starts on the right here, at x 240 with an unmirrored bubble.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We're here!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
		// Bob is the only speaker whose sprite is flipped, by x scale -1, while on the left at x
		// -240; the bubble is mirrored as for any left-side speaker.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I'm so tired..."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// This is the same boss entrance as in the first scene: slot 1 drops from y 1800 to -1550
		// while slot 0 slides to x -1000.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(value: true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0f, 1800f, 0.4f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
		SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -1550f, 0f), useLocalPosition: true));
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(-1000f, 0f, 0f), useLocalPosition: true));
		// The bubble keeps Bob's mirrored -1 while the boss's name is shown.
		UnitData localGameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = localGameUnitData.Name;
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Stop right there!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(value: false);
		// Slot 0 is off-screen after the tween, so its scale and position are set again along with
		// the angry Ross sprite.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Seems that we're going to have to fight our way to the top of the ruins..."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(setInactive: false);
		// The scene stays suspended here through the battle, and the post-battle lines play only
		// after WaitForVictoryCoroutine ends.
		yield return StartCoroutine(WaitForVictoryCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		// Slot 0's scale was -1 from Bob and its position was moved by the tween. Both are reset
		// here, so Scylla appears unflipped at (182, 440).
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("C'mon hurry! I have a really, really bad feeling about this!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(value: false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		// Ross switches to the left at x -240, so the bubble is mirrored for this last line.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeah something doesn't feel right..."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(setInactive: false);
	}

	/// <summary>
	/// Villains speak first and Scylla answers them. A shadowflame particle accompanies Xenoasia's
	/// two lines, and the boss drop-in slides slot 0 to the right. After victory, Ross, Scylla and
	/// Bob close the scene.
	/// </summary>
	private IEnumerator Cutscene2_15_7Coroutine()
	{
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(value: true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenorosHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		// Xenoros stands at (65, 500), higher and nearer the centre than the (±182 or ±240, 440)
		// spots used for the other speakers.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(65f, 500f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoros";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hahaha... you are TOO LATE GODDESSES! She has returned!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		// Scylla is on the left at x -182 with a mirrored bubble for both of her lines in this
		// pre-battle part.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Oh no... what have you DONE!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// The shake is followed by the particle and Xenoasia's first line.
		SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
		// Sets the particle's position relative to its current parent before playing it; the same
		// spot is used when it plays again for Xenoasia's second line.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.transform.localPosition = new Vector3(170f, 195f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Play();
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenoasiaNeutral");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(85f, 500f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoasia";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You are too loud..."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// The particle's GameObject is switched off while Scylla speaks. It is switched back on
		// before Play is called again for Xenoasia's second line.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.gameObject.SetActive(value: false);
		// A white tint shows slot 0's sprite in its own colours.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = Color.white;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("!!!!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Reactivates the particle before calling Play, so its effect shows again alongside the
		// angry Xenoasia sprite.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.gameObject.SetActive(value: true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Play();
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenoasiaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(85f, 500f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoasia";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Goddesses, you are but a speck in the greater picture. The Great Evil will consume us all eventually. I HAVE SEEN IT. RISE MY BEAST!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// The particle is stopped, then made a child of slot 0. Assigning Transform.parent keeps
		// the particle's world position, so it stays where it is now and then moves with slot 0
		// during the tween below.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Stop();
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.transform.parent = SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform;
		// The boss drop-in matches the other scenes: start at y 1800 at double scale, tween to y
		// -1550 over 0.3 seconds.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(value: true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0f, 1800f, 0.4f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
		SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -1550f, 0f), useLocalPosition: true));
		// Unlike the other two scenes, slot 0 slides out to x +1000, off to the right, carrying
		// the reparented particle with it.
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000f, 0f, 0f), useLocalPosition: true));
		// The bubble keeps Xenoasia's unmirrored scale of 1 while the boss's name is shown.
		UnitData localGameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = localGameUnitData.Name;
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I WILL DO YOUR BIDDING MY QUEEN."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Hides the boss and brings slot 0 back from x 1000 to the right-hand spot at (240, 440)
		// for Scylla's silent reply.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(value: false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("..."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// The panel is animated out but left active, as in the other scenes, before waiting for
		// the battle to end.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(setInactive: false);
		yield return StartCoroutine(WaitForVictoryCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		// Slot 0 is still active here and the particle is still its stopped child, so only the
		// sprite and transform are set for Ross.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Scylla!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Scylla appears sad on the left at x -182, with the bubble mirrored to match.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaSad");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("My head hurts! I think it's Xenoasia! Her presence.. it's killing this land!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Bob appears unflipped here, at x 240 with scale 1, unlike his left-side flipped
		// placement in the second scene.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Then let's go after that zombie dragon queen!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Animates the panel out with setInactive false, closing the scene without deactivating
		// the panel.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(setInactive: false);
	}
}
