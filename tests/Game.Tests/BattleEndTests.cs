using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The battle's end jobs and a whole stage played by the auto-battle AI, against the server stand-in.</summary>
public class BattleEndTests : GameTest
{
	static PersistentDataController Data { get { return SolvaraMonoSingleton<PersistentDataController>.Instance; } }
	static CoreGameManager Game { get { return SolvaraMonoSingleton<CoreGameManager>.Instance; } }
	static T Panel<T>() where T : SolvaraMonoSingletonPanel<T> { return SolvaraMonoSingletonPanel<T>.Instance; }

	static tk2dUIItem Btn(Component panel, string field) { return panel.transform.Find(field).GetComponent<tk2dUIItem>(); }

	static void Click(tk2dUIItem button, float seconds = 1f)
	{
		Assert.True(button.gameObject.activeInHierarchy, button.name + " is hidden");
		button.SimulateClick();
		EngineHost.RunSeconds(seconds);
	}

	/// <summary>Pulls the user from the server again, so a test sees what the server kept.</summary>
	static void PullUser()
	{
		bool pulled = false;
		SolvaraMonoSingleton<UserDataService>.Instance.PullDataFromServer(() => pulled = true);
		Assert.True(EngineHost.RunUntil(() => pulled, 300));
	}

	/// <summary>Starts the player and signs a new player up (one past chapter 1 and the menu tutorial, or not), up to the main menu.</summary>
	void EnterMainMenu(bool pastChapter1)
	{
		Player.Start(DataPath, false);
		EngineHost.RunUntil(() => SolvaraMonoSingletonPanel<LanguagePanel>.Reference != null && SolvaraMonoSingletonPanel<LanguagePanel>.Reference.IsShowing, 600);
		SolvaraMonoSingletonPanel<LanguagePanel>.Reference.ConfirmBtn.SimulateClick();
		Accounts.SignUpNewPlayer();
		if (pastChapter1)
		{
			foreach (string cleared in new[] { "1-1-1", "1-1-2", "1-1-3" }) Data.User.Progression.StagesCleared[cleared] = 1;
			Data.User.Progression.TutorialClearedTimestamp = 1;
		}
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenuScene", 1200));
		EngineHost.RunSeconds(2f);
	}

	/// <summary>Enters the main menu and opens stage 1-chapter-stage's PreBattlePanel as the map does,
	/// with the battler whose friend request a new player finds (accepted first) as ally, or none.</summary>
	PreBattlePanel OpenPreBattle(int chapter, int stage, bool ally)
	{
		EnterMainMenu(chapter > 1);
		AdventureMap map = SolvaraMonoSingleton<AdventureMap>.Instance;
		Click(map.FindWorldPortalNode(0, 1).UIItem, 2f);
		Click(map.FindNode(1, AdvMapNodeType.AdventureChapter, chapter).UIItem, 2f);
		Click(((AdventurePanelStageScrollItem)Panel<AdventurePanel>().StageQuickScroll.ScrollListItemInstances[stage - 1]).StartSPBtn);
		if (ally)
		{
			SolvaraMonoSingleton<UserDataService>.Instance.AcceptFriendRequest(Data.User.Friends.PendingSelfApproval[0]);
			Assert.True(EngineHost.RunUntil(() => Data.User.Friends.Active.Count == 1, 300));
			Panel<FriendListPanel>().AnimateIn();
			EngineHost.RunSeconds(1f);
		}
		Click(ally ? Panel<FriendListPanel>().GetComponentInChildren<FriendListPanelScrollItem>().Btn1 : Btn(Panel<FriendListPanel>(), "_skipBtn"));
		Assert.True(Panel<PreBattlePanel>().IsShowing);
		return Panel<PreBattlePanel>();
	}

