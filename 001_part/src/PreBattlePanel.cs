/*
 * Lets the player pick one of their teams before a battle and starts it. AnimateIn wires the
 * buttons once, sets the title and shows the user's active team, and the arrows step through the
 * teams within range. Start checks in turn for an empty team, arena tickets and stamina, saves the
 * chosen team as active, and then either hands over to the co-op room or opens the transition
 * overlay with scene changes blocked and asks the server to start. The completion handlers build a
 * CoreGameSetup and release the overlay; a failure closes it and shows an error. _curTeamShown and
 * the properties the caller sets are shared by all these steps.
 */
using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Last step before a battle: the player picks one of their teams and starts. A single-player
/// stage starts on the server and loads the battle with the ally brought; an arena battle starts
/// against ArenaOpponent; a co-op host hands the team to the co-op room. The caller sets the
/// state and the stage, opponent or ally before AnimateIn.
/// </summary>
public class PreBattlePanel : NonStackablePanel<PreBattlePanel>
{
	/// <summary>
	/// Only SelectingTeam shows stamina cost together with the ally slot and the auto-battle
	/// button; arena hides the stamina cost.
	/// </summary>
	public enum State
	{
		SelectingTeam,
		SelectingCoOpTeam,
		SelectingArenaTeam
	}

	[SerializeField]
	private TextMeshPro _titleTextMesh;
	[SerializeField]
	private TextMeshPro _staminaTextMesh;
	/// <summary>
	/// Four team slots and a fifth for the ally.
	/// </summary>
	[SerializeField]
	private TeamPanelScrollItem _teamScrollItem;
	[SerializeField]
	private tk2dUIItem _teamLeftBtn;
	[SerializeField]
	private tk2dUIItem _teamRightBtn;
	[SerializeField]
	private tk2dUIItem _startBtn;
	[SerializeField]
	private tk2dUIItem _autoBattleBtn;
	[SerializeField]
	private AudioClip _startBattleSfx;

	/// <summary>
	/// The panel is shown many times, but the click handlers must be added only once or each click
	/// would run them repeatedly.
	/// </summary>
	private bool _isInitialised;
	/// <summary>
	/// Always within 0 to NumTeamsTotal - 1, kept so by ShowTeam.
	/// </summary>
	private int _curTeamShown;

	public State PanelState { get; set; }
	public WorldData WorldData { get; set; }
	public ChapterData ChapterData { get; set; }
	public StageData StageData { get; set; }
	public ArenaOpponentData ArenaOpponent { get; set; }
	/// <summary>
	/// Null means no ally is brought, and the team then has no fifth unit.
	/// </summary>
	public FriendData FriendToBring { get; set; }
	public bool IsFriendToBringStranger { get; set; }

	public Transform StartBtn
	{
		get { return _startBtn.transform; }
	}

	/// <summary>
	/// The four slots of the team shown, empty ones null.
	/// </summary>
	public UserUnitData[] UserTeam
	{
		get { return SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(_curTeamShown); }
	}

