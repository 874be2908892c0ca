/*
 * Shows one chapter's stage list. AnimateIn finds the world and chapter from the user's last
 * visited node. Refresh then picks the stage array for SelectedDifficulty and sizes the quick
 * scroll, whose update callback fills each visible row. The buttons are wired only on the first
 * AnimateIn, so repeated openings never stack handlers. Starting a stage first writes the world,
 * chapter and stage onto the pre-battle panel singleton and then opens the next panel.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// The stages of the chapter whose map node the player arrived at (the node saved as last visited),
/// at the selected difficulty. A stage starts through the ally selection (single player) or the
/// pre-battle panel (co-op host). A limited-time chapter shows its time left and, once over, a
/// reset for gems.
/// </summary>
public class AdventurePanel : NonStackablePanel<AdventurePanel>
{
	public tk2dUIQuickScrollableArea StageQuickScroll;

	[SerializeField]
	private TextMeshPro _chapterNameTextMesh;
	/// <summary>
	/// One per difficulty, normal first; only the levels the chapter has are shown.
	/// </summary>
	[SerializeField]
	private tk2dUIItem[] _difficultyBtns;
	[SerializeField]
	private GameObject _limitedTimeNode;
	[SerializeField]
	private TextMeshPro _limitedTimeTextMesh;
	[SerializeField]
	private tk2dUIItem _resetLimitedTimeBtn;

	private bool _isInitialised;
	private WorldData _worldData;
	private ChapterData _chapterData;
	/// <summary>
	/// Starts empty rather than null, so the row callback's length check holds even before the
	/// first Refresh.
	/// </summary>
	private StageData[] _stages = new StageData[0];
	/// <summary>
	/// Set in Refresh and read for every row, so an expired limited-time chapter locks all of its
	/// stages.
	/// </summary>
	private bool _isLimitedTimeOver;

	/// <summary>
	/// 0 is normal; 1 to 3 use the chapter's StagesD2 to StagesD4.
	/// </summary>
	public int SelectedDifficulty { get; private set; }

	public override void AnimateIn(float offset = 0)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;
			_backBtn.OnClick += () => SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
			_resetLimitedTimeBtn.OnClick += HandleResetLimitedTimeBtnOnClick;

			StageQuickScroll.Initialise();
			StageQuickScroll.OnUpdateScrollItem += HandleOnUpdateStageScrollItem;
			for (int i = 0; i < StageQuickScroll.ScrollListItemInstances.Length; i++)
			{
				// The scrollItem declared inside the loop gives each lambda its own row instance;
				// the stage itself is read from AttachedStage at click time, because rows are
				// reused as the list scrolls.
				var scrollItem = StageQuickScroll.ScrollListItemInstances[i] as AdventurePanelStageScrollItem;
				scrollItem.StartSPBtn.OnClick += () => HandleStartSPBtnOnClick(scrollItem);
				scrollItem.StartCoOpBtn.OnClick += () => HandleStartCoOpBtnOnClick(scrollItem);
			}
			for (int i = 0; i < _difficultyBtns.Length; i++)
			{
				// A for loop's i is shared by all closures, so without this copy every difficulty
				// button would set the value i has after the loop ends.
				int difficulty = i;
				_difficultyBtns[i].OnClick += () =>
				{
					SelectedDifficulty = difficulty;
					// Jumps back to the top without raising scroll events, so the new difficulty's
					// list starts at its first stage.
					StageQuickScroll.ScrollableArea.SetScrollPercentWithoutEvent(0f);
					Refresh();
				};
			}
		}

		var userPref = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref;
		if (userPref.LastVisitedNodeType == AdvMapNodeType.Events)
		{
			// The events node shows the first event chapter that is open now.
			_worldData = System.Array.Find(SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds, x => x.Type == WorldTypeEnum.Event);
			// The null check skips the search when there is no event world. With no event world or
			// no open chapter, _chapterData stays null and the dialog below takes over.
			_chapterData = _worldData == null ? null : System.Array.Find(_worldData.Chapters, StageDataUtility.IsChapterCycleOpen);
		}
		else
		{
			_worldData = SolvaraMonoSingleton<WorldDataService>.Instance.GetLocalWorldData(userPref.LastVisitedWorld);
			_chapterData = SolvaraMonoSingleton<WorldDataService>.Instance.GetLocalChapterData(userPref.LastVisitedWorld, userPref.LastVisitedNodeIdx);
		}

		// Returning here skips Refresh, which would dereference _chapterData.
		if (_chapterData == null)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Adventure", "There is nothing to explore here yet.", "Ok", null, true, false);
			SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
			return;
		}

		// A difficulty kept from an earlier chapter may be too high for this one. For example,
		// DifficultyLvls 1 with SelectedDifficulty 2 falls back to 0.
		if (SelectedDifficulty > _chapterData.DifficultyLvls)
		{
			SelectedDifficulty = 0;
		}
		Refresh();
	}

	private void Refresh()
	{
		_chapterNameTextMesh.text = _chapterData.Name;
		for (int i = 0; i < _difficultyBtns.Length; i++)
		{
			// With DifficultyLvls 2, buttons 0 to 2 show and button 3 hides. With 0, every button
			// hides and only normal is playable.
			_difficultyBtns[i].gameObject.SetActive(_chapterData.DifficultyLvls > 0 && i <= _chapterData.DifficultyLvls);
		}

		StageData[][] stagesByDifficulty = { _chapterData.Stages, _chapterData.StagesD2, _chapterData.StagesD3, _chapterData.StagesD4 };
		// SelectedDifficulty indexes this four-slot array, so it must stay within 0 to 3. A null
		// array for that difficulty becomes an empty list.
		_stages = stagesByDifficulty[SelectedDifficulty] ?? new StageData[0];

		// Cleared first, so a chapter without a time limit never keeps the locked state left by an
		// earlier one.
		_isLimitedTimeOver = false;
		_limitedTimeNode.SetActive(_chapterData.IsLimitedTime);
		if (_chapterData.IsLimitedTime)
		{
			bool isStarted;
			int secondsLeft;
			StageDataUtility.ProcessTimeLimitedEvent(_worldData, _chapterData, out isStarted, out _isLimitedTimeOver, out secondsLeft);
			_limitedTimeTextMesh.text = _isLimitedTimeOver ? "Time's up!" : "Time left: " + Utility.SecondsToString(secondsLeft, true);
			_resetLimitedTimeBtn.gameObject.SetActive(_isLimitedTimeOver);
		}

		StageQuickScroll.SetContentLength(_stages.Length);
		StageQuickScroll.RefreshContent(true);
	}

	private void HandleOnUpdateStageScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItemBase)
	{
		// The quick scroll can ask for rows past the stage count, for example five instances for
		// three stages, and those rows are hidden.
		if (rowIdx >= _stages.Length)
		{
			scrollItemBase.gameObject.SetActive(false);
			return;
		}

		var scrollItem = scrollItemBase as AdventurePanelStageScrollItem;
		StageData stage = _stages[rowIdx];
		scrollItem.gameObject.SetActive(true);
		scrollItem.AttachedStage = stage;
		scrollItem.NameTextMesh.text = stage.Name;
		scrollItem.StaminaTextMesh.text = stage.StaminaReq.ToString();

		bool isUnlocked = !_isLimitedTimeOver && stage.HasPreReqForStage(SelectedDifficulty);
		// Cleared needs both the stage's entry in the user's cleared map and the utility's check
		// against the chapter's creation timestamp at this difficulty.
		bool isCleared = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(stage.Id)
			&& StageDataUtility.IsStageCleared(stage, _chapterData.CreationTimestamp, SelectedDifficulty);
		scrollItem.ClearedGO.SetActive(isCleared);
		scrollItem.LockedGO.SetActive(!isUnlocked);
		scrollItem.StartSPBtn.gameObject.SetActive(isUnlocked);
		scrollItem.StartCoOpBtn.gameObject.SetActive(isUnlocked);
	}

	/// <summary>
	/// The pre-battle panel reads these fields when it opens, so both start handlers call this
	/// before any panel animates in.
	/// </summary>
	private void SetPreBattleStage(AdventurePanelStageScrollItem scrollItem, PreBattlePanel.State state)
	{
		SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.PanelState = state;
		SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.WorldData = _worldData;
		SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.ChapterData = _chapterData;
		SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StageData = scrollItem.AttachedStage;
	}

	/// <summary>
	/// Single player goes through the ally selection, which then opens the pre-battle panel.
	/// </summary>
	private void HandleStartSPBtnOnClick(AdventurePanelStageScrollItem scrollItem)
	{
		SetPreBattleStage(scrollItem, PreBattlePanel.State.SelectingTeam);
		SolvaraMonoSingletonPanel<FriendListPanel>.Instance.Mode = FriendListPanel.DisplayTypeEnum.SelectFriendForBattle;
		SolvaraMonoSingletonPanel<FriendListPanel>.Instance.AnimateIn();
	}

	/// <summary>
	/// A co-op host brings no ally; the other players fill the party.
	/// </summary>
	private void HandleStartCoOpBtnOnClick(AdventurePanelStageScrollItem scrollItem)
	{
		SetPreBattleStage(scrollItem, PreBattlePanel.State.SelectingCoOpTeam);
		SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.FriendToBring = null;
		SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.AnimateIn();
	}

	private void HandleResetLimitedTimeBtnOnClick()
	{
		// When the player has fewer gems than the reset cost, only a dialog shows and no request
		// is sent.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems < _chapterData.LimitedDurationResetCost)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Adventure", "Not enough gems!", "Ok", null, true, false);
			return;
		}

		SolvaraMonoSingleton<UserDataService>.Instance.ResetChapterLimitedDuration(_worldData.Id, _chapterData.Id, (success) =>
		{
			// The reply can arrive after the panel has closed, so Refresh runs only on success
			// while it is still showing.
			if (success && _isShowing)
				Refresh();
		});
	}
}