	/// <summary>Starts stage 1-1-1 from its PreBattlePanel and runs until the first unit's turn.</summary>
	void StartStage(bool ally = false, Action beforeStart = null)
	{
		PreBattlePanel preBattle = OpenPreBattle(1, 1, ally);
		if (beforeStart != null) beforeStart();
		Click(Btn(preBattle, "_startBtn"), 0f);
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "CoreGameScene", 1200));
		Assert.True(EngineHost.RunUntil(() => Game.CurActivePlayerUnit != null && Game.CreepUnits.Count > 0, 1200), "no first turn");
	}

	/// <summary>The unit whose turn it is shoots, as a release of the drag does.</summary>
	static void Shoot(Vector2 drag)
	{
		Assert.True(EngineHost.RunUntil(() => Game.CurActivePlayerUnit != null && !Game.CurActivePlayerUnit.HasMadeMoveYet && SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput, 1200), "no turn");
		SolvaraMonoSingleton<CoreGameInputController>.Instance.AttackMovePlayerUnit(Game.CurActivePlayerUnit, drag);
	}

	/// <summary>A shot, then the creeps' turn finishes the team: StageEndPanel shows the defeat.</summary>
	static void Defeat()
	{
		Shoot(new Vector2(0f, 350f));
		Assert.True(EngineHost.RunUntil(() => Game.CurActiveTeamIdx == 0, 1200));
		Game.Team1CurHP = 0;
		Assert.True(EngineHost.RunUntil(() => Panel<StageEndPanel>().IsShowing, 600));
		EngineHost.RunSeconds(1f);
		Assert.True(Panel<StageEndPanel>().transform.Find("_defeatTitleGO").gameObject.activeSelf);
	}

	/// <summary>Leaving a battle: the loading overlay shows a tip and, once the scene is loaded, waits for a tap on its
	/// continue button before the main menu shows.</summary>
	static void TapThroughLoadingOverlay()
	{
		SceneTransitionTipsOverlay overlay = Panel<SceneTransitionTipsOverlay>();
		Assert.True(EngineHost.RunUntil(() => overlay.IsShowing, 300));
		Assert.True(EngineHost.RunUntil(() => Text(overlay, "_indicatorText") == "Tap to Continue", 1200));
		Assert.Equal(1, overlay.transform.Find("_tipsDisplayRootTransform").childCount);
		Click(Btn(overlay, "_continueBtn"), 0f);
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenuScene", 300));
	}

	static string Text(Component panel, string field) { return panel.transform.Find(field).GetComponent<TMPro.TextMeshPro>().text; }

	[Fact]
	public void StagePlayedByTheAutoBattleAIFromPreBattlePanelToStageEndPanel()
	{
		PreBattlePanel preBattle = OpenPreBattle(1, 1, true);
		Data.User.Progression.StagesCleared["1-1-1"] = 1; // auto battle is allowed on a stage cleared before
		Click(Btn(preBattle, "_autoBattleBtn"));
		AutoBattlePanel auto = Panel<AutoBattlePanel>();
		foreach (string toggle in new[] { "_autoBattleBtn", "_autoSell1StarBtn", "_disableOnLowTeamHpBtn" })
			Click(Btn(auto, toggle));
		Click(auto.BackBtn);
		Assert.True(Data.UserPref.AutoBattle && Data.UserPref.AutoSell1Star && !Data.UserPref.DisableOnLowTeamHp);

		int coins = Data.User.Currencies.Coins;
		Click(Btn(preBattle, "_startBtn"), 0f);
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "CoreGameScene", 1200));
		// both imps are caught: the first is a new unit, the second a 1-star duplicate for auto-sell
		foreach (CreepUnitData creep in CoreGameManager.Setup.StageData.CreepWaves[0].Creeps)
			creep.CaptureData = new[] { new CreepUnitCaptureData { UnitNum = 20, Chance = 1 } };
		Assert.True(EngineHost.RunUntil(() => Panel<StageEndPanel>().IsShowing, 60 * 300), "no stage end after " + Game.TurnNumber + " turns");
		Assert.True(Game.Team1CurHP > 0);
		Assert.True(EngineHost.RunUntil(() => Game.SubmitGameComplete, 300));
		Assert.Equal(coins + CoreGameManager.Earnings.CoinsEarned, Data.User.Currencies.Coins);
		Assert.Equal(2, CoreGameManager.Earnings.CapturedUnits.Count);

		// the reveal stops for the level up and the new unit, then shows the earnings
		Assert.True(EngineHost.RunUntil(() => Panel<UserLevelUpDialogPanel>().IsShowing, 600));
		Click(Btn(Panel<UserLevelUpDialogPanel>(), "_okBtn"));
		Assert.True(EngineHost.RunUntil(() => Panel<UnitDescriptionPanel>().IsShowing, 600));
		Click(Panel<UnitDescriptionPanel>().BackBtn, 5f);
		Assert.Equal("20", Text(Panel<StageEndPanel>(), "_expGainedTextmesh"));
		Click(Btn(Panel<StageEndPanel>(), "_okBtn"), 0f);
		TapThroughLoadingOverlay();
		PullUser();
		Assert.True(Data.User.Progression.StagesCleared["1-1-1"] > 1);
		Assert.Single(Data.User.Units, u => u.UnitNum == 20);

		// a first clear of 1-1-3 earns its gem reward (and the warden's kill gem)
		Data.User.Progression.StagesCleared["1-1-2"] = Data.User.Progression.StagesCleared["1-1-1"];
		Click(SolvaraMonoSingleton<AdventureMap>.Instance.FindNode(1, AdvMapNodeType.AdventureChapter, 1).UIItem, 2f);
		Click(((AdventurePanelStageScrollItem)Panel<AdventurePanel>().StageQuickScroll.ScrollListItemInstances[2]).StartSPBtn);
		Click(Btn(Panel<FriendListPanel>(), "_skipBtn"));
		Click(Btn(Panel<PreBattlePanel>(), "_startBtn"), 0f);
		Assert.True(EngineHost.RunUntil(() =>
		{
			if (SceneManager.GetActiveScene().name != "CoreGameScene") return false;
			WanJiaQiu unit = Game.CurActivePlayerUnit;
			if (unit != null && !unit.HasMadeMoveYet && SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput)
			{
				foreach (CreepUnit creep in Game.CreepUnits) unit.DealDamageToTargetInDmgObj(unit.CreateDamageObj(creep, creep.transform.position, 100000, DamageType.Strike));
				SolvaraMonoSingleton<CoreGameInputController>.Instance.ForceTurnOver();
			}
			return Panel<StageEndPanel>().IsShowing;
		}, 60 * 300));
		Assert.Equal("1-1-3", CoreGameManager.Setup.StageId);
		Assert.Equal(5 + 1, CoreGameManager.Earnings.GemsEarned);
	}

	[Fact]
	public void DefeatRevivesTheTeamForGemsUntilTheGemsRunOut()
	{
		StartStage();
		Defeat();
		Assert.Equal("5", Text(Panel<StageEndPanel>(), "_reviveCostTextmesh"));
		// a tap on the defeat screen's background does not speed up the battle that the revive resumes
		Btn(Panel<StageEndPanel>(), "_bgBtn").SimulateClick();
		Click(Btn(Panel<StageEndPanel>(), "_reviveBtn"), 2f);
		Assert.False(Panel<StageEndPanel>().IsShowing);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(Game.Team1MaxHP, Game.Team1CurHP);
		Assert.Equal(95, Data.User.Currencies.Gems);
		PullUser();
		Assert.Equal(95, Data.User.Currencies.Gems);

		// the next revive costs 10: with fewer gems the gem shop is offered instead
		Defeat();
		Assert.Equal("10", Text(Panel<StageEndPanel>(), "_reviveCostTextmesh"));
		Data.User.Currencies.Gems = 9;
		Click(Btn(Panel<StageEndPanel>(), "_reviveBtn"));
		Assert.Equal("You have insufficient gems. Do you wish to purchase some?", Panel<DialogPanel>().DialogBoxText.text);
		Click(Panel<DialogPanel>().OkBtn);
		Assert.True(Panel<ShopPanel>().IsShowing);
		Assert.Equal(0, Game.Team1CurHP);
	}

	/// <summary>The battle's state as a save keeps it: turn, wave, team HP, creeps' HP and attack cooldowns, units'
	/// special-skill cooldowns and places.</summary>
	static string BattleState()
	{
		return Game.TurnNumber + " " + Game.WaveNumber + " " + Game.Team1CurHP + "/" + Game.Team1MaxHP
			+ string.Concat(Game.CreepUnits.ConvertAll(c => c == null ? " -" : " creep " + c.CurHp + " cd " + string.Join(",", c.AttackSkillsCooldown)
				+ string.Concat(c.StatusControl.Statuses.ConvertAll(s => " " + s.Name + " by " + (s.Originator == null ? "-" : s.Originator.TeamIndex + "/" + s.Originator.UnitIdx)))))
			+ string.Concat(Game.Team1PlayerUnits.ConvertAll(u => u == null ? " -" : " unit " + u.SpecialSkillTurnsBeforeUsable + " at " + u.transform.localPosition));
	}

	[Fact]
	public void SavedBattleIsResumedAfterARestartWithTheSameState()
	{
		StartStage();
		CreepUnit imp = Game.CreepUnits[0];
		// the shot finishes one imp, which is captured
		imp.CurHp = 1;
		imp.AssignedCreepUnitData.CaptureData = new[] { new CreepUnitCaptureData { UnitNum = 20, Chance = 1 } };
		// the other imp's poison keeps its caster through the resume
		StatusTypeHelper.SetStatusOnTarget(Game.CreepUnits[1], StatusTypeEnum.Poison, Game.CurActivePlayerUnit, "Venom", 3);
		Shoot((imp.transform.position - Game.CurActivePlayerUnit.transform.position).normalized * 350f);
		Assert.True(EngineHost.RunUntil(() => Data.SaveGame != null && Data.SaveGame.TurnNum == 1, 1800));
		string state = BattleState();
		Assert.Contains(" cd 2", state);
		Assert.Contains(" Venom by 1/0", state);

		EngineHost.Reset(DataPath);
		Player.Start(DataPath, false);
		Assert.True(EngineHost.RunUntil(() => SolvaraMonoSingletonPanel<DialogPanel>.Reference != null && Panel<DialogPanel>().IsShowing && Panel<DialogPanel>().Title.text == "Resume", 2400));
		Click(Panel<DialogPanel>().OkBtn, 0f);
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "CoreGameScene" && Game.CurActivePlayerUnit != null, 1200));
		Assert.Equal(state, BattleState());
		Assert.Equal(1, Data.SaveGame.ResumeCount);

		// the capture is kept to the stage end and reaches the server
		Assert.Single(CoreGameManager.Earnings.CapturedUnits);
		CreepUnit last = Game.CreepUnits.Find(c => c != null);
		last.CurHp = 1;
		Shoot((last.transform.position - Game.CurActivePlayerUnit.transform.position).normalized * 350f);
		Assert.True(EngineHost.RunUntil(() => Panel<StageEndPanel>().IsShowing && Game.SubmitGameComplete, 1800));

		// the won battle is cleared on the disk (written off the main thread, so waited for): a restart right
		// after it, with no pause, offers no resume and goes on to the main menu
		string saveFile = Path.Combine(DataPath, "gameData.dat");
		EngineHost.RunUntil(() => { try { return EncryptedFileStream.Read(saveFile).Contains("\"SaveGame\":null"); } catch (Exception) { return false; } }, 600);
		EngineHost.Reset(DataPath);
		Player.Start(DataPath, false);
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenuScene", 2400), "no main menu");
		PullUser();
		Assert.Single(Data.User.Units, u => u.UnitNum == 20);
	}

	[Fact]
	public void Stage121PlaysItsCutsceneBeforeTheBattleStarts()
	{
		Click(Btn(OpenPreBattle(2, 1, false), "_startBtn"), 0f);
		Assert.True(EngineHost.RunUntil(() => SolvaraMonoSingletonPanel<CutscenesPanel>.Reference != null && CutscenesPanel.Instance.IsShowing, 1800));
		Assert.Equal("1-2-1", CoreGameManager.Setup.StageId);
		EngineHost.RunSeconds(5f);
		Assert.Equal("Ross", CutscenesPanel.Instance.TitleTextMesh.text);
		Assert.StartsWith("Hey! What are you doing here?", CutscenesPanel.Instance.ContentTextMesh.text);
		Assert.True(Game.HoldStageStart);
		Tap();
		EngineHost.RunSeconds(5f);
		Assert.Equal("Bob", CutscenesPanel.Instance.TitleTextMesh.text);
		Tap();
		Assert.True(EngineHost.RunUntil(() => Game.CurActivePlayerUnit != null && !Game.CurActivePlayerUnit.HasMadeMoveYet, 1200), "no first turn");
		Assert.False(CutscenesPanel.Instance.IsShowing);
		Assert.Null(CoreGameCutscenesManager.StageId);
	}

	[Fact]
	public void FirstBattleTutorialRunsTheDemoStageAndTalksThePlayerThroughIt()
	{
		Player.Start(DataPath, false);
		Assert.True(EngineHost.RunUntil(() => Player.Find("LanguagePanel(Clone)/ConfirmBtn") != null, 600));
		Player.Run("click LanguagePanel(Clone)/ConfirmBtn");
		Assert.True(EngineHost.RunUntil(() => Player.Find("PreLoadSceneManager/StartGameBtn") != null, 900));
		Player.Run("click PreLoadSceneManager/StartGameBtn");
		Assert.True(EngineHost.RunUntil(() => SolvaraMonoSingletonPanel<CoreGameTutorialPanel2>.Reference != null && Panel<CoreGameTutorialPanel2>().IsShowing, 1200));
		Assert.True(CoreGameTutorialManager.RunDemoGame);
		Assert.Equal(Resources.Load<PresetStageSO>("presetStages/DemoStage").StageData.Id, CoreGameManager.Setup.StageId);
		CoreGameTutorialPanel2 tutorial = Panel<CoreGameTutorialPanel2>();
		Assert.True(EngineHost.RunUntil(() => Text(tutorial, "_contentTextMesh") == "OOH! Look Bob, a new Battler is here!", 600));
		Assert.False(SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput);
		EngineHost.RunSeconds(1f);
		Click(Btn(tutorial, "_fullscreenBtn"), 5f);
		Assert.StartsWith("Hi, my name's", Text(tutorial, "_contentTextMesh"));
	}

	[Fact]
	public void InBattleMenuTogglesSoundTurnsOnTheAutoBattleAIAndQuits()
	{
		StartStage();
		Player.Run("click MenuBtn");
		CoreGameMenuPanel menu = Panel<CoreGameMenuPanel>();
		EngineHost.RunSeconds(1f);
		Assert.Equal("Meadow Path", Text(menu, "_chapterTextMesh"));
		Assert.Equal("Wave 1/1", Text(menu, "_waveTextMesh"));
		Click(Btn(menu, "_soundToggleBtn"));
		Click(Btn(menu, "_bgmToggleBtn"));
		Assert.False(Data.UserPref.SoundOn || Data.UserPref.BGMOn || tk2dUIAudioManager.Instance.BgmOn);

		// auto battle is refused on a stage never cleared; once it was, the AI takes over the turn
		Click(Btn(menu, "_autoBattleBtn"));
		Click(Btn(Panel<AutoBattlePanel>(), "_autoBattleBtn"));
		Assert.Equal("You have to clear this stage once before Auto Battle is allowed.", Panel<DialogPanel>().DialogBoxText.text);
		Click(Panel<DialogPanel>().OkBtn);
		Data.User.Progression.StagesCleared["1-1-1"] = 1;
		Click(Btn(Panel<AutoBattlePanel>(), "_autoBattleBtn"));
		Click(Btn(Panel<AutoBattlePanel>(), "_autoReplayBtn"));
		Click(Panel<AutoBattlePanel>().BackBtn, 0f);
		Assert.True(EngineHost.RunUntil(() => Game.CurActivePlayerUnit.HasMadeMoveYet, 300), "the AI did not shoot");

		menu.AnimateIn();
		Click(Btn(menu, "_quitBtn"));
		Assert.Equal("Quit?", Panel<DialogPanel>().Title.text);
		var log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try
		{
			Click(Panel<DialogPanel>().OkBtn, 0f);
			TapThroughLoadingOverlay();
			EngineHost.RunSeconds(3f);
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Contains("Single Player: Incomplete Game", log.ToString());
		// the battle's AI jobs end with its scene
		Assert.DoesNotContain("Exception", log.ToString());
		Assert.Null(GameObject.Find("StageEndPanel(Clone)"));
	}

	[Fact]
	public void StatsOverTheLimitAreReportedToTheServer()
	{
		// the unit's attack edited in memory, past the 1000 the check allows
		StartStage(false, () => Data.User.Units[0].AtkBless = 5000);
		Assert.True(CoreGameManager.Setup.Check);
		Assert.True(EngineHost.RunUntil(() => Data.User.Rainbow.Contains(ObscuredUnitChange.atk), 60));
		EngineHost.RunSeconds(1f);
		Data.User.Rainbow.Clear();
		PullUser();
		Assert.Equal(new[] { ObscuredUnitChange.atk }, Data.User.Rainbow);
	}

	[Fact]
	public void ArenaOpponentAIPlaysItsTurnsAndTheResultReachesTheServer()
	{
		EnterMainMenu(true);
		Click(GameObject.Find("AdventureMap/World0/Node/ArenaNode").GetComponent<tk2dUIItem>(), 2f);
		Click(Panel<ArenaPanel>().GetComponentInChildren<ArenaPanelBattlerScrollItem>().BattleBtn);
		Click(Btn(Panel<PreBattlePanel>(), "_startBtn"), 0f);
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "CoreGameScene", 1200));
		Assert.Equal(GameModeEnum.Arena, CoreGameManager.Setup.GameMode);

		// the player shoots, then the opponent's AI aims and shoots for team 2
		Shoot(new Vector2(0f, 350f));
		Assert.True(EngineHost.RunUntil(() => Game.CurActiveTeamIdx == 2 && Game.CurActivePlayerUnit != null, 1800));
		WanJiaQiu opponent = Game.CurActivePlayerUnit;
		Assert.False(SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput);
		Assert.True(EngineHost.RunUntil(() => opponent.HasMadeMoveYet, 1200), "the opponent's AI did not shoot");

		// its strike finishes the player's team: the loss is shown and reported
		Game.Team1CurHP = 0;
		Assert.True(EngineHost.RunUntil(() => Panel<PvpEndPanel>().IsShowing && Game.SubmitGameComplete, 1200));
		Assert.Equal(990, SolvaraMonoSingleton<ArenaService>.Instance.MyRating);
		Assert.True(EngineHost.RunUntil(() => Panel<PvpEndPanel>().transform.Find("_okBtn").gameObject.activeSelf, 1200));
		Click(Btn(Panel<PvpEndPanel>(), "_okBtn"), 0f);
		TapThroughLoadingOverlay();
		Assert.True(EngineHost.RunUntil(() => Panel<ArenaPanel>().IsShowing, 300));
	}
}
