/*
 * Scripted dialogue coroutines for five story stages are partial members of the cutscene manager,
 * and each one drives the shared CutscenesPanel singleton through the same sequence. It chooses
 * which CutsceneSprites slots are active and what art they hold, waits on one of the manager's
 * wait coroutines (game field set, boss appear, victory), animates the panel in, and plays one
 * line at a time. For each line it sets TitleTextMesh, starts TextAppearSlowlyCoroutine through
 * Job.Make into the shared _textAppearSlowlyJob field, and polls Completed once per frame before
 * moving on. A scene ends with AnimateOut(false), and 1_6_6 also clears
 * CoreGameManager.HoldStageEndPanel as its last step.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
	/// <summary>
	/// Three-phase scene: dialogue before play, a second exchange after WaitForBossAppearCoroutine,
	/// and a closing exchange after WaitForVictoryCoroutine. Between phases the panel is animated
	/// out, so play continues while the coroutine is suspended inside the wait. Slot 0 holds Bob
	/// and Ross art on the left and slot 1 holds the boss portrait on the right, and the speaker is
	/// shown by giving the other slot a transparent color rather than by deactivating it.
	/// </summary>
	private IEnumerator Cutscene1_6_6Coroutine()
	{

		// Unlike the later scenes, this one keeps slot 1 active from the start, because the boss
		// portrait is faded in and out by color. Slot 2 is switched off so no art left over from
		// an earlier scene stays visible.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		// Every portrait and its position are set before the game-field wait and AnimateIn, so the
		// panel never appears with old art in place.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240,440,0.5f);

        // The right-hand portrait comes from the current stage's BossUnitId rather than from a
        // named cutscene sprite. It sits lower than the left portrait (y 135 against 440) and is
        // drawn at twice its size on x and y, with z left at 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325,135,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f,2f,1f);

        // Both are white with alpha 1 or 0, so they show or hide a sprite without tinting it.
        Color fullAlpha = new Color(1f,1f,1f,1f);
        Color invisible = new Color(1f,1f,1f,0f);

        // The boss is shown with RGB at 0.6 instead of 1, so when the speaking state applies it
        // the portrait is opaque but darker than the left art. darkInvisible is all zeros, so it
        // hides the boss entirely.
        Color fullBlackAlpha = new Color(0.6f,0.6f,0.6f,1f);
        Color darkInvisible = new Color(0,0,0,0);

        // The coroutine is started on this manager and awaited, so nothing below runs until it
        // finishes. That keeps the panel from animating over a board that is not yet ready.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        // Bob speaks first, so the left art is opaque and the boss portrait is fully transparent
        // but still active.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        // Each line repeats one pattern: a new job replaces the one in _textAppearSlowlyJob, and
        // the loop yields one frame per check. The next line therefore starts on the frame after
        // Completed becomes true. If the loop is dropped, later lines would overwrite the text and
        // the job field while this line is still playing.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Can we just get out of here?\n\nPlease?"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        // The roles swap for the boss's line. The left art is hidden and the boss portrait is
        // shown with the darker opaque tint.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;

        // GUISprites 0 and 1 share the same x and y and differ only in z (-1 and -2), so the face
        // icon is layered over the bubble. Both are configured before SetActive(true), so they
        // appear already in place.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].SetSprite("speechBubble");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].transform.localPosition = new Vector3(-33,715,-1);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleAngryFace");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].transform.localPosition = new Vector3(-33,715,-2);

        // A negative x scale mirrors the bubble horizontally, and the 1.2 factor enlarges it on
        // both axes.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].scale = new Vector3(-1.2f,1.2f,1);


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);

        // TextBubble's x scale follows which side is speaking. It is 1 while the right-hand slot
        // speaks and -1 while the left-hand slot speaks, and every scene in this file keeps that
        // pairing.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lowulf";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Did you think <#ffff44>Kagan</color> would let you get away so easily after what you have seen...?"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }



        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;

        // The left art changes to the angry version while it is made visible again for Ross's
        // reply, and the bubble icons are hidden so they only go with the boss's lines.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);

        // Flipped back to -1 because the speaker is now on the left.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1,1,1);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Uh oh..."));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        // The panel leaves for the fight. The coroutine then stays suspended until
        // WaitForBossAppearCoroutine returns.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

		yield return StartCoroutine(WaitForBossAppearCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        // The boss speaks again. Only the visibility and tint are set, because the boss sprite and
        // its position from the first phase are reused.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;

        // Only the face icon is swapped. GUISprites[0] still holds the mirrored speech bubble and
        // both keep their earlier positions. TextBubble's scale is left at -1 from Ross's line,
        // not reset to 1 as in the first boss line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleSkull");

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lowulf";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Haven't you heard? Curiosity killed the cat... Or in our case, the nosey little adventurers!"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }

        // The icons are switched off before the panel leaves, so they are not visible when it
        // animates in after victory.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

		yield return StartCoroutine(WaitForVictoryCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
        // After victory only the left art is used, so slot 1 is deactivated rather than made
        // transparent. It stays inactive until a later scene turns it back on.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("This is getting really worrying... and still no word from the <#ffff44>Council</color>! Bob and I are going to take this up directly with <#ffff44>Lady Svara</color>."));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }

        // The player's NameForTranslation is placed inside a color tag at run time. A name that
        // itself contains rich-text tags would become part of that markup.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We'll catch up with you soon <#ffff44>"+SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation+"</color>!\n\nPlease don't get yourself hurt! I can tell Bob really likes you!"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);


        // Clearing this flag is the last step, after the final AnimateOut call. Code that reads
        // HoldStageEndPanel therefore sees it cleared only once the closing dialogue has run. This
        // is the only scene in this file that writes the flag.
        SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageEndPanel = false;
	}

	/// <summary>
	/// A single pre-play exchange between Ross and Bob, drawn with one combined sprite in slot 0.
	/// The title text changes for each speaker but the art does not, and there is no wait after the
	/// dialogue.
	/// </summary>
	private IEnumerator Cutscene1_7_1Coroutine()
	{
		// Slots 1 and 2 are turned off because the whole scene uses the single combined image in
		// slot 0.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240,440,0.5f);

        // The scene plays after the field is ready and then ends. Later victory and boss waits for
        // this stage are not part of this coroutine.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmm... <#ffff44>The Council</color> has just issued a decree that <#ffff44>496th Games</color> participants should neutralise all aggressive wildlife from <#ffff44>Collie Town</color> to the <#ffff44>Wyr Sanctuary</color>..."));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Why would they allow something like that? There must be something they're not telling us!"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeah... that's certainly out of character...\n\nBob! We have to get to the bottom of this!!"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        // Two lines in a row share the "Ross" title. The title is only reassigned when the speaker
        // changes.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>"+SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation+"</color>, it's not nice, but I guess you should do as the Council decrees for now...\n\nBob and I will be back soon..."));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
	}

	/// <summary>
	/// A scene that runs only after victory. There is no game-field wait, so the panel first
	/// appears once WaitForVictoryCoroutine returns, using the art prepared here beforehand.
	/// </summary>
	private IEnumerator Cutscene1_8_6Coroutine()
	{

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossHappy");

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240,440,0.5f);

        // The art and position are set before this wait, so they are ready whenever victory comes.
        yield return StartCoroutine(WaitForVictoryCoroutine());


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ah! There you are, <#ffff44>"+SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation+"</color>...\n\nThis is so frustrating! Argh!"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }
        // This is the only call in this file that passes a second argument, false, to
        // TextAppearSlowlyCoroutine. The explicit click wait that follows comes from this scene,
        // not from the text coroutine.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Lady Svara</color> refuses to give a reason for the <#ffff44>Council's</color> order... And all these creatures are being quashed by <#ffff44>Battlers</color> like you!", false));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        // The art switches to the angry image before the click wait, so the angry art stays on
        // screen while the finished line waits to be dismissed.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");

        // Input.GetMouseButtonDown(0) is only true in the frame the primary button is pressed. The
        // loop checks it once per frame, so the scene moves on at the first new press after the
        // previous line finished.
        while(!Input.GetMouseButtonDown(0))
        {
        	yield return null;
        }


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Calm down Ross! Don't take your anger out on <#ffff44>"+SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation+"</color>...\n\nIt -is- in the decree after all..."));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        // The happy art returns for Ross's apology. Slot 0 is the only image, so the art change
        // alone shows the change of mood.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossHappy");


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I guess you're right... Sorry, <#ffff44>"+SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation+"</color>...\n\nI've seen enough... Bob and I are gonna head back to the <#ffff44>Council's Keep</color>..."));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
	}

	/// <summary>
	/// Two phases. A pre-play exchange plays after the field is set, then the panel animates out
	/// until victory, and a closing exchange follows. Slot 0 art changes with the speaker's mood
	/// (angry for Ross, happy for Bob).
	/// </summary>
	private IEnumerator Cutscene1_11_6Coroutine()
	{

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240,440,0.5f);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Can you believe it! The <#ffff44>Council's Keep</color> was locked! ... Abandoned!\n\nHow could they do this to us!"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
       	// The title and the art both change before the line starts, so the new face is shown from
       	// the first character.
       	SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Get your gameface on, <#ffff44>"+SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation+"</color>... I think Ross is about to take this into her own hands!"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        // The speaker and art are unchanged, so Bob's second line keeps the title and the happy
        // image.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You -are- coming with us, right?"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        // The panel leaves for gameplay, and the coroutine stays suspended in the victory wait
        // until the closing exchange.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

		yield return StartCoroutine(WaitForVictoryCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        // The art is reset to the angry image because the first phase left Bob's happy image in
        // slot 0.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Well... We're at the edge of the <#ffff44>Wyr Sanctuary</color>...\n\nThe <#ffff44>Council</color> said this was the boundary, but I say we press on!"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("*gulp*"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Be prepared for anything <#ffff44>"+SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation+"</color>... Something in the air is definitely amiss!"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
	}

	/// <summary>
	/// A single pre-play conversation with three speakers. Lady Svara's art sits in slot 0 on the
	/// left and the combined Bob and Ross art sits in slot 1 on the right. Unlike 1_6_6, the
	/// speaker is shown by activating one slot and deactivating the other, and TextBubble's x scale
	/// is set to 1 or -1 in step with it.
	/// </summary>
	private IEnumerator Cutscene1_12_1Coroutine()
	{

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);

        // Both slots are given sprites and positions up front, but slot 1 stays inactive until the
        // first swap. This way the swaps below only have to toggle which slot is active.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("ladySvaraGood");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossHappy");

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240,440,0.5f);
        // Both portraits use y 440 and the same z, so they differ only in side. The x values are
        // the same ones 1_6_6 uses, -240 for the left slot and 325 for the right.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325,440,0.5f);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... <#ffff44>Ross</color>? <#ffff44>Bob</color>?? What are you doing here? And who's this you have with you?"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        // The first switch to the right-hand speaker. Slot 1 becomes the only visible image and
        // the bubble scale below is set to 1 to match that side.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Lady Svara</color>! What a relief! Oh this is <#ffff44>"+SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation+"</color>, Bob and I think he's a top candidate for the 496th games!"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


		// The same slot changes to angry art without any change in active state, for Ross's
		// follow-up line.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Where have you and the <#ffff44>Council</color> been?"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        // Back to Lady Svara on the left. Each switch sets the active states, the bubble scale and
        // the title together, and later switches repeat all of them.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1,1,1);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We've headed to our retreat in the <#ffff44>Pallid Peaks</color> for... some investigative work..."));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        // The speaker is unchanged, so this line reuses the current title, slot and bubble scale.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I am heading back to <#ffff44>Collie Town</color> to leave some instructions with the town elders...\n\nAre you coming with me?"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wha? No.. What's with the decree to cull the aggressive wildlife?!"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1,1,1);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("All will be revealed in time child..\n\nScurry along back now! Farewell friends!"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        // Slot 1 changes from the combined image to Bob alone for his line, so after this point
        // slot 1 stands for Bob.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Something's not right... Investigative work??"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);

        // Slot 0 is reused for Ross after Lady Svara's last line. Its sprite is replaced with
        // Ross's angry image, so from here the left side is Ross and the bubble scale goes to -1
        // to match.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1,1,1);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeah.. it's going to be a long arduous trek, but we need to get to the <#ffff44>Pallid Peaks</color>!"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }


        // Only the expression changes for Ross's final line. The slot, title and bubble scale stay
        // as set above.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("From what we've seen, its nothing <#ffff44>"+SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation+"</color> can't handle.. right??"));
        while(!_textAppearSlowlyJob.Completed)
        {
        	yield return null;
        }

        // The scene ends with the panel animating out, and no victory or boss wait follows in this
        // coroutine.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
	}
}
