/*
 * Drives the boot and account flows end to end the way a player would: each test starts the player
 * on a data folder, clicks scene objects by path and types into inputs through Player.Run
 * commands, then waits with EngineHost.RunUntil for a scene, dialog or stored value to change. The
 * helpers build on each other: Install starts the player and confirms the language, SkipToSignUp
 * reaches the sign-up panel, and SignUpAsGuest chains them into a guest account on the main menu
 * and returns its MongoId. Results are read from the Data property, PlayerPrefs, dialog text and
 * console output captured in a StringWriter. Starting again on the same path is a relaunch, and a
 * different path is another device.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The boot and account jobs through the player's own start, its typed clicks and the server stand-in.</summary>
public class BootTests : GameTest
{
	static PersistentDataController Data { get { return SolvaraMonoSingleton<PersistentDataController>.Instance; } }

	/// <summary>Runs until the object at path is up, then clicks it.</summary>
	static void Click(string path)
	{
		// Waits before clicking so a caller can click right after the action that brings a panel
		// up; the path is the assert message, so a timeout names the missing object.
		Assert.True(EngineHost.RunUntil(() => Player.Find(path) != null, 900), path);
		Player.Run("click " + path);
	}

	/// <summary>Opens an input's keyboard and types into it.</summary>
	static void Type(string input, string text)
	{
		// The typed text goes to the keyboard opened by clicking the input's UIItem child, so the
		// click has to come first.
		Click(input + "/UIItem");
		Player.Run("type " + text);
	}

	/// <summary>
	/// Returns false instead of failing when the scene is not reached within 2400, which leaves the
	/// assert to the caller.
	/// </summary>
	static bool Reaches(string scene) { return EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == scene, 2400); }

	/// <summary>
	/// Null while the panel is hidden, so a comparison fails instead of matching text left over in
	/// a hidden dialog.
	/// </summary>
	static string DialogText() { return SolvaraMonoSingletonPanel<DialogPanel>.Instance.IsShowing ? SolvaraMonoSingletonPanel<DialogPanel>.Instance.DialogBoxText.text : null; }

	/// <summary>A fresh install on the device whose data is at path: the player starts, English is chosen, the new-player choice comes up.</summary>
	void Install(string path = null)
	{
		Player.Start(path ?? DataPath, false);
		Click("LanguagePanel(Clone)/ConfirmBtn");
		// StartGameBtn being found is the sign that the new-player choice is on screen.
		Assert.True(EngineHost.RunUntil(() => Player.Find("PreLoadSceneManager/StartGameBtn") != null, 900));
	}

	/// <summary>Skips the tutorial battle and picks starter unit index unit: the sign-up panel comes up.</summary>
	static void SkipToSignUp(int unit)
	{
		Click("PreLoadSceneManager/SkipTutorialBtn");
		Click("DialogPanel(Clone)/OkBtn");
		// The index picks the starter unit; the tests show index 1 gives UnitNum 5 and index 2
		// gives UnitNum 9.
		Click("InitialUnitSelectionPanel(Clone)/_unitSelectionBtns[" + unit + "]");
		Click("InitialUnitSelectionPanel(Clone)/_okBtn");
	}

	string SignUpAsGuest()
	{
		Install();
		SkipToSignUp(1);
		Click("LoginPanel(Clone)/GuestLoginBtn");
		Assert.True(Reaches("MainMenuScene"));
		// The top bar name matching Data.User.Name shows the menu has loaded the new user, not
		// just that the scene is active.
		Assert.True(EngineHost.RunUntil(() => SolvaraMonoSingleton<MainMenuTopBar>.Instance.NameTextMesh.text == Data.User.Name, 600));
		return Data.User.MongoId;
	}

	[Fact]
	public void NewPlayerSkipsTutorialAndSignsUpAsGuest()
	{
		string id = SignUpAsGuest();
		// A MongoDB ObjectId written as hex is 24 characters long.
		Assert.Equal(24, id.Length);
		// PlayerPrefs keeps the id encrypted apart from the save file, which the lost-save case in
		// ReturningPlayerGoesStraightToMainMenu relies on.
		Assert.Equal(id, SolvaraAES.Instance.Decrypt(PlayerPrefs.GetString("MongoId")));
		Assert.Contains(Data.User.Units, u => u.UnitNum == 5);
	}

	[Fact]
	public void TutorialBattleComesBeforeTheSignUp()
	{
		Install();
		Click("PreLoadSceneManager/StartGameBtn");
		Assert.True(Reaches("CoreGameScene"));
		Assert.Equal("Tutorial", CoreGameManager.Setup.ChapterName);

		// the demo battle's end (CoreGameTutorialPanel2, CoreGameManager): back to the boot, straight to the starter unit
		Data.UserPref.WentThroughDemoGame = true;
		SceneManager.LoadScene("PreLoadScene");
		Click("InitialUnitSelectionPanel(Clone)/_unitSelectionBtns[2]");
		Assert.Null(Player.Find("PreLoadSceneManager/StartGameBtn"));
		Click("InitialUnitSelectionPanel(Clone)/_okBtn");
		Click("LoginPanel(Clone)/GuestLoginBtn");
		Assert.True(Reaches("MainMenuScene"));
		Assert.Contains(Data.User.Units, u => u.UnitNum == 9);
	}

	[Fact]
	public void ReturningPlayerGoesStraightToMainMenu()
	{
		string id = SignUpAsGuest();
		// Starting again on the same DataPath reads the stored data, so neither the language panel
		// nor the sign-up shows.
		Player.Start(DataPath, false);
		Assert.True(Reaches("MainMenuScene"));
		Assert.Equal(id, Data.User.MongoId);

		// a lost save: the language is asked again and the MongoId comes back from the PlayerPrefs backup
		EngineHost.Reset(DataPath);
		// Only the local save is deleted; the encrypted MongoId in PlayerPrefs survives and brings
		// the same account back.
		File.Delete(Path.Combine(DataPath, "gameData.dat"));
		Player.Start(DataPath, false);
		Click("LanguagePanel(Clone)/ConfirmBtn");
		Assert.True(Reaches("MainMenuScene"));
		Assert.Equal(id, Data.User.MongoId);
	}

	[Fact]
	public void SignUpRefusalsReachTheirDialogs()
	{
		Install();
		SkipToSignUp(0);
		// "ab" has two characters, below the minimum of four, and the dialog is checked at once
		// with no wait.
		Type("LoginPanel(Clone)/NameInput", "ab");
		Click("LoginPanel(Clone)/GuestLoginBtn");
		Assert.Equal("Your username should have 4 to 16 characters.", DialogText());
		Click("DialogPanel(Clone)/OkBtn");
		// "Aria" passes the length check, so this refusal comes after a wait and needs RunUntil.
		Type("LoginPanel(Clone)/NameInput", "Aria");
		Click("LoginPanel(Clone)/GuestLoginBtn");
		Assert.True(EngineHost.RunUntil(() => DialogText() == "Sorry, that name is already in use!", 600));
		// After the refusal no account is stored and the player stays on the boot scene.
		Assert.Null(Data.User.MongoId);
		Assert.Equal("PreLoadScene", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void FenroRiaAccountIsRestoredOnAnotherDevice()
	{
		// A random eight-character hex suffix keeps each run's name distinct from earlier
		// registrations.
		string name = "hero" + Guid.NewGuid().ToString("N").Substring(0, 8);
		Install();
		SkipToSignUp(0);
		Click("LoginPanel(Clone)/PlatformLoginBtn");
		Type("FenroRiaLoginPanel(Clone)/FenroRiaUsernameInput", name);
		Type("FenroRiaLoginPanel(Clone)/PasswordInput", "secret1");
		Click("FenroRiaLoginPanel(Clone)/FenroRiaRegisterBtn");
		Type("FenroRiaLoginPanel(Clone)/EmailInput", name + "@example.com");
		Click("FenroRiaLoginPanel(Clone)/FenroRiaRegisterBtn");
		Assert.True(Reaches("MainMenuScene"));
		string id = Data.User.MongoId;
		Assert.NotEqual(0, Data.User.FenroRiaId);

		// The second folder has no local save, so only the FenroRia login can bring back the same
		// MongoId.
		Install(Path.Combine(DataPath, "device2"));
		Click("PreLoadSceneManager/RestoreGroupGO/FenroRiaRestoreBtn");
		Type("FenroRiaLoginPanel(Clone)/FenroRiaUsernameInput", name);
		Type("FenroRiaLoginPanel(Clone)/PasswordInput", "secret1");
		Click("FenroRiaLoginPanel(Clone)/FenroRiaLoginBtn");
		Assert.True(Reaches("MainMenuScene"));
		Assert.Equal(id, Data.User.MongoId);
	}

	[Fact]
	public void RestoreRefusalsKeepTheNewPlayerChoice()
	{
		Install();
		Click("PreLoadSceneManager/RestoreGroupGO/FBRestoreBtn");
		EngineHost.RunSeconds(1f);
		// The reference is null when the spinner panel was never created; after one second no
		// spinner may be showing.
		Assert.False(SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Reference != null && SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Reference.IsShowing);

		// a FenroRia account that no game account is linked to: the game server's "error:" reaches a dialog
		string name = "free" + Guid.NewGuid().ToString("N").Substring(0, 8);
		// The account is registered straight through MelveLor, so it exists without any game
		// account linked to it.
		MelveLor.MelveLor.Instance.Register(name, "secret1", name + "@example.com", null, null, null, MelveLor.Gender.Other, "");
		Assert.True(EngineHost.RunUntil(() => MelveLor.MelveLor.Instance.UserSession.HasLoggedIn, 300));
		Click("PreLoadSceneManager/RestoreGroupGO/FenroRiaRestoreBtn");
		Type("FenroRiaLoginPanel(Clone)/FenroRiaUsernameInput", name);
		Type("FenroRiaLoginPanel(Clone)/PasswordInput", "secret1");
		Click("FenroRiaLoginPanel(Clone)/FenroRiaLoginBtn");
		Assert.True(EngineHost.RunUntil(() => DialogText() == "error: no game account is linked to this FenroRia account", 600));
		Assert.Null(Data.User.MongoId);
		// The failed restore also ends the MelveLor session.
		Assert.False(MelveLor.MelveLor.Instance.UserSession.HasLoggedIn);
		Assert.NotNull(Player.Find("PreLoadSceneManager/SkipTutorialBtn"));
	}

	[Fact]
	public void PasswordRestoreThroughPromoCodePanel()
	{
		// an account with a password, signed up through the service on another device
		string name = "pw" + Guid.NewGuid().ToString("N").Substring(0, 8);
		// Prepares a separate folder without the boot UI so Signup can be called directly; the
		// account it creates belongs to that folder.
		EngineHost.Reset(Path.Combine(DataPath, "device2"));
		EngineHost.CreateSceneObject<CameraAnchor>("CameraAnchor");
		EngineHost.RunUntil(() => Data.IsInitialised, 10);
		Data.User.PreferredLanguage = Language.English;
		bool? done = null;
		SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete += (success, msg) => done = success;
		SolvaraMonoSingleton<UserDataService>.Instance.Signup(name, 1, "0", 0, name + "@example.com", "pass1");
		Assert.True(EngineHost.RunUntil(() => done == true, 300));
		string id = Data.User.MongoId;

		// The guest account on DataPath is a different one; the restore must switch
		// Data.User.MongoId to the earlier id.
		SignUpAsGuest();
		Click("MainMenuBtmBar/SettingsBtn");
		Click("SettingsPanel(Clone)/_restoreAcctBtn");
		Type("PromoCodePanel(Clone)/_codeInput", name);
		Type("PromoCodePanel(Clone)/_passwordInput", "pass1");
		Click("PromoCodePanel(Clone)/_okBtn");
		Assert.True(EngineHost.RunUntil(() => DialogText() != null && DialogText().StartsWith("Your account has been restored!"), 600));
		Click("DialogPanel(Clone)/OkBtn");
		// After the restore the game passes through PreLoadScene again before it returns to the
		// main menu.
		Assert.True(Reaches("PreLoadScene"));
		Assert.True(Reaches("MainMenuScene"));
		Assert.Equal(id, Data.User.MongoId);
	}

	[Fact]
	public void SavedBattleIsOfferedOnceThenDropped()
	{
		SignUpAsGuest();
		// ResumeCount decides the case: 1 means the battle was resumed before and is dropped
		// silently, 0 means the resume question is asked.
		var save = new SaveGameState { Setup = new CoreGameSetup { GameMode = GameModeEnum.Story, WorldType = WorldTypeEnum.Story, StageId = "1-1-1", GameInstanceId = "g1" }, Team1CurHp = 100, ResumeCount = 1 };

		// a battle resumed before is dropped without a question
		Data.SaveGame = save;
		Data.SaveLocalData();
		Player.Start(DataPath, false);
		Assert.True(Reaches("MainMenuScene"));
		Assert.Null(Data.SaveGame);

		// a fresh one is offered; No reports it to the server (stageQuit) and drops it
		save.ResumeCount = 0;
		Data.SaveGame = save;
		Data.SaveLocalData();
		Player.Start(DataPath, false);
		Assert.True(EngineHost.RunUntil(() => DialogText() == "You left the game during the battle. Do you wish to resume the battle?", 2400));
		var log = new StringWriter();
		TextWriter console = Console.Out;
		// Console output is captured so the stageQuit report can be found in the log afterwards.
		Console.SetOut(log);
		Click("DialogPanel(Clone)/CancelBtn");
		Assert.True(Reaches("MainMenuScene"));
		EngineHost.RunSeconds(1f);
		Console.SetOut(console);
		Assert.Null(Data.SaveGame);
		Assert.Contains("Single Player: Incomplete Game", log.ToString());
	}

	[Fact]
	public void PrivacyPolicyAndBackKey()
	{
		// The flag is cleared in finally so it does not carry over to other tests even if Install
		// fails.
		GameServer.Server.ShowPolicy = true;
		try
		{
			Install();
		}
		finally
		{
			GameServer.Server.ShowPolicy = false;
		}
		Click("PreLoadSceneManager/PrivacyPolicyBtn");
		// While the policy choice is shown, the new-player skip button is absent.
		Assert.Null(Player.Find("PreLoadSceneManager/SkipTutorialBtn"));
		Assert.True(EngineHost.RunUntil(() => SolvaraMonoSingletonPanel<WebViewPanel>.Instance.IsShowing, 300));
		Click("WebViewPanel(Clone)/_closeBtn");

		// the back key asks before quitting; Cancel keeps the game, Ok quits
		Player.Run("key Escape");
		Assert.Equal("Do you wish to quit the game?", DialogText());
		Click("DialogPanel(Clone)/CancelBtn");
		EngineHost.RunSeconds(1f);
		Assert.False(EngineHost.QuitRequested);
		Player.Run("key Escape");
		Click("DialogPanel(Clone)/OkBtn");
		Assert.True(EngineHost.QuitRequested);
	}

	[Fact]
	public void NewsShowsOnTheMainMenuOncePerStart()
	{
		SignUpAsGuest();
		// The tutorial is marked cleared and reported before the restart, and the news check comes
		// after that.
		Data.User.Progression.TutorialClearedTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
		SolvaraMonoSingleton<UserUnitDataService>.Instance.CompleteTutorial();
		EngineHost.RunSeconds(1f);
		Player.Start(DataPath, false);
		Assert.True(Reaches("MainMenuScene"));
		Assert.True(EngineHost.RunUntil(() => SolvaraMonoSingletonPanel<WebViewPanel>.Reference != null && SolvaraMonoSingletonPanel<WebViewPanel>.Reference.IsShowing, 600));
		Click("WebViewPanel(Clone)/_closeBtn");
		// Dividing by 86400 compares whole days: for example 172800 and 259199 both give day 2, so
		// the view only has to fall on the server's current day.
		Assert.Equal(SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime / 86400, Data.UserPref.NewsPanelLastViewTimestamp / 86400);
		// Running SetupPopUps again within the same start must not reopen the news, and the panel
		// reference stays null.
		SolvaraMonoSingleton<MainMenuManager>.Instance.SetupPopUps();
		EngineHost.RunSeconds(1f);
		Assert.Null(SolvaraMonoSingletonPanel<WebViewPanel>.Reference);
	}
}
