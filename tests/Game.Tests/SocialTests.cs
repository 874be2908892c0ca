/*
 * Plays the main menu's social features by clicking the panels' own tk2d buttons and text inputs,
 * stepping engine frames after each click and reading results back from the user data and service
 * singletons. The constructor, which xUnit runs before every test, signs up a new player and waits
 * until the server clock, unit data, world data and dynamic assets have loaded. OpenMenu then
 * loads the menu scene and normally marks the menu tutorial as done. Tests that need a second
 * account sign one up and come back with SwitchTo, which sets the id and pulls. Battles load
 * CoreGameScene, registered in each test that needs it, and the co-op test starts a second player
 * process that shares the test's server folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The main menu's social jobs (mail, friends, calendar, arena, battle tower, co-op, chat, review and
/// the menu tutorial) through the panels' own buttons against the server stand-in.</summary>
public class SocialTests : GameTest
{
	static UserData User { get { return SolvaraMonoSingleton<PersistentDataController>.Instance.User; } }

	/// <summary>A newly signed-up player with the game's data loaded, as the boot leaves it.</summary>
	public SocialTests()
	{
		// Scene 1 is built by GameScenes.MainMenu whenever OpenMenu loads it.
		EngineHost.RegisterScene(1, "MainMenuScene", GameScenes.MainMenu);
		// Reset here because the field is static and so outlives a single test.
		MainMenuManager.ACTION_ON_LOADSCENE = null;
		EngineHost.CreateSceneObject<CameraAnchor>("CameraAnchor");
		// The DynamicAssetsManager prefab from Resources is created here; the wait below needs its
		// IsLoadingComplete.
		UnityEngine.Object.Instantiate(Resources.Load("scenes/DynamicAssetsManager"));
		Accounts.SignUpNewPlayer();
		SolvaraMonoSingleton<MissionAdService>.Instance.enabled = true;
		// Waits up to 600 frames for all four loads together.
		Assert.True(EngineHost.RunUntil(() => SolvaraMonoSingleton<GeneralService>.Instance.IsServerClockLoaded && SolvaraMonoSingleton<UnitDataService>.Instance.IsInitialised
			&& SolvaraMonoSingleton<WorldDataService>.Instance.IsWorldDataPulled && SolvaraMonoSingleton<DynamicAssetsManager>.Instance.IsLoadingComplete, 600));
	}

	/// <summary>Loads the main menu, by default for a player past the menu tutorial.</summary>
	static void OpenMenu(bool pastTutorial = true)
	{
		if (pastTutorial)
		{
			// Clearing these four stages and setting a nonzero TutorialClearedTimestamp skips the
			// menu tutorial; the tutorial tests pass false to see it run.
			foreach (string stage in new[] { "1-1-1", "1-1-2", "1-1-3", "1-2-1" }) User.Progression.StagesCleared[stage] = 1;
			User.Progression.TutorialClearedTimestamp = 1;
		}
		SceneManager.LoadScene(1);
		// Sixty frames let the scene's objects start before the test looks them up.
		EngineHost.RunFrames(60);
	}

	static void Click(tk2dUIItem button, int frames = 60)
	{
		button.SimulateClick();
		// 60 frames by default, so a server reply to the click can arrive; callers pass 0 when
		// they wait on a condition themselves.
		EngineHost.RunFrames(frames);
	}

	static GameObject Find(string path)
	{
		GameObject found = GameObject.Find(path);
		// Fails with the path as message, rather than with a null reference later.
		Assert.True(found != null, path);
		return found;
	}

	static void Click(string path, int frames = 60) { Click(Find(path).GetComponent<tk2dUIItem>(), frames); }

	/// <summary>Carries on as another account, as a restore does: its id, then its data pulled.</summary>
	static void SwitchTo(string mongoId)
	{
		// The id is set first, so the pull fetches that account's data.
		User.MongoId = mongoId;
		bool pulled = false;
		SolvaraMonoSingleton<UserDataService>.Instance.PullDataFromServer(() => pulled = true);
		Assert.True(EngineHost.RunUntil(() => pulled, 300));
	}

	[Fact]
	public void MailListAcceptOneAndAcceptAll()
	{
		OpenMenu();
		var panel = SolvaraMonoSingletonPanel<MailPanel>.Instance;
		panel.AnimateIn();
		EngineHost.RunFrames(60);
		var rows = panel.GetComponentsInChildren<MailListScrollItem>();
		// There is one row per mail in the user's data, and the welcome mail comes first.
		Assert.Equal(User.Mail.Count, rows.Length);
		Assert.Equal("Welcome, battler!", rows[0].MailTitle.text);
		int units = User.Units.Count, gems = User.Currencies.Gems;
		// Accepting the "A new friend" mail from its row adds one unit.
		Click(rows.First(x => x.MailTitle.text == "A new friend").ReceiveMailBtn);
		Assert.Equal(units + 1, User.Units.Count);
		Click("MailPanel(Clone)/_btnAcceptAll");
		// Accept all takes the remaining mail, 60 gems in total here, and leaves the mailbox
		// empty.
		Assert.Equal(gems + 60, User.Currencies.Gems);
		Assert.Empty(User.Mail);
	}

	[Fact]
	public void FriendsRequestAcceptRejectSendOrbsDetailAllyAndRemove()
	{
		OpenMenu();
		string me = User.MongoId, myName = User.Name;
		// A second player is now current and searches for the first by name to send the request.
		Accounts.SignUpNewPlayer();
		SolvaraMonoSingletonPanel<SocialPanel>.Instance.AnimateIn();
		Find("SocialPanel(Clone)/_searchNameInput").GetComponent<TextMeshProTextInput>().Text = myName;
		Click("SocialPanel(Clone)/_searchAndAddBtn");
		Assert.Equal(myName, User.Friends.PendingOtherApproval[0].Name);
		SwitchTo(me);
		Click("SocialPanel(Clone)/_requestsBtn");
		// These rows are clicked again below for the friends list and the ally pick, so the panel
		// shows each list in the same items.
		var rows = SolvaraMonoSingletonPanel<FriendListPanel>.Instance.GetComponentsInChildren<FriendListPanelScrollItem>();
		// Two requests are pending: this one and one the account already had.
		Assert.Equal(2, User.Friends.PendingSelfApproval.Count);
		// Both clicks go to the first row; afterwards neither request is pending and exactly one
		// has become an active friend.
		Click(rows[0].Btn1);
		Click(rows[0].Btn2);
		Assert.Empty(User.Friends.PendingSelfApproval);
		FriendData friend = Assert.Single(User.Friends.Active);

		Click(SolvaraMonoSingletonPanel<FriendListPanel>.Instance.BackBtn);
		Click("SocialPanel(Clone)/_friendsBtn");
		int orbs = User.Currencies.Orbs;
		// On the friends list the first row's Btn2 sends orbs: the send time is stamped and the
		// sender gains 5 orbs.
		Click(rows[0].Btn2);
		Assert.True(friend.LastOrbSendTime > 0);
		Assert.Equal(orbs + 5, User.Currencies.Orbs);
		// MainBtn opens the friend's details, which show the friend's name.
		Click(rows[0].MainBtn);
		Assert.Equal(friend.Name, Find("FriendDetailPanel(Clone)/_nameTextMesh").GetComponent<TMPro.TextMeshPro>().text);

		// Walks the map to chapter 1 and starts the first stage alone; the list then offers
		// allies, and Btn1 picks the friend.
		Click("AdventureMap/World0/Node/World1Portal", 120);
		Click("AdventureMap/World1/Node/Chapter1", 120);
		Click(SolvaraMonoSingletonPanel<AdventurePanel>.Instance.StageQuickScroll.ScrollListItemInstances.Cast<AdventurePanelStageScrollItem>().First().StartSPBtn);
		Click(rows[0].Btn1);
		Assert.Same(friend, SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.FriendToBring);
		// A friend picked from this list does not count as a stranger.
		Assert.False(SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.IsFriendToBringStranger);

		SolvaraMonoSingletonPanel<SocialPanel>.Instance.AnimateIn();
		Click("SocialPanel(Clone)/_friendsBtn");
		// Btn1 now asks to remove the friend, and OK in the dialog confirms it.
		Click(rows[0].Btn1);
		Click(SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn);
		Assert.Empty(User.Friends.Active);
	}

	[Fact]
	public void NewBattlerGiftPopsUpThenTheCalendarClaimsToday()
	{
		OpenMenu();
		// Just opening the menu shows the gift panel, counts one gift and sends it by mail.
		Assert.True(SolvaraMonoSingletonPanel<NewBattlerGiftPanel>.Instance.IsShowing);
		Assert.Equal(1, User.CalendarRecords.NumOfNewBattlerGiftsCollected);
		Assert.Contains(User.Mail, x => x.Title == "New Battler Gift");

		// Opening the calendar claims today's reward by itself and mails it.
		SolvaraMonoSingletonPanel<CalendarPanel>.Instance.AnimateIn();
		EngineHost.RunFrames(60);
		Assert.Equal(1, User.CalendarRecords.NumOfCalendarCollectionThisMonth);
		Assert.Contains(User.Mail, x => x.Title == "Daily Reward");
	}

	[Fact]
	public void ArenaOpponentsRefreshRankingsDefenceTeamRewardsHallOfFameAndABattle()
	{
		// Scene 2 is registered so the battle below can load.
		EngineHost.RegisterScene(2, "CoreGameScene", BattleScene.Build);
		OpenMenu();
		Click("AdventureMap/World0/Node/ArenaNode", 120);
		var arena = SolvaraMonoSingleton<ArenaService>.Instance;
		Assert.True(SolvaraMonoSingletonPanel<ArenaPanel>.Instance.IsShowing);
		var opponents = arena.OpponentList;
		int tickets = User.Currencies.ArenaTickets;
		// Refreshing replaces the opponent list object and spends one ticket.
		Click("ArenaPanel(Clone)/_battlersTab/_refreshBtn");
		Assert.NotSame(opponents, arena.OpponentList);
		Assert.Equal(tickets - 1, User.Currencies.ArenaTickets);
		Click("ArenaPanel(Clone)/_battlersTab/_victoryAuraViewMoreBtn");
		Assert.EndsWith("per win: +1", Find("_victoryAuraBonusesRootGO/_victoryAuraDetailsGO").GetComponent<TMPro.TextMeshPro>().text);
		// The bonus list shows five lines that begin with "Level ".
		Assert.Equal(5, Find("_victoryAuraBonusesRootGO").GetComponentsInChildren<TMPro.TextMeshPro>().Count(x => x.text.StartsWith("Level ")));
		Click("_victoryAuraBonusesRootGO/_victoryAuraBonusesCloseBtn");
		// After closing, Find returns null for both objects.
		Assert.Null(GameObject.Find("_victoryAuraDetailsGO"));
		Assert.Null(GameObject.Find("_victoryAuraBonusesCloseBtn"));

		Click("ArenaPanel(Clone)/_rankingsBtn");
		var ranked = Find("ArenaPanel(Clone)/_rankingsTab").GetComponentsInChildren<ArenaPanelRankingScrollItem>();
		// The first ranking row shows the top entry of ArenaRankingTopList, and its inspect button
		// opens a panel for that name.
		Assert.Equal(arena.ArenaRankingTopList[0].Name, ranked[0].NameTextMesh.text);
		Click(ranked[0].InspectBtn);
		Assert.True(SolvaraMonoSingletonPanel<ArenaRankedUserDetailPanel>.Instance.IsShowing);
		Assert.Equal(ranked[0].NameTextMesh.text, SolvaraMonoSingletonPanel<ArenaRankedUserDetailPanel>.Instance.NameToDisplay);
		Click(SolvaraMonoSingletonPanel<ArenaRankedUserDetailPanel>.Instance.BackBtn);
		Click("ArenaPanel(Clone)/_weeklyRewardsBtn");
		// The first reward row found shows the last entry of ArenaWeeklyRewardsList.
		Assert.Equal(arena.ArenaWeeklyRewardsList.Last().Name, Find("ArenaPanel(Clone)/_weeklyRewardsTab").GetComponentInChildren<ArenaPanelRewardScrollItem>().LeagueNameTextMesh.text);

		Click("HallOfFameBtn");
		Assert.Equal(arena.ArenaPrevRankingTopList[0].Name, Find("ArenaHallOfFamePanel(Clone)").GetComponentInChildren<ArenaHallOfFamePanelScrollItem>().NameTextMesh.text);
		Click("ArenaHallOfFamePanel(Clone)/_battleTowerTabBtn");
		// Each Hall of Fame tab loads its own list into a service: the tower's into
		// BattleTowerService and the co-op one into UserDataService.
		Assert.NotNull(SolvaraMonoSingleton<BattleTowerService>.Instance.AllTimeRankingList);
		Click("ArenaHallOfFamePanel(Clone)/_coOpTabBtn");
		Assert.NotNull(SolvaraMonoSingleton<UserDataService>.Instance.CoOpRankingList);

		SolvaraMonoSingletonPanel<ArenaPanel>.Instance.AnimateIn();
		EngineHost.RunFrames(60);
		Click(Find("ArenaPanel(Clone)/_battlersTab").GetComponentInChildren<ArenaPanelBattlerScrollItem>().BattleBtn);
		// Zero frames after the click, because the wait below runs until the battle scene is
		// active, up to 600 frames.
		Click("PreBattlePanel(Clone)/_startBtn", 0);
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "CoreGameScene", 600));
		Assert.Equal(GameModeEnum.Arena, CoreGameManager.Setup.GameMode);
		// The battle is set up against the first opponent, and a win submitted for it counts as
		// one.
		Assert.Equal(arena.OpponentList[0].Name, CoreGameManager.Setup.OpponentName);
		bool submitted = false;
		arena.SubmitGameResult(CoreGameManager.Setup, new CoreGameEarnings(), true, () => submitted = true);
		Assert.True(EngineHost.RunUntil(() => submitted, 300));
		Assert.Equal(1, arena.MyWins);
	}

	[Fact]
	public void BattleTowerStageTeamStartChestsFatigueRankingsRulesAndCoOp()
	{
		EngineHost.RegisterScene(2, "CoreGameScene", BattleScene.Build);
		OpenMenu();
		Click("AdventureMap/World0/Node/BattleTowerPortal", 120);
		// The tower world's stage button opens BattleTowerPanel at its first level.
		Click("AdventureMap/World100000/Node/StageBtnTemplate(Clone)", 120);
		var stage = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageTab;
		Assert.Equal("LEVEL 1", stage.StageTitleTextMesh.text);
		Click(stage.UnitIcons[0].Btn);
		// Picking the second inventory icon for slot 0 leaves exactly one unit in the team.
		Click(SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.InventoryTab.GetComponentsInChildren<UnitSelectionGridUnitIcon>()[1].UIItem);
		UserUnitData unit = Assert.Single(stage.Team, x => x != null);
		Click(stage.BattleBtn, 300);
		Click("SceneTransitionTipsOverlay(Clone)/_continueBtn", 0);
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "CoreGameScene", 600));
		Assert.Equal(WorldTypeEnum.BattleTower, CoreGameManager.Setup.WorldType);
		bool submitted = false;
		SolvaraMonoSingleton<BattleTowerService>.Instance.SubmitGameResult(CoreGameManager.Setup, true, new CoreGameEarnings(), 0, 1, new float[0], ok => submitted = ok);
		Assert.True(EngineHost.RunUntil(() => submitted, 300));
		// The submitted win moves the tower on to stage 2.
		Assert.Equal(2, User.BattleTower.CurStageNum);

		SceneManager.LoadScene(1);
		EngineHost.RunFrames(120);
		// StageTab is read again from the panel of the newly loaded menu scene.
		stage = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageTab;
		Click(stage.ChestsUIItem[0]);
		Assert.True(SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.IsShowing);
		// Chest 0 opens at once into the reward panel and hides its chest.
		Assert.False(stage.ChestsUIItem[0].gameObject.activeInHierarchy);
		Click(stage.ChestsUIItem[1]);
		Click(SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.ViewAdBtn);
		// After the ad button chest 1 is still not recorded; choosing gems next records it, two
		// chests in all.
		Assert.Single(User.BattleTower.OpenedChests["1"]);
		Click(stage.ChestsUIItem[1]);
		Click(SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.GemBtn);
		Assert.Equal(2, User.BattleTower.OpenedChests["1"].Length);
		// the rare chest gives the floor's own rare reward and marks it collected; floor 2's is a unit whose icon opens its details
		EngineHost.RunSeconds(2f);
		// Rare rewards are indexed by floor, so index 0 here is floor 1 and index 1 below is floor
		// 2.
		Assert.Equal("Gem x " + User.BattleTower.StageRareRewards[0].Qty, Find("RewardCollectionPanel(Clone)/DialogBoxText").GetComponent<TMPro.TextMeshPro>().text);
		Assert.True(stage.RareRewardCollectedNodeGO.activeInHierarchy);

		// RightBtn moves to floor 2, whose rare reward has not been collected.
		Click(stage.RightBtn);
		Assert.False(stage.RareRewardCollectedNodeGO.activeInHierarchy);
		Click(stage.RareRewardIcon.Btn);
		Assert.Equal(User.BattleTower.StageRareRewards[1].Params[0], SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow.UnitNum);
		Click(SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtn);
		int gems = User.Currencies.Gems;
		Click(stage.UnitIcons[0].Btn);
		// Choosing again the unit that fought brings a dialog; OK pays
		// BattleTowerRemoveFatigueGemReq gems and clears UsedUnits.
		Click(SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.InventoryTab.GetComponentsInChildren<UnitSelectionGridUnitIcon>().First(x => x.AssociatedPlayerUnitData == unit).UIItem);
		Click(SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn);
		Assert.Empty(User.BattleTower.UsedUnits);
		Assert.Equal(gems - GameGlobals.BattleTowerRemoveFatigueGemReq, User.Currencies.Gems);
		Click(SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.BackBtn);

		Click(stage.LeaderboardsBtn);
		Assert.True(SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.BattleTowerLeaderboardsTab.gameObject.activeSelf);
		Click(SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.BackBtn);
		Click(stage.RulesAndRewardsBtn);
		Assert.True(SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.BattleTowerRulesAndRewardsTab.gameObject.activeSelf);
		// There is one reward icon for each RewardPool entry.
		Assert.Equal(SolvaraMonoSingleton<BattleTowerService>.Instance.RewardPool.Length, Find("BattleTowerRulesAndRewardsTab").GetComponentsInChildren<BattleTowerRulesAndRewardsTabRewardIcon>().Length);
		Click(SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.BackBtn);

		Click(stage.UnitIcons[0].Btn);
		Click(SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.InventoryTab.GetComponentsInChildren<UnitSelectionGridUnitIcon>()[1].UIItem);
		// With a unit chosen, the co-op button joins a Photon room and shows CoOpPanel.
		Click(stage.CoOpBtn, 120);
		Assert.True(PhotonNetwork.inRoom);
		Assert.True(SolvaraMonoSingletonPanel<CoOpPanel>.Instance.IsShowing);

		// from the tower the map goes back to the hub and on to chapter 1
		Click("AdventureMap/World100000/Node/World0Portal", 120);
		Click("AdventureMap/World0/Node/World1Portal", 120);
		Click("AdventureMap/World1/Node/Chapter1", 120);
		Assert.True(SolvaraMonoSingletonPanel<AdventurePanel>.Instance.IsShowing);
	}

	[Fact]
	public void CoOpJoinFailsForAWrongHostAndAHostedRoomStartsOnceASecondRunJoins()
	{
		EngineHost.RegisterScene(2, "CoreGameScene", BattleScene.Build);
		// PhotonNetwork.Folder is moved under the test's server folder, which the second process
		// is also given; the finally block restores it.
		string server = Path.Combine(DataPath, "server"), folder = PhotonNetwork.Folder;
		PhotonNetwork.Folder = Path.Combine(server, "photon");
		OpenMenu();
		Click("AdventureMap/World0/Node/CoOpNode", 120);
		var coOp = SolvaraMonoSingletonPanel<CoOpPanel>.Instance;
		Assert.True(coOp.IsShowing);
		Click("CoOpPanel(Clone)/_mainNode/_joinGameBtn");
		// Types a host name that no room uses, so the search fails with a dialog and no room.
		Player.Run("click CoOpPanel(Clone)/_joinGameSelectTeam/_hostNameInput/UIItem");
		Player.Run("type Aria");
		Click("CoOpPanel(Clone)/_joinGameSelectTeam/_selectedTeamSearchGameBtn", 120);
		Assert.False(PhotonNetwork.inRoom);
		Assert.Equal("Game does not exist", SolvaraMonoSingletonPanel<DialogPanel>.Instance.DialogBoxText.text);

		Click("AdventureMap/World0/Node/World1Portal", 120);
		Click("AdventureMap/World1/Node/Chapter1", 120);
		// Starting the first stage as co-op hosts a room under this player's name.
		Click(SolvaraMonoSingletonPanel<AdventurePanel>.Instance.StageQuickScroll.ScrollListItemInstances.Cast<AdventurePanelStageScrollItem>().First().StartCoOpBtn);
		Click("PreBattlePanel(Clone)/_startBtn", 120);
		Assert.True(PhotonNetwork.inRoom);
		Assert.True(coOp.IsShowing);
		Click("CoOpPanel(Clone)/_joinedRoomNode/_startBattleBtn");
		// A host alone cannot start; the dialog says so, and OK dismisses it.
		Assert.Equal("Cannot start game with only 1 player", SolvaraMonoSingletonPanel<DialogPanel>.Instance.DialogBoxText.text);
		Click("DialogPanel(Clone)/OkBtn");

		// a second run of the start, on the same --server folder, signs up and joins by the host's name
		var joiner = Process.Start(new ProcessStartInfo("dotnet", "player.dll --data \"" + Path.Combine(DataPath, "joiner") + "\" --server \"" + server + "\"")
			{ WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true });
		try
		{
			// The child's output is read and dropped, so its redirected pipe does not fill and
			// stall it.
			joiner.BeginOutputReadLine();
			// One command per line, with a closing newline from the last empty entry. The script
			// takes the joiner through the first-run panels, a guest sign-up as Rival2 and a co-op
			// search for this host's name.
			joiner.StandardInput.Write(string.Join("\n", "wait 5", "click LanguagePanel(Clone)/LanguageBtnGrp/ToggleBtns[0]", "click LanguagePanel(Clone)/ConfirmBtn", "wait 5",
				"click PreLoadSceneManager/SkipTutorialBtn", "wait 2", "click DialogPanel(Clone)/OkBtn", "wait 3", "click InitialUnitSelectionPanel(Clone)/_unitSelectionBtns[0]",
				"click InitialUnitSelectionPanel(Clone)/_okBtn", "wait 3", "click LoginPanel(Clone)/NameInput/UIItem", "type Rival2", "click LoginPanel(Clone)/GuestLoginBtn", "wait 10",
				"click MainMenuBtmBar/AdditionalUI/_coOpHotkey", "wait 3", "click CoOpPanel(Clone)/_mainNode/_joinGameBtn", "click CoOpPanel(Clone)/_joinGameSelectTeam/_hostNameInput/UIItem",
				"type " + User.Name, "click CoOpPanel(Clone)/_joinGameSelectTeam/_selectedTeamSearchGameBtn", ""));
			// Flushed so the child gets the whole script now; its stdin stays open.
			joiner.StandardInput.Flush();
			// Waits in real time, up to 120 seconds, since the joiner runs at its own pace.
			Assert.True(RunUntilInRealTime(() => PhotonNetwork.room.playerCount == 2, 120), "the second player joins");
			Assert.Contains(coOp.GetComponentsInChildren<CoOpPanelJoinedRoomPlayerScrollItem>(), x => x.UsernameTextMesh.text == "Rival2");

			Click("CoOpPanel(Clone)/_joinedRoomNode/_startBattleBtn");
			// both load the battle: the joiner takes its seat (playerIdx 1) when the host's StartCoOpGame reaches it
			Assert.True(RunUntilInRealTime(() => SceneManager.GetActiveScene().name == "CoreGameScene" && 1.Equals(PhotonNetwork.playerList[1].customProperties["playerIdx"]), 60));
			Assert.Equal(GameModeEnum.Coop, CoreGameManager.Setup.GameMode);
			// Names are in seat order, host first.
			Assert.Equal(new[] { User.Name, "Rival2" }, CoreGameManager.Setup.CoopPlayerNames);
		}
		finally
		{
			// Kill(true) ends the child and any processes it started, and the wait lets it exit
			// before the folder is put back.
			joiner.Kill(true);
			joiner.WaitForExit();
			PhotonNetwork.Folder = folder;
		}
	}

	/// <summary>Runs frames until the condition holds or the seconds (of real time: another run is at work) are over.</summary>
	static bool RunUntilInRealTime(Func<bool> condition, int seconds)
	{
		// Each pass runs one frame and sleeps 10 ms until the condition holds or the deadline
		// passes, so 60 seconds allow at most about 6000 passes.
		for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); !condition() && DateTime.UtcNow < end; Thread.Sleep(10))
			EngineHost.RunFrames(1);
		// The condition is checked once more, so a result that arrives right at the deadline still
		// counts.
		return condition();
	}

	[Fact]
	public void ChatPollsItsChannelAndBroadcastsASummonedUnit()
	{
		OpenMenu();
		var chat = SolvaraMonoSingleton<ChatService>.Instance;
		// The chat gets a channel above 0 within 600 frames and posts a connection message first.
		Assert.True(EngineHost.RunUntil(() => chat.Channel > 0, 600));
		Assert.Equal("Connected to channel " + chat.Channel, chat.Messages[0].Msg);

		SolvaraMonoSingletonPanel<MailPanel>.Instance.AnimateIn();
		EngineHost.RunFrames(60);
		// Taking the unit from the "A new friend" mail makes the chat broadcast it as a JSON
		// message from this user.
		Click(SolvaraMonoSingletonPanel<MailPanel>.Instance.GetComponentsInChildren<MailListScrollItem>().First(x => x.MailTitle.text == "A new friend").ReceiveMailBtn, 120);
		ChatService.ChatMessage broadcast = Assert.Single(chat.Messages, x => x.Type == ChatService.ChatMessageTypeEnum.UnitBroadcast && x.Sender == User.Name);
		var unit = Newtonsoft.Json.JsonConvert.DeserializeObject<UserUnitChatBroadcast>(broadcast.Msg);
		Assert.Equal(User.Name, unit.UserName);
		// The mailed unit is number 7.
		Assert.Equal(7, unit.UserUnit.UnitNum);

		Click("AdventureMap/World0/Node/CoOpNode", 120);
		Click("CoOpPanel(Clone)/_worldChatBtn");
		string messages = Find("ChatInterface/FullFrameGO/MessagesTextMesh").GetComponent<TMPro.TextMeshPro>().text;
		Assert.StartsWith("System: Connected to channel", messages);
		// The full chat window shows the broadcast as "<name> summoned <unit name>" on its own
		// line.
		Assert.Contains(User.Name + " summoned " + SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(7).Name + "\n", messages);
		Click("ChatInterface/FullFrameGO/CloseBtn");
		Assert.False(SolvaraMonoSingleton<ChatInterface>.Instance.IsFullFrameShowing);
	}

	[Fact]
	public void ReviewPromptRemindsLaterOrStopsForGood()
	{
		OpenMenu();
		var review = SolvaraMonoSingletonPanel<AskForReviewPanel>.Instance;
		review.AnimateIn();
		Click("AskForReviewPanel(Clone)/_remindBtn");
		Assert.False(review.IsShowing);
		// Remind later sets a hibernate time after the server's current time.
		Assert.True(SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AskForReviewHibernateTimestamp > SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp);
		review.AnimateIn();
		Click("AskForReviewPanel(Clone)/_noBtn");
		// No sets the time to int.MaxValue, and after a pull of the same account the server holds
		// StopAskForReview.
		Assert.Equal(int.MaxValue, SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AskForReviewHibernateTimestamp);
		SwitchTo(User.MongoId);
		Assert.True(User.StopAskForReview);
	}

	[Fact]
	public void MenuTutorialLeadsANewPlayerFromTheMapToTheFirstStage()
	{
		// With the tutorial not marked done, the menu tutorial starts, and 120 more frames give it
		// time to show.
		OpenMenu(false);
		EngineHost.RunFrames(120);
		var tutorial = SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance;
		Assert.True(tutorial.IsShowing);
		Assert.Equal("Hi, I'm Bob! Let's get started in Reyn Peninsular!", tutorial.ContentTextMesh.text);
		// For a new player the arena node is not yet found on the map.
		Assert.Null(GameObject.Find("AdventureMap/World0/Node/ArenaNode"));
		Click("AdventureMap/World0/Node/World1Portal", 180);
		Assert.Equal("Let's check Collie Town out!", tutorial.ContentTextMesh.text);
		Click("AdventureMap/World1/Node/Chapter1", 180);
		var stage = (AdventurePanelStageScrollItem)SolvaraMonoSingletonPanel<AdventurePanel>.Instance.StageQuickScroll.ScrollListItemInstances[0];
		// The pointer sprite is parented to the button it points at.
		Assert.Same(stage.StartSPBtn.transform, tutorial.PointerSprite.transform.parent);
		Click(stage.StartSPBtn, 180);
		Assert.Equal("Ross helped us pick an <#ffff44>ally</color> for our adventure! C'mon!", tutorial.ContentTextMesh.text);
		// Picks the first listed ally; the tutorial then points at PreBattlePanel's start button.
		Click(SolvaraMonoSingletonPanel<FriendListPanel>.Instance.GetComponentsInChildren<FriendListPanelScrollItem>().First().Btn1, 120);
		Assert.True(SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.IsShowing);
		Assert.Same(SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StartBtn, tutorial.PointerSprite.transform.parent);
	}

	[Fact]
	public void MenuTutorialEndsAtTheQuestBoardWithNoAchievementToClaim()
	{
		// after the first stages, two gem summons and a full team, the quest board step still says goodbye and ends
		for (int i = 1; i < 3; i++)
		{
			// Two gem summons, each waiting for the unit count to pass 1 and then 2.
			SolvaraMonoSingleton<UserUnitDataService>.Instance.GachaUnit(UserUnitDataService.GachaType.Gem, 1);
			Assert.True(EngineHost.RunUntil(() => User.Units.Count > i, 300));
		}
		// Pulls the same account, so the client holds the server's copy before the local-only
		// edits below.
		SwitchTo(User.MongoId);
		// Fills the first team's three slots with the first three units.
		for (int i = 0; i < 3; i++) User.TeamData[0][i] = User.Units[i].MongoId;
		foreach (string stage in new[] { "1-1-1", "1-1-2", "1-1-3" }) User.Progression.StagesCleared[stage] = 1;
		// Only three stages are cleared, not 1-2-1, and OpenMenu(false) leaves the tutorial
		// timestamp at 0, so the tutorial is on its quest step.
		OpenMenu(false);
		EngineHost.RunSeconds(5f);
		var tutorial = SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance;
		Assert.Equal("QUESTS", tutorial.TitleTextMesh.text);
		Tap();
		EngineHost.RunFrames(60);
		// The quest button, then the lifetime mission tab, bring up the final step.
		Click(SolvaraMonoSingleton<MainMenuBtmBar>.Instance.AdditionalUI.QuestBtn, 120);
		Click("MissionPanel(Clone)/_btnLifetimeMission", 300);
		Assert.Equal("GOOD LUCK", tutorial.TitleTextMesh.text);
		// The final step's foreground is at full scale.
		Assert.Equal(Vector3.one, tutorial.ForegroundTransform.localScale);
		Tap();
		EngineHost.RunFrames(60);
		// The last tap ends the tutorial: the timestamp is set and the panel hides.
		Assert.NotEqual(0, User.Progression.TutorialClearedTimestamp);
		Assert.False(tutorial.IsShowing);
	}
}
