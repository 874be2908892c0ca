/*
 * Plays scripted story dialogue over the core game scene, chosen by the static StageId once
 * persistent data has finished loading. Start maps the stage id to a single cutscene coroutine and
 * runs it as _cutsceneJob. Each cutscene sets up portrait slots on CutscenesPanel and holds the
 * stage until enemies exist. It then shows each line through its own _textAppearSlowlyJob and
 * polls that job until it completes. Some cutscenes also wait for victory or a boss through
 * event-driven helpers that set hold flags on CoreGameManager. Skip and OnDestroy kill the running
 * jobs, and the remaining helpers shake the camera, fade the screen or swap the depth and tint of
 * two sprites.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    /// <summary>
    /// Read once by Start. It is reset to null at the end of Start, so each assignment starts at
    /// most one cutscene; the empty-id and coop exits return before that reset and leave it
    /// unchanged.
    /// </summary>
    public static string StageId;
    public bool RunCutsceneInEditor;

    /// <summary>
    /// The running cutscene. Skip and OnDestroy kill it, and it is null until Start matches a stage
    /// id.
    /// </summary>
    private Job _cutsceneJob;
    /// <summary>
    /// The dialogue line being typed. Each cutscene replaces it for every line and polls its
    /// Completed flag, so at most one line types at a time.
    /// </summary>
    private Job _textAppearSlowlyJob;
    /// <summary>
    /// The last camera shake. It is kept so a new shake or CancelShake can finish it.
    /// </summary>
    private Tween _shakeTween;
    /// <summary>
    /// Typing speed. At 60 frames per second a frame lasts about 0.0167 s, so 0.0167 * 40 rounds to
    /// one character per frame.
    /// </summary>
    private float _charPerSec = 40;

    /// <summary>
    /// The camera's local position, captured on the first shake. Zero means not yet captured, so a
    /// camera sitting exactly at the origin is captured again on every shake.
    /// </summary>
    private Vector3 _initCam = Vector3.zero;

    // Use this for initialization
	private IEnumerator Start()
	{
        // Unity runs an IEnumerator Start as a coroutine, so this can poll once per frame. The
        // translation, language and user name read later in the dialogue depend on this data being
        // loaded.
        while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
        {
            yield return null;
        }
	    // With no stage id there is nothing to play, and the coroutine ends without touching
	    // StageId.
	    if (string.IsNullOrEmpty(StageId))
        {
            yield break;
        }

	    // In the main menu no cutscene starts, but control still falls through to clear StageId.
	    if (SceneManager.GetActiveScene().name.Equals("MainMenuScene"))
	    {
	    }
	    else if (SceneManager.GetActiveScene().name.Equals("CoreGameScene"))
	    {
            // Coop stages never get a cutscene. This exit skips the StageId reset.
            if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop)
            {
                yield break;
            }

            // Exact, case-sensitive matches, one coroutine per id. An id not listed here starts
            // nothing, and _cutsceneJob stays as it was.
            if (StageId.Equals("1-2-1"))
            {
                _cutsceneJob = Job.Make(Cutscene1_2_1Coroutine());
            }
            else if (StageId.Equals("1-2-4"))
            {
                _cutsceneJob = Job.Make(Cutscene1_2_4Coroutine());
            }
            else if (StageId.Equals("1-3-1"))
            {
                _cutsceneJob = Job.Make(Cutscene1_3_1Coroutine());
            }
            else if (StageId.Equals("1-3-5"))
            {
                _cutsceneJob = Job.Make(Cutscene1_3_5Coroutine());
            }
            else if (StageId.Equals("1-4-1"))
            {
                _cutsceneJob = Job.Make(Cutscene1_4_1Coroutine());
            }
            else if (StageId.Equals("1-4-6"))
            {
                _cutsceneJob = Job.Make(Cutscene1_4_6Coroutine());
            }
            else if (StageId.Equals("1-5-1"))
            {
                _cutsceneJob = Job.Make(Cutscene1_5_1Coroutine());
            }
            else if (StageId.Equals("1-5-6"))
            {
                _cutsceneJob = Job.Make(Cutscene1_5_6Coroutine());
            }
            else if (StageId.Equals("1-6-1"))
            {
                _cutsceneJob = Job.Make(Cutscene1_6_1Coroutine());
            }
            else if (StageId.Equals("1-6-4"))
            {
                _cutsceneJob = Job.Make(Cutscene1_6_4Coroutine());
            }
            else if (StageId.Equals("1-6-6"))
            {
                _cutsceneJob = Job.Make(Cutscene1_6_6Coroutine());
            }
            else if (StageId.Equals("1-7-1"))
            {
                _cutsceneJob = Job.Make(Cutscene1_7_1Coroutine());
            }

			//Ant Fight
			else if (StageId.Equals("1-8-6"))
            {
                _cutsceneJob = Job.Make(Cutscene1_8_6Coroutine());
            }

			//Mountain Fight
			else if (StageId.Equals("1-11-6"))
            {
                _cutsceneJob = Job.Make(Cutscene1_11_6Coroutine());
            }

			//Swimming Fight
			else if (StageId.Equals("1-12-1"))
            {
                _cutsceneJob = Job.Make(Cutscene1_12_1Coroutine());
            }
			else if (StageId.Equals("1-12-6"))
			{
				_cutsceneJob = Job.Make(Cutscene1_12_6Coroutine());
			}

			//sandy Island
			else if (StageId.Equals("1-13-1"))
			{
				_cutsceneJob = Job.Make(Cutscene1_13_1Coroutine());
			}

			//Mountain Boss Fight
			else if (StageId.Equals("1-13-6"))
			{
				_cutsceneJob = Job.Make(Cutscene1_13_6Coroutine());
			}

			//Snowy Steps
			else if (StageId.Equals("1-14-1"))
			{
				_cutsceneJob = Job.Make(Cutscene1_14_1Coroutine());
			}

			//Snowy Peak
			else if (StageId.Equals("1-14-6"))
			{
				_cutsceneJob = Job.Make(Cutscene1_14_6Coroutine());
			}

			//River Karis
			else if (StageId.Equals("1-15-1"))
			{
				_cutsceneJob = Job.Make(Cutscene1_15_1Coroutine());
			}

			//Karis Dream
			else if (StageId.Equals("1-15-6"))
			{
				_cutsceneJob = Job.Make(Cutscene1_15_6Coroutine());
			}

			//Ruins boss
			else if (StageId.Equals("1-16-1"))
			{
				_cutsceneJob = Job.Make(Cutscene1_16_1Coroutine());
			}

			//Credits time
			else if (StageId.Equals("1-16-6"))
			{
				_cutsceneJob = Job.Make(Cutscene1_16_6Coroutine());
			}

//Season 2 Cutscenes
			else if (StageId.Equals("2-1-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_1_1Coroutine());
			}

			//first stage of lez den
			else if (StageId.Equals("2-1-2"))
			{
				_cutsceneJob = Job.Make(Cutscene2_1_2Coroutine());
			}

			//leggy second chance boss stage
			else if (StageId.Equals("2-1-6"))
			{
				_cutsceneJob = Job.Make(Cutscene2_1_6Coroutine());
			}

			//altars on floo
			else if (StageId.Equals("2-2-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_2_1Coroutine());
			}

			//floo academy second chance boss stage
			else if (StageId.Equals("2-2-6"))
			{
				_cutsceneJob = Job.Make(Cutscene2_2_6Coroutine());
			}

			//enter pools az
			else if (StageId.Equals("2-3-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_3_1Coroutine());
			}

			//az second chance boss stage
			else if (StageId.Equals("2-3-6"))
			{
				_cutsceneJob = Job.Make(Cutscene2_3_6Coroutine());
			}

			// chomp side look cutscene
			else if (StageId.Equals("2-4-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_4_1Coroutine());
			}

			//glandular second chance boss stage
			else if (StageId.Equals("2-4-6"))
			{
				_cutsceneJob = Job.Make(Cutscene2_4_6Coroutine());
			}

			//head to veldt
			else if (StageId.Equals("2-5-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_5_1Coroutine());
			}

			else if (StageId.Equals("2-5-6"))
			{
				_cutsceneJob = Job.Make(Cutscene2_5_6Coroutine());
			}

			//Exit lez den 2
			else if (StageId.Equals("2-6-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_6_1Coroutine());
			}

			//Lezbot bonus stage
			else if (StageId.Equals("2-6-6"))
			{
				_cutsceneJob = Job.Make(Cutscene2_6_6Coroutine());
			}

			//Question Mark Shop into lez mountain
			else if (StageId.Equals("2-7-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_7_1Coroutine());
			}

			//Electro Wisp Fight
			else if (StageId.Equals("2-7-6"))
			{
				_cutsceneJob = Job.Make(Cutscene2_7_6Coroutine());
			}

			//Namuhhh intro to Dusty Canyon
			else if (StageId.Equals("2-8-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_8_1Coroutine());
			}
			//Draggable teeth at lez est
			else if (StageId.Equals("2-8-7"))
			{
				_cutsceneJob = Job.Make(Cutscene2_8_7Coroutine());
			}

			//Floating slimes
			else if (StageId.Equals("2-9-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_9_1Coroutine());
			}

			//Bob swims through River Mistonia 
			else if (StageId.Equals("2-9-7"))
			{
				_cutsceneJob = Job.Make(Cutscene2_9_7Coroutine());
			}

			//Ross hurt by Anglers Ruin
			else if (StageId.Equals("2-10-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_10_1Coroutine());
			}

			//Anglers Ruin
			else if (StageId.Equals("2-10-7"))
			{
				_cutsceneJob = Job.Make(Cutscene2_10_7Coroutine());
			}

			//Falling into the wellsprings
			else if (StageId.Equals("2-11-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_11_1Coroutine());
			}

			//End of the Wellsprings
			else if (StageId.Equals("2-11-2"))
			{
				_cutsceneJob = Job.Make(Cutscene2_11_2Coroutine());
			}

			//Karis Kingdom boss stuff
			else if (StageId.Equals("2-11-7"))
			{
				_cutsceneJob = Job.Make(Cutscene2_11_7Coroutine());
			}

			//Heading to Nature Valley
			else if (StageId.Equals("2-12-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_12_1Coroutine());
			}

			//End of Nature Valley
			else if (StageId.Equals("2-12-7"))
			{
				_cutsceneJob = Job.Make(Cutscene2_12_7Coroutine());
			}

			//Thundered River
			else if (StageId.Equals("2-13-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_13_1Coroutine());
			}

			//Thundered River part 2
			else if (StageId.Equals("2-13-7"))
			{
				_cutsceneJob = Job.Make(Cutscene2_13_7Coroutine());
			}

			//Klumpy Bog
			else if (StageId.Equals("2-14-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_14_1Coroutine());
			}

            //Klumpy Bog Restore
            else if (StageId.Equals("2-14-7"))
            {
                _cutsceneJob = Job.Make(Cutscene2_14_7Coroutine());
            }

			//The Mint
			else if (StageId.Equals("2-15-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_15_1Coroutine());
			}
			else if (StageId.Equals("2-15-2"))
			{
				_cutsceneJob = Job.Make(Cutscene2_15_2Coroutine());
			}

			//Tea time
			else if (StageId.Equals("2-15-7"))
			{
				_cutsceneJob = Job.Make(Cutscene2_15_7Coroutine());
			}

			//Traveling to the Eyeball Boss
			else if (StageId.Equals("2-16-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_16_1Coroutine());
			}

			//Post Boss Battle
			else if (StageId.Equals("2-16-7"))
			{
				_cutsceneJob = Job.Make(Cutscene2_16_7Coroutine());
			}

			//Nightmare Time!
			else if (StageId.Equals("2-17-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_17_1Coroutine());
			}

			//Nightmare Time 2!
			else if (StageId.Equals("2-17-7"))
			{
				_cutsceneJob = Job.Make(Cutscene2_17_7Coroutine());
			}

			//Gem Gully
			else if (StageId.Equals("2-18-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_18_1Coroutine());
			}

			//Easter Egg Fight!
			else if (StageId.Equals("2-18-7"))
			{
				_cutsceneJob = Job.Make(Cutscene2_18_7Coroutine());
			}

			//Leftovers in Ruins
			else if (StageId.Equals("2-19-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_19_1Coroutine());
			}

			//Chef Fight
			else if (StageId.Equals("2-19-7"))
			{
				_cutsceneJob = Job.Make(Cutscene2_19_7Coroutine());
			}

			//Vegas Strip
			else if (StageId.Equals("2-20-1"))
			{
				_cutsceneJob = Job.Make(Cutscene2_20_1Coroutine());
			}



			//The prestige naming ceremony
			else if (StageId.Equals("2-20-7"))
			{
				_cutsceneJob = Job.Make(Cutscene2_20_7Coroutine());
			}
		}
	    // Cleared so the same id cannot trigger again when this component starts a second time.
	    StageId = null;
	}

	/// <summary>
	/// The cutscene job is killed so it cannot keep driving the panel after this manager is gone.
	/// Only the cutscene job is killed here, not the text job. The base call keeps the singleton's
	/// own teardown.
	/// </summary>
	protected override void OnDestroy()
	{
        if (_cutsceneJob != null)
        {
            _cutsceneJob.Kill();
        }
        base.OnDestroy();
	}

    /// <summary>
    /// Kills both jobs, because killing only the cutscene would leave the current line still
    /// typing. The Running checks avoid killing a finished job.
    /// </summary>
    public void Skip()
    {
        if (_cutsceneJob != null && _cutsceneJob.Running)
        {
            _cutsceneJob.Kill();
        }
        if (_textAppearSlowlyJob != null && _textAppearSlowlyJob.Running)
        {
            _textAppearSlowlyJob.Kill();
        }
    }

    /// <summary>
    /// Clears the text, waits 0.3 s, translates the line if needed, then types it a few characters
    /// per frame. Holding the mouse shows the whole line at once. When waitForMouseClick is true,
    /// it waits for a fresh click before it completes, which is what releases the caller's polling
    /// loop.
    /// </summary>
    private IEnumerator TextAppearSlowlyCoroutine(string contentText, bool waitForMouseClick = true)
    {
        CutscenesPanel.Instance.ContentTextMesh.text = string.Empty;
        var sb = new StringBuilder();

        yield return new WaitForSeconds(0.3f);

        // English is the source language, so only other languages go through the language pack.
        if (PersistentDataController.Instance.User.PreferredLanguage != Language.English)
        {
            var isTranslatedSuccessfully = true;
            var trText = string.Empty;

            // With no user name the translation is used as is. Otherwise every case-insensitive
            // "playername" in it is replaced by the name.
            if (string.IsNullOrEmpty(PersistentDataController.Instance.User.Name))
            {
                trText =
                    PersistentDataController.Instance.LanguagePack.Translate(contentText, ref isTranslatedSuccessfully);
            }
            else
            {
                trText =
                    PersistentDataController.Instance.LanguagePack.Translate(contentText, ref isTranslatedSuccessfully)
                        .ReplaceInsensitive("playername", PersistentDataController.Instance.User.Name);
            }

            // Only a successful translation replaces contentText. On failure the English text is
            // typed and a warning is logged.
            if (isTranslatedSuccessfully)
            {
                // Right-to-left settings are written onto the shared text mesh and never undone
                // here. Each Arabic line adds to the spacing again up to the cap: characterSpacing
                // -8 becomes -3 and then 0, and lineSpacing -30 becomes -20 and then stays at -10.
                if (PersistentDataController.Instance.User.PreferredLanguage == Language.Arabic)
                {
                    contentText = trText.Reverse();
                    CutscenesPanel.Instance.ContentTextMesh.isRightToLeftText = true;
                    CutscenesPanel.Instance.ContentTextMesh.alignment = TextAlignmentOptions.TopRight;
                    // Replaces the gradient with a single colour taken from the gradient's
                    // bottom-left corner.
                    CutscenesPanel.Instance.ContentTextMesh.color = CutscenesPanel.Instance.ContentTextMesh.colorGradient.bottomLeft;
                    CutscenesPanel.Instance.ContentTextMesh.characterSpacing = Mathf.Min(CutscenesPanel.Instance.ContentTextMesh.characterSpacing + 5, 0f);
                    CutscenesPanel.Instance.ContentTextMesh.lineSpacing = Mathf.Min(CutscenesPanel.Instance.ContentTextMesh.lineSpacing + 10, -10);
                }
                else
                {
                    contentText = trText;
                }

                // The font is swapped only after a successful translation, so untranslated English
                // keeps its current font.
                CutscenesPanel.Instance.ContentTextMesh.font =
                    DynamicAssetsManager.Instance.GetFontData(false, CutscenesPanel.Instance.ContentTextMesh.font);
            }
            else
            {
                Debug.LogWarning("Missing translation: " + contentText);
            }
        }

        // i walks contentText, and sb holds the characters shown so far.
        var i = 0;
        float printTimePassed = 0;
        int charsToPrint = 0;
        while (i < contentText.Length) {
            // This checks that the button is held, not just pressed this frame, so a press kept
            // down from the previous line also skips straight to the full text.
            if (Input.GetMouseButton(0))
            {
                CutscenesPanel.Instance.ContentTextMesh.text = contentText;
                //need to wait for mouse button up otherwise the skip will be instantaneously bypassed by top of while loop
				yield return new WaitForSeconds(0.3f);
				break;
			}
            //print the number of chars according to speed and render
            printTimePassed = 0;
            // Unscaled time keeps the typing moving while the game's time scale is paused or
            // slowed.
            charsToPrint = 0;
            // Frames pile up until at least one character is due. At 0.01 s per frame, one frame
            // gives RoundToInt(0.4) = 0 and two give RoundToInt(0.8) = 1. A 0.1 s hitch prints 4
            // characters at once.
            while(charsToPrint < 1) {
                yield return null;
                printTimePassed += Time.unscaledDeltaTime;
                charsToPrint = Mathf.RoundToInt(printTimePassed * _charPerSec);
            }
            // Clamped so the final batch stops at the end of the string.
            int endIndex = Mathf.Clamp(i + charsToPrint, 0, contentText.Length);
            //append all chars about to be printed
            while (i < endIndex) {
                // A rich-text tag is sent out whole in one batch, so a half-written tag is never
                // shown as literal text. At the "<" of the 9-character "<#ffff44>", 8 more
                // characters are added. A third character of 'c', as in the 8-character
                // "</color>", adds 7.
                if(contentText[i] == '<') {
                    if(contentText[i + 1] == '#') {
                        endIndex += 8;
                    }
                    else if (contentText[i + 2] == 'c') {
                        endIndex += 7;
                    }
                }
                // A tag near the end can push endIndex past the string, so it is clamped again for
                // each character.
                endIndex = Mathf.Clamp(endIndex, 0, contentText.Length);
                sb.Append(contentText[i]);
                i++;
            }
            // The mesh is updated once per batch, not once per character.
            CutscenesPanel.Instance.ContentTextMesh.text = sb.ToString();
        }

        // The full text is set again so the line is complete after a skip as well. With false the
        // coroutine ends as soon as typing stops, and the caller keeps the text on screen and
        // handles the click itself.
        if (waitForMouseClick)
        {
            CutscenesPanel.Instance.ContentTextMesh.text = contentText;

            // GetMouseButtonDown needs a new press. The 0.3 s wait after a skip keeps the same
            // press from closing the line.
            while (!Input.GetMouseButtonDown(0))
            {
                yield return null;
            }
        }
    }
    /// <summary>
    /// HoldStageStart is set before waiting, so the stage cannot begin while the cutscene plays.
    /// The wait ends one second after the first creep unit exists. Nothing shown here clears the
    /// hold.
    /// </summary>
    private IEnumerator WaitForGameFieldSetCoroutine()
    {
        SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageStart = true;
        while (SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits.Count <= 0)
        {
            yield return null;
        }
        yield return new WaitForSeconds(1f);
    }
    /// <summary>
    /// Subscribes to the stage-clear event, then polls a local flag. The handler also sets
    /// HoldStageEndPanel so the end-of-stage panel waits behind the victory dialogue.
    /// </summary>
    private IEnumerator WaitForVictoryCoroutine()
    {
		bool _stageClear = false;

        SolvaraMonoSingleton<CoreGameManager>.Instance.OnStageClear += () =>
        {
            _stageClear = true;
            SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageEndPanel = true;
        };

		while (!_stageClear)
        {
            yield return null;
        }
    }
    /// <summary>
    /// bossNum above 0 waits for a boss with that unit id. The default -1, or any negative value,
    /// waits for the stage's own BossUnitId. With 0 neither half of the condition can be true, so
    /// the wait never ends.
    /// </summary>
    private IEnumerator WaitForBossAppearCoroutine(int bossNum = -1)
    {
        bool _bossAppear = false;

        SolvaraMonoSingleton<CoreGameManager>.Instance.OnWaveInit += () =>
        {
            //execute cutscene when boss appears
            for (int i = 0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits.Count; i++)
            {
                // Because && binds tighter than ||, this reads as two separate alternatives: the
                // positive-id match or the stage-boss match.
                if (bossNum > 0 && SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[i].IsBoss &&
                    SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[i].AssignedUnitData.Id == bossNum ||
                    bossNum < 0 && SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[i].IsBoss &&
                    SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[i].AssignedUnitData.Id ==
                    CoreGameManager.Setup.StageData.BossUnitId)
                {
                    // Set on the first matching wave so the boss stays still while its cutscene
                    // plays.
                    SolvaraMonoSingleton<CoreGameManager>.Instance.HoldBeforeBossMove = true;
                    _bossAppear = true;
                }
            }
        };

        while (!_bossAppear)
        {
            yield return null;
        }
    }
    /// <summary>
    /// Shakes the camera's position for the given number of seconds.
    /// </summary>
    private void ShakeScene(float seconds)
    {
        if (_initCam == Vector3.zero)
        {
            _initCam = tk2dCamera.Instance.transform.localPosition;
        }
        TweenConfig config = new TweenConfig().shake(new Vector3(25, 25, 0), ShakeType.Position, 1, false);

        // A shake still running is finished first, so two tweens never drive the camera at the
        // same time.
        if(_shakeTween != null && _shakeTween.state == TweenState.Running)
        {
            _shakeTween.complete();
        }

        _shakeTween = Go.to(tk2dCamera.Instance.transform, seconds, config);
    }
    /// <summary>
    /// Finishes the last shake early. A tween that has already ended is completed again without a
    /// state check.
    /// </summary>
    private void CancelShake()
    {
        if (_shakeTween != null)
        {
            _shakeTween.complete();
        }
    }
    /// <summary>
    /// Turns the fader on and tweens its colour with a QuadIn ease. It then waits the same time in
    /// scaled seconds, so a paused time scale delays the return.
    /// </summary>
    private IEnumerator ScreenFadeToColour(Color colour, float secondsToFade)
    {
        CutscenesPanel.Instance.ScreenFader.gameObject.SetActive(true);

        Go.to(CutscenesPanel.Instance.ScreenFader, secondsToFade,
            new TweenConfig()
                .addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(colour))
                .setEaseType(EaseType.QuadIn)
        );

        yield return new WaitForSeconds(secondsToFade);

        // Only a fully transparent target turns the fader off, so an invisible fader is not left
        // active. Any other alpha leaves it on screen.
        if (colour.a == 0)
        {
            CutscenesPanel.Instance.ScreenFader.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Swaps the two sprites' colours and depths but leaves their x and y in place. For example,
    /// white at (0,0,1) and grey at (5,0,2) become grey at (0,0,2) and white at (5,0,1).
    /// </summary>
    private void SwitchPriority(tk2dSprite sprite1, tk2dSprite sprite2)
    {
        var s1Clr = sprite1.color;
        var backPos1 = sprite1.transform.position;

        var s2Clr = sprite2.color;
        var backPos2 = sprite2.transform.position;

        sprite1.color = s2Clr;
        sprite2.color = s1Clr;

        backPos1.z = sprite2.transform.position.z;
        backPos2.z = sprite1.transform.position.z;

        sprite1.transform.position = backPos1;
        sprite2.transform.position = backPos2;
    }
    /// <summary>
    /// Same swap as the overload above, for SpriteRenderer.
    /// </summary>
    private void SwitchPriority(SpriteRenderer sprite1, SpriteRenderer sprite2)
    {
        var s1Clr = sprite1.color;
        var backPos1 = sprite1.transform.position;

        var s2Clr = sprite2.color;
        var backPos2 = sprite2.transform.position;

        sprite1.color = s2Clr;
        sprite2.color = s1Clr;

        backPos1.z = sprite2.transform.position.z;
        backPos2.z = sprite1.transform.position.z;

        sprite1.transform.position = backPos1;
        sprite2.transform.position = backPos2;
    }

    /// <summary>
    /// Single-portrait pattern used by these cutscenes. Slots are set while the field loads, the
    /// panel shows after the wait, each line is polled to completion, and the panel animates out.
    /// </summary>
    private IEnumerator Cutscene1_2_1Coroutine()
    {
        //roster management
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        // Unused slots are hidden explicitly because the panel's slots keep whatever state an
        // earlier cutscene left.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        CutscenesPanel.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobRossHappy");

        //side 
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440 ,0.5f);

        // Runs inside this coroutine, so the panel only appears once enemies exist and the stage
        // start is held.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        //cutscene starts
        CutscenesPanel.Instance.AnimateIn();
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hey! What are you doing here?\n\nAnyway, this is the Veldt Prairie it's home to creatures aligned with <#ffff44>Nature</color>!"));

        // Polled each frame because the text runs as a separate job, not as a nested yield.
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Watch your step! Opponents aligned with <#ffff44>Nature</color> have control over powers of the earth, the best way to beat them is to use your <#ffff44>Fire Spheres</color>!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.AnimateOut(false);
    }
    /// <summary>
    /// Splits into two parts: a line before play, then more lines once the stage is cleared.
    /// </summary>
    private IEnumerator Cutscene1_2_4Coroutine()
    {
        //roster management
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        CutscenesPanel.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");

        //side 
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 450 ,0.5f);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        //cutscene starts
        CutscenesPanel.Instance.AnimateIn();
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Whew! You've finally reached the edge of <#ffff44>The Prairie</color>!\nThat wasn't too hard, was it?\nAlthough, the creatures do seem a little restless..."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The panel is hidden so the stage can be played between the two parts.
        CutscenesPanel.Instance.AnimateOut(false);

        // Resumes only on stage clear, with the end panel held back until this dialogue finishes.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        // The portrait and its position change for the second part, because slot 0 kept the first
        // part's sprite.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobRossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440 ,0.5f);

        CutscenesPanel.Instance.AnimateIn();
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Whoa! That was one fierce <#ffff44>Wisp</color>! But not a problem for you I see..."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Great job!\n\nLooks like you're definitely going to be a strong contender for the <#ffff44>496th Games</color>!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeaaah!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        CutscenesPanel.Instance.AnimateOut(false);
    }

    /// <summary>
    /// Two portraits share the panel. The listener is hidden by alpha, and the speech bubble is
    /// mirrored through its x scale.
    /// </summary>
    private IEnumerator Cutscene1_3_1Coroutine()
    {
        //roster management
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        CutscenesPanel.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        CutscenesPanel.Instance.CutsceneSprites[1].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(310, 350, 0.5f);

        // White keeps the sprite's own colours, so only alpha changes between speakers.
        Color fullAlpha = new Color(1, 1, 1, 1);
        Color invisible = new Color(1, 1, 1, 0);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        //cutscene starts
        CutscenesPanel.Instance.AnimateIn();

        CutscenesPanel.Instance.CutsceneSprites[0].color = fullAlpha;
        // Slot 1 is still inactive here, so setting its alpha only prepares it for later.
        CutscenesPanel.Instance.CutsceneSprites[1].color = invisible;
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ahh! The majestic <#ffff44>River Mistonia</color>!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Remember, the <#ffff44>water creatures</color> here will be weak to your <#ffff44>Nature aligned Spheres</color>!\nYou'll move a lot faster with a few of those on your team!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].color = invisible;
        // The second portrait is switched on only when its first line starts.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[1].color = fullAlpha;
        // An x scale of 1 faces the bubble one way; -1 mirrors it back to the other side.
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1, 1, 1);

        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's take a dip!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].color = fullAlpha;
        CutscenesPanel.Instance.CutsceneSprites[1].color = fullAlpha;
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1, 1, 1);

        CutscenesPanel.Instance.TitleTextMesh.text = "Bob & Ross";

        // False ends typing without a click, so the portrait change below happens while this line
        // is still showing.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("No Bob! There isn't any time for fooling around! We have to...\n\n*Woohoo! Splash!*", false));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The second portrait leaves and the first changes expression before the player clicks.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = DynamicAssetsManager.Instance.GetCutsceneSpriteByName("rossAngry");

        // This is the click wait that the false argument above skipped.
        while (!Input.GetMouseButtonDown(0))
        {
            yield return null;
        }

        // Restores full alpha before the last line, since slot 0 was made invisible earlier.
        CutscenesPanel.Instance.CutsceneSprites[0].color = fullAlpha;
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Sigh..."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.AnimateOut(false);
    }
}
