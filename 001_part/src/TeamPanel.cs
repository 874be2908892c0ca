using UnityEngine;

/// <summary>
/// The player's teams side by side in a horizontal scroll area. Tapping a slot picks its unit from
/// the units inventory, which calls ChangeCurModifyingSlotToUnit; every change is saved to the
/// server, and the team shown when the panel closes becomes the active team.
/// </summary>
public class TeamPanel : NonStackablePanel<TeamPanel>
{
	public tk2dUIScrollableArea ScrollableArea;

	[SerializeField]
	private TeamPanelScrollItem _teamScrollItemTemplate;
	[SerializeField]
	private float _teamScrollItemXSpacing = 1080f;
	[SerializeField]
	private tk2dUIItem _teamLeftBtn;
	[SerializeField]
	private tk2dUIItem _teamRightBtn;

	private TeamPanelScrollItem[] _scrollItems;
	private int _curModifyingSlot;
	private bool _isInitialised;

	/// <summary>
	/// One item per team; item 0 is the template.
	/// </summary>
	public TeamPanelScrollItem[] ScrollItems
	{
		get { return _scrollItems; }
	}

	public int CurTeamModifying { get; private set; }

	/// <summary>
	/// The team the scroll area is centred on.
	/// </summary>
	public int CurTeamShown
	{
		get { return Mathf.RoundToInt(ScrollableArea.Value * (GameGlobals.NumTeamsTotal - 1)); }
	}

	/// <summary>
	/// Cost of the team being modified without the slot being modified, so a unit fits when its
	/// cost plus this stays within the cost limit.
	/// </summary>
	public int CurModifyingTeamCost
	{
		get
		{
			int cost = 0;
			UserUnitData[] team = SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(CurTeamModifying);
			for (int i = 0; i < team.Length; i++)
			{
				if (team[i] != null && i != _curModifyingSlot)
					cost += SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(team[i].UnitNum).Cost;
			}
			return cost;
		}
	}

	public override void AnimateIn(float offset = 0)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;
			_backBtn.OnClick += () => SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn();
			_teamLeftBtn.OnClick += () => ScrollToTeam(CurTeamShown - 1);
			_teamRightBtn.OnClick += () => ScrollToTeam(CurTeamShown + 1);

			_scrollItems = new TeamPanelScrollItem[GameGlobals.NumTeamsTotal];
			_scrollItems[0] = _teamScrollItemTemplate;
			for (int i = 1; i < _scrollItems.Length; i++)
			{
				_scrollItems[i] = (TeamPanelScrollItem)Instantiate(_teamScrollItemTemplate);
				_scrollItems[i].transform.parent = _teamScrollItemTemplate.transform.parent;
				_scrollItems[i].transform.localPosition = _teamScrollItemTemplate.transform.localPosition + new Vector3(i * _teamScrollItemXSpacing, 0f, 0f);
			}
			for (int i = 0; i < _scrollItems.Length; i++)
			{
				for (int slot = 0; slot < _scrollItems[i].UnitIcons.Length; slot++)
				{
					int teamIdx = i, slotIdx = slot;
					_scrollItems[i].UnitIcons[slot].Btn.OnClick += () => HandleUnitIconOnClick(teamIdx, slotIdx);
				}
			}

			ScrollableArea.ContentLength = GameGlobals.NumTeamsTotal * _teamScrollItemXSpacing;
			ScrollableArea.VisibleAreaLength = _teamScrollItemXSpacing;
			ScrollToTeam(SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex);
		}

		for (int i = 0; i < _scrollItems.Length; i++)
		{
			_scrollItems[i].SetDisplayUnitCount(GameGlobals.MaxCharsPerTeam);
			_scrollItems[i].SetDisplayTeam(i);
		}
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HighlightBtn(MainMenuBtmBar.Buttons.Units);
	}

	public override void AnimateOut(bool setInactiveAfterAnimateOut = true)
	{
		UserData user = SolvaraMonoSingleton<PersistentDataController>.Instance.User;
		if (_isShowing && user.ActiveTeamIndex != CurTeamShown)
		{
			user.ActiveTeamIndex = CurTeamShown;
			SolvaraMonoSingleton<UserUnitDataService>.Instance.UpdateTeamSetup();
		}
		base.AnimateOut(setInactiveAfterAnimateOut);
	}

	/// <summary>
	/// Puts unit, or nothing for null, into the slot being modified and saves the teams.
	/// </summary>
	public void ChangeCurModifyingSlotToUnit(UserUnitData unit)
	{
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData[CurTeamModifying][_curModifyingSlot] = unit == null ? null : unit.MongoId;
		SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
		SolvaraMonoSingleton<UserUnitDataService>.Instance.UpdateTeamSetup();
	}

	private void ScrollToTeam(int teamIdx)
	{
		teamIdx = Mathf.Clamp(teamIdx, 0, GameGlobals.NumTeamsTotal - 1);
		ScrollableArea.Value = (float)teamIdx / (GameGlobals.NumTeamsTotal - 1);
	}

	private void HandleUnitIconOnClick(int teamIdx, int slotIdx)
	{
		CurTeamModifying = teamIdx;
		_curModifyingSlot = slotIdx;
		SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode = UnitsInventoryPanel.ModeEnum.SelectTeamMember;
		SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateIn();
	}
}