	public override void AnimateIn(float offset = 0)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;
			_backBtn.OnClick += HandleBackBtnOnClick;
			_startBtn.OnClick += HandleStartBtnOnClick;
			_autoBattleBtn.OnClick += () => SolvaraMonoSingletonPanel<AutoBattlePanel>.Instance.AnimateIn();
			_teamLeftBtn.OnClick += () => ShowTeam(_curTeamShown - 1);
			_teamRightBtn.OnClick += () => ShowTeam(_curTeamShown + 1);
		}

		// In the arena the stamina text is left as it was, since it is hidden just below.
		if (PanelState == State.SelectingArenaTeam)
		{
			_titleTextMesh.text = "VS " + ArenaOpponent.Name;
		}
		else
		{
			// Chapter names may hold line breaks; they are flattened so the title stays two lines,
			// chapter over stage.
			_titleTextMesh.text = ChapterData.Name.Replace('\n', ' ') + "\n" + StageData.Name;
			_staminaTextMesh.text = StageData.StaminaReq.ToString();
		}
		_staminaTextMesh.gameObject.SetActive(PanelState != State.SelectingArenaTeam);
		_autoBattleBtn.gameObject.SetActive(PanelState == State.SelectingTeam);

		// Each time the panel opens it starts on the user's active team, not the one last browsed.
		ShowTeam(SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex);
	}

	private void ShowTeam(int teamIdx)
	{
		// With 5 teams, a step left from team 0 asks for -1, which clamps to 0, and the left arrow
		// stays hidden.
		_curTeamShown = Mathf.Clamp(teamIdx, 0, GameGlobals.NumTeamsTotal - 1);
		_teamLeftBtn.gameObject.SetActive(_curTeamShown > 0);
		_teamRightBtn.gameObject.SetActive(_curTeamShown < GameGlobals.NumTeamsTotal - 1);

		// Only a single-player stage has the ally slot.
		_teamScrollItem.SetDisplayUnitCount(PanelState == State.SelectingTeam ? GameGlobals.MaxCharsPerSquad : GameGlobals.MaxCharsPerTeam);
		// The display is set by team index and then with the units actually taken, which include
		// the ally when one is brought.
		_teamScrollItem.SetDisplayTeam(_curTeamShown);
		_teamScrollItem.SetDisplayTeam(GetStartingUnits());
	}

	/// <summary>
	/// The team followed by the ally's leader unit when one is brought.
	/// </summary>
	private UserUnitData[] GetStartingUnits()
	{
		UserUnitData[] team = UserTeam;
		if (PanelState != State.SelectingTeam || FriendToBring == null)
			return team;

		// Array.Resize makes a new array for the local variable, so the user's stored team is left
		// unchanged.
		Array.Resize(ref team, team.Length + 1);
		team[team.Length - 1] = FriendToBring.LeaderUnit;
		return team;
	}

	private void HandleBackBtnOnClick()
	{
		if (PanelState == State.SelectingArenaTeam)
			SolvaraMonoSingletonPanel<ArenaPanel>.Instance.AnimateIn();
		else if (PanelState == State.SelectingCoOpTeam)
			SolvaraMonoSingletonPanel<AdventurePanel>.Instance.AnimateIn();
		else
			SolvaraMonoSingletonPanel<FriendListPanel>.Instance.AnimateIn();
	}

	private void HandleStartBtnOnClick()
	{
		UserData user = SolvaraMonoSingleton<PersistentDataController>.Instance.User;
		// All four slots empty; the ally alone cannot start a battle.
		if (Array.TrueForAll(UserTeam, x => x == null))
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle", "Bring some units along to battle!", "Ok", null, true, false);
			return;
		}

		// With no tickets left the shop's ticket purchase opens instead of the battle.
		if (PanelState == State.SelectingArenaTeam && user.Currencies.ArenaTickets <= 0)
		{
			SolvaraMonoSingletonPanel<ShopPanel>.Instance.HandleBuyArenaTixOnClick();
			return;
		}

		if (PanelState != State.SelectingArenaTeam && StageData.StaminaReq > user.Currencies.Stamina)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle", "Not enough stamina...\nDo you wish to restore it?", "Ok", "Cancel", true, true);
			// OK leads to the shop's main page, where stamina can be restored.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleRestoreStaminaOkBtnOnClick;
			return;
		}

		// The team fought with becomes the active team, which the server reads for the stage.
		if (user.ActiveTeamIndex != _curTeamShown)
		{
			user.ActiveTeamIndex = _curTeamShown;
			SolvaraMonoSingleton<UserUnitDataService>.Instance.UpdateTeamSetup();
		}

		// The co-op host stops here, before any overlay or server call; the co-op room takes over
		// from the saved team.
		if (PanelState == State.SelectingCoOpTeam)
		{
			SolvaraMonoSingletonPanel<CoOpPanel>.Instance.IsHost = true;
			SolvaraMonoSingletonPanel<CoOpPanel>.Instance.HandleHostFinishPrebattleSelection();
			return;
		}

		tk2dUIAudioManager.Instance.Play(_startBattleSfx);
		// Scene loading waits for the server's answer; on an error the overlay closes again.
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "CoreGameScene";
		// Blocked until a completion handler sets it back in LoadBattle.
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = false;
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateIn(0f);

		if (PanelState == State.SelectingArenaTeam)
			SolvaraMonoSingleton<ArenaService>.Instance.StartArenaGame(ArenaOpponent, UserTeam, HandleOnStartArenaGameComplete);
		else
			SolvaraMonoSingleton<UserDataService>.Instance.StartSinglePlayerGame(WorldData, ChapterData, StageData, FriendToBring, HandleOnStartSinglePlayerGameComplete);
	}

	private void HandleRestoreStaminaOkBtnOnClick()
	{
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Main);
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn();
	}

	private void HandleOnStartSinglePlayerGameComplete(bool success, UserDataService.StartGameReturnData returnData)
	{
		if (!success)
		{
			HandleStartGameFailed();
			return;
		}

		// GetStartingUnits adds the ally, so with one brought team one holds five units.
		CoreGameSetup setup = NewSetup(GameModeEnum.Story, returnData.RandomSeed, returnData.GameInstanceId, GetStartingUnits());
		setup.WorldId = WorldData.Id;
		setup.ChapterId = ChapterData.Id;
		setup.StageId = StageData.Id;
		setup.ChapterName = ChapterData.Name.Replace("\n", " ");
		setup.ChapterCreationTimestamp = ChapterData.CreationTimestamp;
		// The server's copy of the stage carries the creep waves.
		setup.StageData = returnData.StageData ?? StageData;
		setup.WorldType = WorldData.Type;
		// The difficulty is read from the adventure panel, not from this panel's own properties.
		setup.Difficulty = SolvaraMonoSingletonPanel<AdventurePanel>.Instance.SelectedDifficulty;
		setup.FriendBrought = FriendToBring;
		setup.IsFriendBroughtStranger = IsFriendToBringStranger;
		LoadBattle(setup);
	}

	private void HandleOnStartArenaGameComplete(bool success)
	{
		if (!success)
		{
			HandleStartGameFailed();
			return;
		}

		ArenaService.ArenaGameData game = SolvaraMonoSingleton<ArenaService>.Instance.CurArenaGame;
		CoreGameSetup setup = NewSetup(GameModeEnum.Arena, game.RandomSeed, game.GameInstanceId, UserTeam);
		setup.Team2StartingUnits = ArenaOpponent.ArenaDefenseTeam;
		// One player index per opponent unit, all left at 0.
		setup.Team2UnitsPlayerIdx = new int[setup.Team2StartingUnits.Length];
		setup.OpponentName = ArenaOpponent.Name;
		setup.OpponentLevel = ArenaOpponent.CalculateCurLvl();
		setup.OpponentLeague = ArenaOpponent.League;
		setup.OpponentRating = ArenaOpponent.Rating;
		// Back from the battle, the arena is shown again.
		MainMenuManager.ACTION_ON_LOADSCENE = () => SolvaraMonoSingletonPanel<ArenaPanel>.Instance.AnimateIn();
		LoadBattle(setup);
	}

	/// <summary>
	/// Every unit of team one gets player index 0, matching PlayerIdx 0 for the local player.
	/// </summary>
	private static CoreGameSetup NewSetup(GameModeEnum gameMode, int randomSeed, string gameInstanceId, UserUnitData[] team)
	{
		CoreGameSetup setup = new CoreGameSetup();
		setup.GameMode = gameMode;
		setup.RandomSeed = randomSeed;
		setup.GameInstanceId = gameInstanceId;
		setup.Team1StartingUnits = team;
		setup.Team1UnitsPlayerIdx = new int[team.Length];
		setup.TeamIdx = 1;
		setup.PlayerIdx = 0;
		return setup;
	}

	/// <summary>
	/// The setup goes into static fields so it outlives the scene change; allowing the change lets
	/// the overlay opened in HandleStartBtnOnClick load the battle scene.
	/// </summary>
	private void LoadBattle(CoreGameSetup setup)
	{
		CoreGameManager.IsLoadingSavedGame = false;
		CoreGameManager.Setup = setup;
		tk2dUIAudioManager.Instance.FadeBgm(1f);
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = true;
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowPause = false;
	}

	/// <summary>
	/// The overlay was opened before the server call, so it must be closed again here or the menu
	/// would stay covered.
	/// </summary>
	private void HandleStartGameFailed()
	{
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateOut(true);
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "An error has occured. Please try again.", "Ok", null, true, false);
	}
}
