/*
 * Runs the boot screen as one long Start coroutine. It waits, in order, on local data, network
 * access, the language pack, an account id, the server clock, unit data, downloaded assets, stage
 * data, user data and, for a bounded time, shop data. It then either loads the main menu or asks
 * whether to resume a saved battle. Each stage writes the shared _loadingMessage, which
 * AnimateLoadingTextWithDots reads every 0.37 seconds and shows with zero to three dots. With no
 * stored account id, Start shows start, restore and skip buttons and blocks until an id appears,
 * while Update handles the back key and the privacy policy button.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using TMPro;
using MelveLor;

public class PreLoadSceneManager : SolvaraMonoBehaviour
{
	/// <summary>
	/// Scene references set in the inspector; Awake, Start and Update use them without null checks,
	/// so each must be assigned.
	/// </summary>
	public AudioClip MainMenuBGM;
	public GameObject RestoreGroupGO;
	public tk2dUIItem FBRestoreBtn;
	public tk2dSprite PlatformRestoreBtnSprite;
	public tk2dUIItem FenroRiaRestoreBtn;
	public tk2dUIItem StartGameBtn;
	public tk2dSprite LogoSprite;
	public tk2dUIItem PrivacyPolicyBtn;
	public tk2dUIItem SkipTutorialBtn;

	public TextMeshPro LoadingText;
	/// <summary>
	/// Stage label shared between Start and the dots animation; setting it to empty ends the
	/// animation coroutine at its next tick.
	/// </summary>
	string _loadingMessage = string.Empty;

	/// <summary>
	/// Hides the account buttons before the first frame, so they only appear if Start reaches the
	/// branch for users with no account id.
	/// </summary>
	void Awake()
	{
		StartGameBtn.gameObject.SetActive(false);
		RestoreGroupGO.gameObject.SetActive(false);
		SkipTutorialBtn.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Every wait below yields one frame per check, so a stage that never reports completion keeps
	/// the screen on its message; the shop data wait is the only one with a timeout.
	/// </summary>
	IEnumerator Start()
	{
		// chinese:
		if (GameGlobals.Region == ReleaseRegion.China)
		{
			LogoSprite.SetSprite("LogoCN");
		}

		yield return null;

		Prime31.EtceteraAndroid.enableImmersiveMode(true);

		Application.targetFrameRate = 60;

		// The animation first checks the message after 0.37 s, by which time _loadingMessage, set
		// just below in the same frame, is already non-empty.
		StartCoroutine(AnimateLoadingTextWithDots());

		WebViewPanel.ShowNews = true;

		_loadingMessage = "Disk Data";
		while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
		{
			yield return null;
		}

		tk2dUIAudioManager.Instance.PlayBgm(MainMenuBGM);

		// The Retry button gets no handler here; the dialog closes by itself once reachability
		// stops being NotReachable, checked every frame.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "No network access detected", "Retry", null, false, false);
			while (Application.internetReachability == NetworkReachability.NotReachable)
			{
				yield return null;
			}
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(false);
		}

		// These services are enabled only after local data is ready and the network is reachable;
		// later stages poll their readiness flags.
		SolvaraMonoSingleton<MaintenanceService>.Instance.enabled = true;
		SolvaraMonoSingleton<GeneralService>.Instance.enabled = true;
		SolvaraMonoSingleton<IAPService>.Instance.enabled = true;
		SolvaraMonoSingleton<MissionAdService>.Instance.enabled = true;
		SolvaraMonoSingleton<ShopService>.Instance.enabled = true;
		SolvaraMonoSingleton<WorldDataService>.Instance.enabled = true;
		SolvaraMonoSingleton<UnitDataService>.Instance.enabled = true;
		SolvaraMonoSingleton<DynamicAssetsManager>.Instance.enabled = true;

		if (GameGlobals.ConnectionType == ServerTypeEnum.CN)
		{
			MelveLor.MelveLor.Instance.UseLiveServer = true;
		}
		else
		{
			MelveLor.MelveLor.Instance.UseLiveServer = true;
		}

		FenroriaAndroidHandler.gI();
		MelveLor.MelveLor.Instance.TYPE_DEVICE = 0;

		// Language.None means no language stored yet. Rest of world shows LanguagePanel; China
		// loads simplified Chinese resources and shows no panel, so the wait below ends at once
		// when the panel Reference is null or not showing.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.None)
		{
			// Emptying the message stops the dots coroutine, so the label stays unchanged while
			// the language panel is up.
			_loadingMessage = string.Empty;

			yield return new WaitForSeconds(0.7f);

			if (GameGlobals.Region == ReleaseRegion.RestOfWorld)
			{
				SolvaraMonoSingletonPanel<LanguagePanel>.Instance.AnimateIn(0.0f);
			}
			else if (GameGlobals.Region == ReleaseRegion.China)
			{
				SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadChineseSimplifiedResources();
			}

			while (SolvaraMonoSingletonPanel<LanguagePanel>.Reference != null && SolvaraMonoSingletonPanel<LanguagePanel>.Reference.IsShowing)
			{
				yield return null;
			}
		}
		else
		{
			SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PullLanguagePack();
		}

		_loadingMessage = "Loading Language Pack";
		// Polls the current download each frame. Progress 0.4567 formats with "0.00%" as "Loading
		// Language Pack (45.67%)". At progress 1 the reference is cleared so it is not read again;
		// any exception while reading it also clears it, and the loop keeps waiting on
		// IsLanguageLoadingComplete.
		while (!SolvaraMonoSingleton<DynamicAssetsManager>.Instance.IsLanguageLoadingComplete)
		{
			if (SolvaraMonoSingleton<DynamicAssetsManager>.Instance.CurrentWWW != null)
			{
				try
				{
					if (SolvaraMonoSingleton<DynamicAssetsManager>.Instance.CurrentWWW.progress > 0.0f)
					{
						_loadingMessage = "Loading Language Pack (" + SolvaraMonoSingleton<DynamicAssetsManager>.Instance.CurrentWWW.progress.ToString("0.00%") + ")";

						if (SolvaraMonoSingleton<DynamicAssetsManager>.Instance.CurrentWWW.progress >= 1.0f)
						{
							SolvaraMonoSingleton<DynamicAssetsManager>.Instance.CurrentWWW = null;
						}
					}
				}
				catch (System.Exception e)
				{
					if (Debug.isDebugBuild)
					{
						Debug.Log(e.Message);
					}
					
					SolvaraMonoSingleton<DynamicAssetsManager>.Instance.CurrentWWW = null;
				}
			}
			yield return null;
		}

		// Outside the editor, a lost id is read back from the encrypted PlayerPrefs copy that
		// Start writes later; with no copy the id becomes null, which sends the flow into the
		// account branch below.
		if (!Application.isEditor)
		{
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId == null || SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId.Length <= 0)
			{
				Debug.LogWarning("Mongo Id lost. Have to get from backup!");
				string cryptedMongoId = PlayerPrefs.GetString("MongoId");
				string mongoId = null;
				if (!string.IsNullOrEmpty(cryptedMongoId))
				{
					mongoId = SolvaraAES.Instance.Decrypt(cryptedMongoId);
				}
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId = mongoId;
			}
		}

		// UA first load:
		if (!SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.FirstLoad && GameGlobals.ActivateAnalytics)
		{
			// The flag is saved before the event is sent, so this event fires at most once for the
			// stored preferences.
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.FirstLoad = true;
			SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
			Analytics.CustomEvent("UA: First Load");
		}

		if (!GameGlobals.ActivateAnalytics)
		{
			Debug.LogWarning("Analytics is off!");
		}

		// An empty id is turned into null here because the wait further down checks only for null;
		// an empty string would let it pass at once.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId == null || SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId.Length <= 0)
		{
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId = null;

			_loadingMessage = "Unit Data";
			while (!SolvaraMonoSingleton<UnitDataService>.Instance.IsInitialised)
			{
				yield return null;
			}

			LoadingText.gameObject.SetActive(false);

			// Users who never went through the demo game get the start and restore buttons; those
			// who did go straight to account creation.
			if (!SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.WentThroughDemoGame)
			{
				RestoreGroupGO.gameObject.SetActive(true);
				StartGameBtn.gameObject.SetActive(true);
				// Once the policy button has taken the skip button's place (Update), it keeps it.
				SkipTutorialBtn.gameObject.SetActive(!PrivacyPolicyBtn.gameObject.activeSelf);

				if (GameGlobals.Region == ReleaseRegion.China)
				{
					FBRestoreBtn.gameObject.SetActive(false);
				}

				SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(RestoreGroupGO, 1.0f, 0.0f, 1.0f);
				SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(StartGameBtn.gameObject, 1.0f, 0.0f, 1.0f);

				// These handlers are attached only in this branch, so the buttons do nothing for
				// users who already have an id.
				FBRestoreBtn.OnClick += HandleFBRestoreOnClick;
				FenroRiaRestoreBtn.OnClick += HandleFenroRiaRestoreOnClick;
				StartGameBtn.OnClick += HandleStartNewGameOnClick;
				SkipTutorialBtn.OnClick += HandleSkipTutorialOnClick;
			}
			else
			{
				yield return StartCoroutine(CreateAccountCoroutine());
			}

			// Start stays here until User.MongoId is non-null, whichever button path fills it; the
			// tutorial button instead loads another scene in single mode, which unloads this one.
			while (SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId == null)
				yield return null;

			// UA Tracking: if New Account created
			if (GameGlobals.ActivateAnalytics)
			{
				// isNewAccount is true when Exp is 0 or less; only then are the gender and user id
				// set here as well.
				Analytics.CustomEvent("UA: Account Created", new System.Collections.Generic.Dictionary<string, object>
			                                      {                                                                   
					{"isNewAccount" , SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.Exp <= 0}
				});

				if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.Exp <= 0)
				{
					Analytics.SetUserGender(UnityEngine.Analytics.Gender.Unknown);
					Analytics.SetUserId(SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId);
				}
			}
		}

		// Refreshes the encrypted backup of the id on every start; this is the copy the recovery
		// step above decrypts.
		PlayerPrefs.SetString("MongoId", SolvaraAES.Instance.Encrypt(SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId));
		PlayerPrefs.Save();

		RestoreGroupGO.gameObject.SetActive(false);
		StartGameBtn.gameObject.SetActive(false);
		SkipTutorialBtn.gameObject.SetActive(false);

		// The loading text is hidden only in the no-account branch; if so it is shown again and
		// the dots animation is restarted.
		if (!LoadingText.gameObject.activeSelf)
		{
			LoadingText.gameObject.SetActive(true);
			StartCoroutine(AnimateLoadingTextWithDots());
		}

		_loadingMessage = "Syncing Time";
		while (!SolvaraMonoSingleton<GeneralService>.Instance.IsServerClockLoaded)
		{
			yield return null;
		}

		// Set on every start, including ones that skipped the account branch.
		Analytics.SetUserId(SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId);

		// Skipped if already pulled, since the account creation path also calls
		// PullDataFromServer.
		if (!SolvaraMonoSingleton<UserDataService>.Instance.IsUserDataPulled)
		{
			SolvaraMonoSingleton<UserDataService>.Instance.PullDataFromServer();
		}

		_loadingMessage = "Unit Data";
		while (!SolvaraMonoSingleton<UnitDataService>.Instance.IsInitialised)
		{
			yield return null;
		}

		_loadingMessage = "Game Assets";
		// Same polling pattern as the language pack, but the label comes from
		// CurrentBundleProgress plus the percentage, for example "<bundle text> (12.50%)".
		while (!SolvaraMonoSingleton<DynamicAssetsManager>.Instance.IsLoadingComplete)
		{
			if (SolvaraMonoSingleton<DynamicAssetsManager>.Instance.CurrentWWW != null)
			{
				try
				{
					if (SolvaraMonoSingleton<DynamicAssetsManager>.Instance.CurrentWWW.progress > 0.0f)
					{
						_loadingMessage = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.CurrentBundleProgress + " (" + SolvaraMonoSingleton<DynamicAssetsManager>.Instance.CurrentWWW.progress.ToString("0.00%") + ")";

						if (SolvaraMonoSingleton<DynamicAssetsManager>.Instance.CurrentWWW.progress >= 1.0f)
						{
							SolvaraMonoSingleton<DynamicAssetsManager>.Instance.CurrentWWW = null;
						}
					}
				}
				catch (System.Exception e)
				{
					if (Debug.isDebugBuild)
					{
						Debug.Log(e.Message);
					}
					
					SolvaraMonoSingleton<DynamicAssetsManager>.Instance.CurrentWWW = null;
				}
			}
			yield return null;
		}	

		_loadingMessage = "Stage Data";
		while (!SolvaraMonoSingleton<WorldDataService>.Instance.IsWorldDataPulled)
		{
			yield return null;
		}

		// Chapter images are waited on separately from world data and keep the "Stage Data"
		// message.
		while (!SolvaraMonoSingleton<WorldDataService>.Instance.IsChapterImagesLoaded)
		{
			yield return null;
		}

		_loadingMessage = "User Data";
		while (!SolvaraMonoSingleton<UserDataService>.Instance.IsUserDataPulled)
		{
			yield return null;
		}

		_loadingMessage = "Shop Data";

		// Wait for IAP pull iap data and packages, but only for a limited time:
		{
			// t sums Time.deltaTime, so at 60 fps a 3 s limit is about 180 frames (5 s in China).
			// The loop ends when IAP data is pulled and no unclaimed packages are pending, or when
			// time runs out; a timeout shows no error and loading continues.
			float t = 0.0f;

			float delay = 3f;

			if (GameGlobals.Region == ReleaseRegion.China)
			{
				delay = 5f;
			}

			while ((!SolvaraMonoSingleton<IAPService>.Instance.IsIAPDataPulled || SolvaraMonoSingleton<IAPService>.Instance.UnclaimedPackagesPending) && t < delay)
			{
				t += Time.deltaTime;
				yield return null;
			}
		}

		bool _isInitTracker = false;

		// There is no time limit here. The screen stays on the last message until FenroRia reports
		// isGetAppInfo.
		while (!_isInitTracker)
		{
			if (MelveLor.MelveLor.Instance.isGetAppInfo && !_isInitTracker)
			{
				if (GameGlobals.Region == ReleaseRegion.China && Application.platform == RuntimePlatform.Android)
				{
					// China on Android passes the fixed currency code "CNY" instead of reading it
					// from store metadata.
					MelveLor.BraroLinAnalytics.StartFenroRiaTracker("CNY");
				}
				else
				{
					// The currency code comes from the store metadata of this IAP item. The wait for
					// the IAP data above is time-limited, so without the item the tracker starts
					// with no currency.
					var iapItem = SolvaraMonoSingleton<IAPService>.Instance.GetIAPItem("caromgem1b");
					MelveLor.BraroLinAnalytics.StartFenroRiaTracker(
					iapItem != null ? iapItem.metadata.isoCurrencyCode : null);
				}
				_isInitTracker = true;
			}
			yield return null;
		}


		// The stored session takes precedence over the current one; only the new-login branch
		// writes a session back to preferences.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.FenroRiaSession != null)
		{
			MelveLor.MelveLor.Instance.UserSession = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.FenroRiaSession;
			// A saved FenroRia session is restored and tracked. A fresh login is tracked as
			// registration and login, then saved for later starts.
			BraroLinAnalytics.startSessionTracking();
		}
		else if (MelveLor.MelveLor.Instance.UserSession.CurrentUser != null)
		{
			BraroLinAnalytics.startSessionTracking();
			BraroLinAnalytics.registrationTracking(MelveLor.MelveLor.Instance.UserSession.CurrentUser.UserName, MelveLor.MelveLor.Instance.UserSession.CurrentUser.CountryCode);
			BraroLinAnalytics.loginTracking(MelveLor.MelveLor.Instance.UserSession.CurrentUser.UserName);

			// Tutorial completion is tracked only when the login panel exists and was opened in
			// NewUser mode.
			if (SolvaraMonoSingletonPanel<FenroRiaLoginPanel>.Reference && SolvaraMonoSingletonPanel<FenroRiaLoginPanel>.Instance.Mode == FenroRiaLoginPanel.ModeEnum.NewUser)
			{
				BraroLinAnalytics.startTutorialCompleteTracking();
			}

			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.FenroRiaSession = MelveLor.MelveLor.Instance.UserSession;
			SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
		}

		// Checked again because a Facebook restore calls PullLanguagePack(true) after the first
		// language wait.
		if (!SolvaraMonoSingleton<DynamicAssetsManager>.Instance.IsLanguageLoadingComplete)
		{
			_loadingMessage = "Language Data";
			while (!SolvaraMonoSingleton<DynamicAssetsManager>.Instance.IsLanguageLoadingComplete)
			{
				yield return null;
			}
		}

		// check resume loaded game:
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame != null)
		{
			// A save survives only if it is Story mode, not BattleTower, with Team1CurHp above 0
			// and ResumeCount of 0; for example a save with ResumeCount 1 is dropped and the
			// player goes to the main menu.
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame.Setup.GameMode != GameModeEnum.Story ||
				SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame.Setup.WorldType == WorldTypeEnum.BattleTower ||
				SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame.Team1CurHp <= 0 ||
				SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame.ResumeCount > 0)
			{
				// quit game for this case:
				SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = null;
				SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
			}
		}

		// => Go To Main Menu:
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame == null)
		{
			_loadingMessage = "Loading Main Menu";
			// The scene loads in the background with activation held back; it activates only when
			// the 0.5 s fade finishes.
			AsyncOperation loadSceneOpseration = SceneManager.LoadSceneAsync("MainMenuScene");
			loadSceneOpseration.allowSceneActivation = false;
			FadeCamera.FadeOut(0.5f, delegate {
				loadSceneOpseration.allowSceneActivation = true;
			});
		}
		// => Resume Core Game:
		else
		{
			_loadingMessage = "Resuming battle";

			// DialogPanel is shared, so any dialog still open is waited out before it is reused
			// for the resume prompt.
			while (SolvaraMonoSingletonPanel<DialogPanel>.Instance.IsShowing)
			{
				yield return null;
			}

			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Resume", "You left the game during the battle. Do you wish to resume the battle?", "Yes", "No", true, true);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleResumeSaveOkOnClick;
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleResumeSaveCancelOnClick;
		}

		// Runs right after the scene choice; in the resume branch this is before the player
		// answers the dialog.
		SolvaraMonoSingleton<NotificationService>.Instance.enabled = true;
	}

	/// <summary>
	/// Both resume handlers remove both subscriptions first, so later uses of the shared
	/// DialogPanel buttons do not call them again.
	/// </summary>
	void HandleResumeSaveOkOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleResumeSaveOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleResumeSaveCancelOnClick;

		// Static flag set before the core scene loads so the next scene can tell it is resuming a
		// save.
		CoreGameManager.IsLoadingSavedGame = true;

		tk2dUIAudioManager.Instance.FadeBgm(0.5f);

		AsyncOperation loadSceneOpseration = SceneManager.LoadSceneAsync("CoreGameScene");
		loadSceneOpseration.allowSceneActivation = false;
		FadeCamera.FadeOut(0.5f, delegate {
			loadSceneOpseration.allowSceneActivation = true;
		});
	}
	
	void HandleResumeSaveCancelOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleResumeSaveOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleResumeSaveCancelOnClick;

		// Earnings is nullable; GetValueOrDefault passes the type's default when it has no value.
		// The save is then cleared and stored before the main menu loads.
		SolvaraMonoSingleton<UserDataService>.Instance.IncompleteGame(
			SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame.Setup,
			SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame.Earnings.GetValueOrDefault());

		SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = null;
		SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

		AsyncOperation loadSceneOpseration = SceneManager.LoadSceneAsync("MainMenuScene");
		loadSceneOpseration.allowSceneActivation = false;
		FadeCamera.FadeOut(0.5f, delegate {
			loadSceneOpseration.allowSceneActivation = true;
		});
	}
	
	#region Event handlers		
	void ShowUpdatePanel()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Attention!", "A new update with cool features is available in the app store!", "Ok", null, false, false);
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += OpenAppStoreURL;
	}

	/// <summary>
	/// Removes itself from the shared Ok button before opening the store page, so later dialogs do
	/// not open it again.
	/// </summary>
	void OpenAppStoreURL()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= OpenAppStoreURL;
		Application.OpenURL(GameGlobals.APP_STORE_URL);
	}
	
	/// <summary>
	/// Starts the demo game: the static RunDemoGame flag is set before CoreGameScene loads, and the
	/// music fades over the same 0.5 s as the camera.
	/// </summary>
	void HandleStartNewGameOnClick()
	{
		// record start tutorial game
		if (GameGlobals.ActivateAnalytics)
		{
			Analytics.CustomEvent("UA: Start Tutorial");
		}
		
		// Disabling the button component stops it from reacting again while the scene loads.
		StartGameBtn.enabled = false;
		
		_loadingMessage = "Starting Tutorial";      
		
		CoreGameTutorialManager.RunDemoGame = true;
		tk2dUIAudioManager.Instance.FadeBgm(0.5f);
		
		AsyncOperation loadSceneOpseration = SceneManager.LoadSceneAsync("CoreGameScene");
		loadSceneOpseration.allowSceneActivation = false;
		FadeCamera.FadeOut(0.5f, delegate {
			loadSceneOpseration.allowSceneActivation = true;
		});
	}
	
	/// <summary>
	/// Active only in RestOfWorld; elsewhere the click does nothing. After a successful login,
	/// GetMe returns a null error string on success, and the completion handler is subscribed
	/// before RestoreUsingFacebook is called so its result is not missed.
	/// </summary>
	void HandleFBRestoreOnClick()
	{
		if (GameGlobals.Region == ReleaseRegion.RestOfWorld)
		{
			SolvaraMonoSingleton<SolvaraFacebook>.Instance.InitAndLogin(delegate(bool obj) {
				if (obj)
				{
					SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0f);
					SolvaraMonoSingleton<SolvaraFacebook>.Instance.GetMe(delegate(string arg1, Prime31.FacebookMeResult arg2) {
						if (arg1 == null)
						{
							SolvaraMonoSingleton<UserDataService>.Instance.OnRestoreUsingFacebookComplete += HandleOnRestoreUsingFacebookComplete;
							SolvaraMonoSingleton<UserDataService>.Instance.RestoreUsingFacebook(arg2.id, arg2.name);
						}
						else
						{
							// On a GetMe error the spinner is closed before the error dialog,
							// since no completion callback will close it.
							SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(false);
							
							SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
							SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "Failed to connect to Facebook!", "Ok", null, true, false);
						}
					}, false);
				}
			});
		}
	}
	
	/// <summary>
	/// Fails if success is false or the id is still null, showing the server message. On success
	/// the language pack is pulled again and the non-null id lets Start continue past its wait.
	/// </summary>
	void HandleOnRestoreUsingFacebookComplete(bool success, string msg)
	{
		SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(false);
		SolvaraMonoSingleton<UserDataService>.Instance.OnRestoreUsingFacebookComplete -= HandleOnRestoreUsingFacebookComplete;
		
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId == null || !success)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", msg, "Ok", null, true, false);
		}
		else
		{
			SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PullLanguagePack(true);
			
			if (GameGlobals.ActivateAnalytics)
			{
				Analytics.CustomEvent("UA: Facebook Restore");
			}
		}
	}
	
	void HandleFenroRiaRestoreOnClick()
	{
		// The mode is set before the panel animates in, so the panel opens in Restore mode.
		SolvaraMonoSingletonPanel<FenroRiaLoginPanel>.Instance.Mode = FenroRiaLoginPanel.ModeEnum.Restore;
		SolvaraMonoSingletonPanel<FenroRiaLoginPanel>.Instance.AnimateIn(0.0f);
	}
	
	/// <summary>
	/// Asks for confirmation first; only the Ok button starts account creation.
	/// </summary>
	void HandleSkipTutorialOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Tutorial", "Skip the first half of the tutorial?", "Ok", "Cancel", true, false);
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += delegate {
			StartCoroutine(CreateAccountCoroutine());
		};
	}
	#endregion

	/// <summary>
	/// Hides the buttons, then steps through initial unit selection, waits for both login panels to
	/// close and for the server clock, and then pulls user data. The first unit and first username
	/// analytics events are each guarded by a saved flag, so they fire once.
	/// </summary>
	IEnumerator CreateAccountCoroutine()
	{
		RestoreGroupGO.gameObject.SetActive(false);
		StartGameBtn.gameObject.SetActive(false);
		SkipTutorialBtn.gameObject.SetActive(false);
		
		// record select first unit             
		if (GameGlobals.ActivateAnalytics && !SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.FirstUnitSelection)
		{
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.FirstUnitSelection = true;
			SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
			Analytics.CustomEvent("UA: Unit Selection");
		}
		
		SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.AnimateIn(0f);
		
		while (SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.IsShowing)
		{
			yield return null;
		}
		
		// record select first username             
		if (GameGlobals.ActivateAnalytics && !SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.FirstUsernameSelection)
		{
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.FirstUsernameSelection = true;
			SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
			Analytics.CustomEvent("UA: Username Selection");                
		}
		
		// Both login panel types are checked, so either one keeps account creation waiting.
		while (SolvaraMonoSingletonPanel<LoginPanel>.Instance.IsShowing || SolvaraMonoSingletonPanel<FenroRiaLoginPanel>.Instance.IsShowing)
		{
			yield return null;
		}
		
		// wait until server time load complete, then pull data:
		while (!SolvaraMonoSingleton<GeneralService>.Instance.IsServerClockLoaded)
		{
			yield return null;
		}
		
		SolvaraMonoSingleton<UserDataService>.Instance.PullDataFromServer();
		
		// Shows the text again, but the dots coroutine is not restarted here, so the label shows
		// "Creating account" only once Start restarts the animation.
		LoadingText.gameObject.SetActive(true);
		_loadingMessage = "Creating account";
	}
	
	/// <summary>
	/// state runs 0,1,2,3 and back to 0, adding zero to three dots; state 0 uses the default case.
	/// For "Unit Data" the frames read "Unit Data", "Unit Data.", "Unit Data..", "Unit Data...".
	/// The loop exits for good when LoadingText is null or the message is empty.
	/// </summary>
	IEnumerator AnimateLoadingTextWithDots()
	{
		int state = 0;
		while (true)
		{
			yield return new WaitForSeconds(0.37f);
			
			if (LoadingText != null && !string.IsNullOrEmpty(_loadingMessage))
			{
				switch (state)
				{
				default:
					LoadingText.text = _loadingMessage;
					break;
				case 1:
					LoadingText.text = _loadingMessage + ".";
					break;
				case 2:
					LoadingText.text = _loadingMessage + "..";
					break;
				case 3:
					LoadingText.text = _loadingMessage + "...";
					break;
				}
				state = (state + 1) % 4; 
			}
			else
			{
				break;
			}
		}
	}
	
	void Update()
	{
		// Escape is the back key on Android. With no panel on stack 0 and no non-stackable panel
		// shown, it offers to quit; otherwise it clicks the shown panel's back button, but only
		// when that button is active in the hierarchy.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// default panel stack or non-stackable panel
			if (StackablePanelStacks.Stacks[0] == null && NonStackablePanelCurrentDisplay.CurrentDisplayedPanel == null)
			{
				// ask if user want to quit app:
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Quit?", "Do you wish to quit the game?", "Ok", "Cancel", true, false);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleQuitGameDialogOkBtnClick;
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleQuitGameDialogCancelBtnClick;
			}
			else
			{
				// non-stackable panel:
				if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null && 
				    NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.BackBtn != null && 
				    NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.BackBtn.gameObject.activeInHierarchy)
				{
					NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.BackBtn.SimulateClick();
				}
			}
		}

		// The activeSelf check limits this to the first frame the flag is seen; the handler is
		// removed before being added so it is never attached twice.
		if (SolvaraMonoSingleton<MissionAdService>.Instance.ShowPolicy && GameGlobals.Region == ReleaseRegion.RestOfWorld && !PrivacyPolicyBtn.gameObject.activeSelf)
		{
			SkipTutorialBtn.gameObject.SetActive(false);
			PrivacyPolicyBtn.gameObject.SetActive(true);
			PrivacyPolicyBtn.OnClick -= HandlePolicyBtnOnClick;
			PrivacyPolicyBtn.OnClick += HandlePolicyBtnOnClick;
		}
	}
	
	private void HandleQuitGameDialogOkBtnClick()
	{
		Application.Quit();
	}
	
	private void HandleQuitGameDialogCancelBtnClick()
	{
		// Cancel removes both quit handlers so the shared DialogPanel buttons stop calling them.
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleQuitGameDialogOkBtnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleQuitGameDialogCancelBtnClick;
	}

	void HandlePolicyBtnOnClick()
	{
		// Opens the privacy page from the web server address in the web view panel, passing -900
		// as its second argument.
		SolvaraMonoSingletonPanel<WebViewPanel>.Instance.AnimateIn(GameGlobals.WebServerAddrHttp + "/news/privacy.php", -900f);
	}
}
