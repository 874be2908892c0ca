// The SDK demo scene, as the demo scene file holds it: "Canvas" (Canvas + TestMelveLor) with the panels and
// buttons that the demo canvas's code looks up (TestMelveLor.Awake, TrackingScreenHandler.Awake, StringDefines),
// each button wired as the scene's persistent listeners would be, then "MainBraroLin".
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class DemoScene
{
	/// <summary>
	/// Creates the object and parents it under parent. Passing active false makes the object
	/// inactive in itself, so it stays hidden even after the root is switched on.
	/// </summary>
	static GameObject Make(string name, Transform parent, bool active = true)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent);
		// While the root is still inactive, true here only marks the child as active in itself;
		// its components do not wake until the root is activated.
		go.SetActive(active);
		return go;
	}

	/// <summary>
	/// Each component gets a new child object of its own, named name, so every added part can be
	/// reached by its own path.
	/// </summary>
	static T Add<T>(string name, Transform parent, bool active = true) where T : Component { return Make(name, parent, active).AddComponent<T>(); }

	/// <summary>
	/// The listener is added in code rather than stored with the scene. A button built with
	/// interactable false does nothing for Program's click command until code enables it.
	/// </summary>
	static Button Btn(string name, Transform parent, UnityAction onClick, bool interactable = true)
	{
		var b = Add<Button>(name, parent);
		b.onClick.AddListener(onClick);
		b.interactable = interactable;
		return b;
	}

	/// <summary>"Canvas" (Canvas + TestMelveLor) with its panels, then "MainBraroLin". The root stays inactive
	/// while it is built, so every Awake sees the finished hierarchy.</summary>
	public static void Build()
	{
		var root = new GameObject("Canvas");
		// Components added to an inactive object hold back Awake. Every reference below is
		// therefore set before any Awake in this tree reads it.
		root.SetActive(false);
		root.AddComponent<Canvas>();
		var content = Make("pnContent", root.transform);

		// pnTracking (the first panel shown)
		var tracking = Add<TrackingScreenHandler>("pnTracking", content.transform);
		var notInit = Make("pnContentWhenPlaygoundNotInitYet", tracking.transform);
		Add<Text>("txtAppInfo", notInit.transform);
		Add<Text>("txtGUID", notInit.transform);
		// These two buttons start disabled; they only respond once code makes them interactable.
		Btn("btnPlaygroundInit", notInit.transform, tracking.OnBtnPlaygroundInitClicked, false);
		Btn("btnLogin", notInit.transform, tracking.OnBtnLoginClicked, false);
		// This panel starts inactive, so its children stay hidden with it even though each one is
		// active in itself.
		var inited = Make("pnContentWhenPlaygoundInited", tracking.transform, false);
		tracking.m_lblAccount = Add<Text>("lblAccount", inited.transform);
		tracking.m_lblEmail = Add<Text>("lblEmail", inited.transform);
		tracking.m_lblGUID = Add<Text>("lblGameID", inited.transform);
		tracking.m_ifNewScreenName = Add<InputField>("txtNewScreenName", inited.transform);
		tracking.m_ifLevelName = Add<InputField>("txtLevelName", inited.transform);
		tracking.m_ifLevelNumber = Add<InputField>("txtLevelNumber", inited.transform);
		tracking.m_ifAchievementName = Add<InputField>("txtName", inited.transform);
		tracking.m_ifAchievementReward = Add<InputField>("txtReward", inited.transform);
		Btn("btnLogOut", inited.transform, tracking.OnBtnLogOutClicked);
		Btn("btnStartTutorial", inited.transform, tracking.OnBtnStartTutorialClicked);
		Btn("btnTutorialComplete", inited.transform, tracking.OnBtnTutorialCompleteClicked);
		Btn("btnEnterNewScreen", inited.transform, tracking.OnBtnEnterNewScreenClicked);
		Btn("btnStartNewLevel", inited.transform, tracking.OnBtnStartNewLevelClicked);
		Btn("btnCompletedLevel", inited.transform, tracking.OnBtnCompletedLevelClicked);
		Btn("btnPauseGame", inited.transform, tracking.OnBtnPauseGameClicked);
		Btn("btnPurchase", inited.transform, tracking.OnBtnPurchaseClicked);
		Btn("btnCompleteAchievement", inited.transform, tracking.OnBtnCompleteAchievementClicked);

		// the other panels start hidden; screenType is a serialized field the scene sets where no Awake does
		Add<PaymentGatewayHandler>("pnPaymentGateway", content.transform, false);
		// This panel and pnPaymentGateway get no screenType here, while the transaction, game and
		// version panels do.
		var account = Add<AccountPnHandler>("pnAccountAPIs", content.transform, false);
		account.txtAccount = Add<Text>("txtAccount", account.transform);
		account.ifNickName = Add<InputField>("ifNickName", account.transform);
		account.ifEmail = Add<InputField>("ifEmail", account.transform);
		account.ddGender = Add<Dropdown>("ddGender", account.transform);
		Btn("btnEditProfile", account.transform, account.OnBtnEditProfileClicked);
		var transaction = Add<TransactionAPIsHandler>("pnTransactionAPIs", content.transform, false);
		// screenType is written directly because no Awake sets it.
		transaction.screenType = TestMelveLor.SCREENS.TRANSACTION_APIS;
		transaction.ddUnfulFilledExchangeList = Add<Dropdown>("ddUnfulFilledExchangeList", transaction.transform);
		transaction.btnGetUnfulFilledEx = Btn("btnGetUnfulFilledEx", transaction.transform, transaction.OnBtnGetUnfilFillExchangesClicked);
		transaction.btnGetFulFilledEx = Btn("btnGetFulFilledEx", transaction.transform, transaction.OnBtnGetFulFillExchangeClicked);
		var game = Add<GameAPIsHandler>("pnGameAPIs", content.transform, false);
		game.screenType = TestMelveLor.SCREENS.GAME_APIS;
		game.ifDataSave = Add<InputField>("ifDataSave", game.transform);
		game.ifMetaDataSave = Add<InputField>("ifMetaDataSave", game.transform);
		game.ifFileSave = Add<InputField>("ifFileSave", game.transform);
		game.tgIncludeFile = Add<Toggle>("tgIncludeFile", game.transform);
		game.ifDataLoad = Add<InputField>("ifDataLoad", game.transform);
		game.ifMetaDataLoad = Add<InputField>("ifMetaDataLoad", game.transform);
		game.ifFileLoad = Add<InputField>("ifFileLoad", game.transform);
		game.tgSendData = Add<Toggle>("tgSendData", game.transform);
		game.ifReadGameProgress = Add<InputField>("ifReadGameProgress", game.transform);
		game.btnSaveProgress = Btn("btnSaveProgress", game.transform, game.OnBtnSaveProgressClicked);
		Btn("btnLoadProgress", game.transform, game.OnBtnLoadProgressClicked);
		Btn("btnReadProgress", game.transform, game.OnBtnReadProgressClicked);
		Btn("btnUpdateGameStats", game.transform, game.OnBtnUpdateGameStatsClicked);
		Add<VersionChangeLogsHandler>("pnVersionChangeLog", content.transform, false).screenType = TestMelveLor.SCREENS.VERSION_CHANGES;

		// txtCallAPIsResult holds a hidden txtCallAPIsResult child with the ResultTextHandler
		var resultOuter = Make("txtCallAPIsResult", root.transform);
		// This inner object has the same name as its parent, so the path
		// txtCallAPIsResult/txtCallAPIsResult reaches it. It starts inactive, so its
		// ResultTextHandler does not wake on activation.
		var result = Add<ResultTextHandler>("txtCallAPIsResult", resultOuter.transform, false);
		result.txtMessage = Add<Text>("txtMessage", result.transform);

		// TestMelveLor last, with the menu buttons (all but Tracking/Version wait for a login)
		var test = root.AddComponent<TestMelveLor>();
		Btn("btnTracking", root.transform, test.OnBtnKochavaTrackingClicked);
		Btn("btnVersionChangeLog", root.transform, test.OnBtnVersionChangeLogClicked);
		// The four API buttons and btnLogOutMain start disabled, as the section comment notes they
		// wait for a login.
		test.btnPaymentGateway = Btn("btnPaymentGateway", root.transform, test.OnBtnPaymentGatewayClicked, false);
		test.btnTransactionAPIs = Btn("btnTransactionAPIs", root.transform, test.OnBtnTransactionAPIsClicked, false);
		test.btnGameAPIs = Btn("btnGameAPIs", root.transform, test.OnBtnGameAPIsClicked, false);
		test.btnAccountAPIs = Btn("btnAccountAPIs", root.transform, test.OnBtnAccountAPIsClicked, false);
		// This button is wired to the tracking panel's logout handler, the same one btnLogOut
		// uses.
		test.btnLogOutMain = Btn("btnLogOutMain", root.transform, tracking.OnBtnLogOutClicked, false);
		// Activating the root wakes every component in the active part of the tree at once.
		// Components under the inactive panels wake only when those panels are activated.
		root.SetActive(true);

		// MainBraroLin gets a root of its own. It is created only after Canvas is active, so its
		// Awake runs on AddComponent, after the canvas has finished waking.
		new GameObject("MainBraroLin").AddComponent<MelveLor.MainBraroLin>();
	}
}
