/*
 * Shows a scrollable hall-of-fame list with three tabs for Arena, Battle Tower and Co-Op rankings.
 * AnimateIn wires the buttons and the scroll rows once, then calls SetTab. SetTab asks
 * HandleLoadIfReady to show the active tab's list; if it cannot, SetTab shows a spinner and
 * requests the list from the matching service, and the request's callback tries HandleLoadIfReady
 * again. HandleLoadIfReady animates the panel in, highlights the tab, sets the title and refreshes
 * the scroll, which calls HandleOnUpdateScrollItem to fill each row from the active tab's list.
 * Clicking a row opens ArenaRankedUserDetailPanel with that player's team.
 */
#region

using System;
using System.Linq;
using UnityEngine;

#endregion

public class ArenaHallOfFamePanel : NonStackablePanel<ArenaHallOfFamePanel>
{
    #region Delegates

    #endregion

    #region Fields

    /// <summary>
    /// AnimateIn and HandleOnUpdateScrollItem cast every entry of ScrollListItemInstances to
    /// ArenaHallOfFamePanelScrollItem, so each row instance must be of that type or the cast
    /// throws.
    /// </summary>
    [SerializeField] tk2dUIQuickScrollableArea _quickScroll;
    [SerializeField] tk2dSlicedSprite _backgroundFrame;
    [SerializeField] Transform _btmMaskTransform;
    [SerializeField] TMPro.TextMeshPro _titleTextMesh;
    /// <summary>
    /// Each tab button has a child tk2dSlicedSprite that HandleLoadIfReady switches between the
    /// selected and deselected tab sprites.
    /// </summary>
    [SerializeField] tk2dUIItem _arenaTabBtn;
    [SerializeField] tk2dUIItem _battleTowerTabBtn;
    [SerializeField] tk2dUIItem _coOpTabBtn;

    /// <summary>
    /// Ensures the handlers are attached only once. Without this guard, every reopen would add
    /// another set of handlers, and one click would run SetTab or AnimateOut several times.
    /// </summary>
    bool _isInitialised = false;
    /// <summary>
    /// Kept across reopenings, so the panel returns to the tab that was last shown. It is set to
    /// Arena only on the first AnimateIn.
    /// </summary>
    HallOfFameTabs _activeTab;
    /// <summary>
    /// Holds the ServerTimestamp from the last Battle Tower callback. It starts at 0, so the
    /// freshness check passes on first use only while ServerTimestamp is at most 60.
    /// </summary>
    int _lastBattleTowerRankingPull = 0;
    /// <summary>
    /// Holds the ServerTimestamp from the last Co-Op callback. It follows the same 60-unit
    /// freshness rule as the Battle Tower field.
    /// </summary>
    int _lastCoOpRankingPull = 0;
    #endregion

    #region Properties

    #endregion

    #region Methods

    /// <summary>
    /// The offset argument is ignored. The base panel is animated in only from SetTab or
    /// HandleLoadIfReady, once the active tab's data is available.
    /// </summary>
    public override void AnimateIn(float offset = 0)
    {
        if (!_isInitialised)
        {
            _isInitialised = true;
            // The back button closes the panel through AnimateOut(true).
            _backBtn.OnClick += () => AnimateOut(true);

            _arenaTabBtn.OnClick += () => SetTab(HallOfFameTabs.Arena);
            _battleTowerTabBtn.OnClick += () => SetTab(HallOfFameTabs.BattleTower);
            _coOpTabBtn.OnClick += () => SetTab(HallOfFameTabs.CoOp);

            _quickScroll.Initialise();
            _quickScroll.OnUpdateScrollItem += HandleOnUpdateScrollItem;
            // The row instance is copied into a local declared inside the loop. Each click lambda
            // therefore captures its own row rather than a shared variable.
            for (int i = 0; i < _quickScroll.ScrollListItemInstances.Length; i++)
            {
                ArenaHallOfFamePanelScrollItem arenaRankingScrollItem = (ArenaHallOfFamePanelScrollItem)_quickScroll.ScrollListItemInstances[i];
                arenaRankingScrollItem.Btn.OnClick += () => HandleScrollItemMainBtnClick(arenaRankingScrollItem);
            }

            //IPHONE X bottom white space adjustment
            if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
            {
                // The visible scroll length grows by 240 when the screen is tall relative to its
                // width. For example, extents of 640 by 1136 give a ratio of 1.775, which
                // qualifies. Extents of 768 by 1024 give 1.33, which does not.
                _quickScroll.ScrollableArea.VisibleAreaLength += 240;
            }

            _activeTab = HallOfFameTabs.Arena;
        }

        // Runs on every open, not just the first, so a stale Battle Tower or Co-Op list is fetched
        // again.
        SetTab(_activeTab);
    }

    void SetTab(HallOfFameTabs tab)
    {
        // Must be set before HandleLoadIfReady is called, because that method and the row filler
        // both switch on _activeTab.
        _activeTab = tab;

        switch (_activeTab)
        {
            case HallOfFameTabs.Arena:
                // HandleLoadIfReady does all the display work itself when the list is already
                // available.
                if (HandleLoadIfReady())
                {
                    base.AnimateIn(0);
                }
                else
                {
                    // The Arena tab has no freshness window. A list that has loaded once is
                    // reused, and a request is made only while the list is null.
                    if (ArenaService.Instance.ArenaPrevRankingTopList == null)
                    {
                        LoadSpinnerDialogPanel.Instance.AnimateIn();

                        // The callback ignores isSuccessful. On failure the list stays null,
                        // HandleLoadIfReady returns false, and the spinner is dismissed here.
                        ArenaService.Instance.GetArenaPrevTopRankings((isSuccessful) =>
                            {
                                if (!HandleLoadIfReady())
                                    LoadSpinnerDialogPanel.Instance.AnimateOut(false);
                            }
                        );
                    }
                }
                break;
            case HallOfFameTabs.BattleTower:
                if (HandleLoadIfReady())
                {
                    base.AnimateIn(0);
                }
                else
                {
                    // The spinner stays up until HandleLoadIfReady queues its dismissal, or until
                    // the callback below closes it after a failed load.
                    LoadSpinnerDialogPanel.Instance.AnimateIn();

                    BattleTowerService.Instance.GetAllTimeRankingList((isSuccessful) =>
                        {
                            // The timestamp is stored before the check, whether or not the request
                            // succeeded. The check then passes whenever AllTimeRankingList is
                            // non-null, including a list kept from an earlier pull.
                            _lastBattleTowerRankingPull = GeneralService.Instance.ServerTimestamp;
                            if (!HandleLoadIfReady())
                                LoadSpinnerDialogPanel.Instance.AnimateOut(false);
                        }
                    );
                }
                break;
            case HallOfFameTabs.CoOp:
                if (HandleLoadIfReady())
                {
                    base.AnimateIn(0);
                }
                else
                {
                    LoadSpinnerDialogPanel.Instance.AnimateIn();

                    UserDataService.Instance.GetCoOpRankingList((isSuccessful) =>
                    {
                        // Same pattern as Battle Tower: the pull time is recorded first, so a
                        // non-null CoOpRankingList counts as fresh right after the callback.
                        _lastCoOpRankingPull = GeneralService.Instance.ServerTimestamp;
                        if (!HandleLoadIfReady())
                            LoadSpinnerDialogPanel.Instance.AnimateOut(false);
                    });
                }
                break;
        }
    }

    /// <summary>
    /// Returns true and updates the whole display only when the active tab's list is non-null. For
    /// Battle Tower and Co-Op, the list must also have been pulled within 60 ServerTimestamp units.
    /// On false it changes nothing, and the caller decides whether to fetch and how to handle the
    /// spinner.
    /// </summary>
    bool HandleLoadIfReady()
    {
        switch (_activeTab)
        {
            case HallOfFameTabs.Arena:
                if (ArenaService.Instance.ArenaPrevRankingTopList != null)
                {
                    // Animates the base panel in, then hands the spinner dismissal to
                    // ContinuationManager together with TweenDuration.
                    base.AnimateIn(0);

                    // All three tab sprites are set on every call, so switching tabs always leaves
                    // exactly one tab shown as selected.
                    _arenaTabBtn.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("sliceSpriteTabSelected");
                    _battleTowerTabBtn.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("sliceSpriteTabDeselect");
                    _coOpTabBtn.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("sliceSpriteTabDeselect");
                    _titleTextMesh.text = "Last week's Top 10 Arena ranking";

                    ContinuationManager.Add(TweenDuration, () =>
                    {
                        LoadSpinnerDialogPanel.Instance.AnimateOut(false);
                    });

                    // Refreshes the rows from the newly active list. This happens after _activeTab
                    // is set, because the row filler reads that field.
                    _quickScroll.RefreshContent(true);

                    return true;
                }
                break;
            case HallOfFameTabs.BattleTower:
                // Worked example: with a pull at 1000, ServerTimestamp 1060 gives 1060 <= 1060, so
                // the cached list is shown. At 1061 the check fails, and SetTab fetches the list
                // again.
                if (BattleTowerService.Instance.AllTimeRankingList != null && GeneralService.Instance.ServerTimestamp <= _lastBattleTowerRankingPull + 60)
                {
                    base.AnimateIn(0);

                    _arenaTabBtn.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("sliceSpriteTabDeselect");
                    _battleTowerTabBtn.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("sliceSpriteTabSelected");
                    _coOpTabBtn.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("sliceSpriteTabDeselect");
                    _titleTextMesh.text = "All-Time Top 10 Battle Tower ranking";

                    ContinuationManager.Add(TweenDuration, () =>
                    {
                        LoadSpinnerDialogPanel.Instance.AnimateOut(false);
                    });

                    _quickScroll.RefreshContent(true);

                    return true;
                }
                break;
            case HallOfFameTabs.CoOp:
                // Same freshness rule as Battle Tower: for example, a pull at 500 stays valid up
                // to ServerTimestamp 560.
                if (UserDataService.Instance.CoOpRankingList != null && GeneralService.Instance.ServerTimestamp <= _lastCoOpRankingPull + 60)
                {
                    base.AnimateIn(0);

                    _arenaTabBtn.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("sliceSpriteTabDeselect");
                    _battleTowerTabBtn.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("sliceSpriteTabDeselect");
                    _coOpTabBtn.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("sliceSpriteTabSelected");
                    _titleTextMesh.text = "Top 10 Co-Op ranking";

                    ContinuationManager.Add(TweenDuration, () =>
                    {
                        LoadSpinnerDialogPanel.Instance.AnimateOut(false);
                    });

                    _quickScroll.RefreshContent(true);

                    return true;
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Fills one reused row item for the given row index from the active tab's list. The service
    /// list is read directly, so it must be non-null; HandleLoadIfReady has already checked this
    /// before refreshing. All three tabs use the same row layout.
    /// </summary>
    void HandleOnUpdateScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItemBase)
    {
        switch (_activeTab)
        {
            case HallOfFameTabs.Arena:
                // The content length is reset to the list's count whenever row 0 is filled. For
                // example, a list of 10 entries gives 10 scrollable rows.
                if (rowIdx == 0)
                {
                    _quickScroll.SetContentLength(ArenaService.Instance.ArenaPrevRankingTopList.Count);
                }

                // Rows past the end of the list are hidden. Rows within the list are activated
                // again, because a reused item may have been hidden on an earlier pass.
                if (rowIdx < ArenaService.Instance.ArenaPrevRankingTopList.Count)
                {
                    ArenaHallOfFamerData arenaRankingUserData = ArenaService.Instance.ArenaPrevRankingTopList[rowIdx];
                    ArenaHallOfFamePanelScrollItem arenaHallOfFamePanelScrollItem = (ArenaHallOfFamePanelScrollItem)scrollItemBase;
                    arenaHallOfFamePanelScrollItem.gameObject.SetActive(true);
                    // Stored so that HandleScrollItemMainBtnClick can later read this row's name
                    // and team.
                    arenaHallOfFamePanelScrollItem.AttachedPlayer = arenaRankingUserData;

                    arenaHallOfFamePanelScrollItem.TitleTextMesh.text = Utility.Ordinal(arenaRankingUserData.Rank);
                    arenaHallOfFamePanelScrollItem.NameTextMesh.text = arenaRankingUserData.Name;
                    // The league sprite name is built from the League value, so League 5 selects
                    // "iconLeague5".
                    arenaHallOfFamePanelScrollItem.LeagueIcon.SetSprite("iconLeague" + arenaRankingUserData.League);
                    arenaHallOfFamePanelScrollItem.RatingTextMesh.text = arenaRankingUserData.Rating.ToString();

                    // Each icon slot is filled in one of three ways. A null team shows "unknown".
                    // A slot beyond the team's length, or holding a null unit, shows "blank". Any
                    // other slot shows the unit's sprite and level. For example, a team of 3 with
                    // 5 icon slots fills slots 0 to 2 and blanks slots 3 and 4.
                    for (int i = 0; i < arenaHallOfFamePanelScrollItem.UnitIcons.Length; i++)
                    {
                        if (arenaRankingUserData.LastVictoriousTeam == null)
                        {
                            var iconSpriteCollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit((int)EUnitNumber.BIPED);
                            arenaHallOfFamePanelScrollItem.UnitIcons[i].IconSprite.SetSprite(iconSpriteCollection, "unknown");
                            arenaHallOfFamePanelScrollItem.UnitIcons[i].LevelTextMesh.text = string.Empty;
                        }
                        else
                        {
                            // Empty slots get a null AssociatedUserUnit, so a reused icon does not
                            // keep the unit from the row it showed before.
                            arenaHallOfFamePanelScrollItem.UnitIcons[i].AssociatedUserUnit = i < arenaRankingUserData.LastVictoriousTeam.Length ? arenaRankingUserData.LastVictoriousTeam[i] : null;
                            if (i < arenaRankingUserData.LastVictoriousTeam.Length && arenaRankingUserData.LastVictoriousTeam[i] != null)
                            {
                                var iconSpriteCollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit(arenaRankingUserData.LastVictoriousTeam[i].UnitNum);
                                arenaHallOfFamePanelScrollItem.UnitIcons[i].IconSprite.SetSprite(iconSpriteCollection, arenaRankingUserData.LastVictoriousTeam[i].UnitNum.ToString());

                                UnitData unitData = UnitDataService.Instance.GetLocalGameUnitData(arenaRankingUserData.LastVictoriousTeam[i].UnitNum);
                                // The level comes from the player's unit data combined with the
                                // ExpCurve and MaxLvl of the local unit definition. It is shown as
                                // "Lv " followed by the number.
                                int curLvl = arenaRankingUserData.LastVictoriousTeam[i].CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
                                arenaHallOfFamePanelScrollItem.UnitIcons[i].LevelTextMesh.text = "Lv " + curLvl;
                            }
                            else
                            {
                                var iconSpriteCollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit((int)EUnitNumber.BIPED);
                                arenaHallOfFamePanelScrollItem.UnitIcons[i].IconSprite.SetSprite(iconSpriteCollection, "blank");
                                arenaHallOfFamePanelScrollItem.UnitIcons[i].LevelTextMesh.text = string.Empty;
                            }
                        }
                    }

                    // Ranks 1 to 3 get the particle effect and the gold frame. Other ranks stop
                    // and clear the particle, so a reused item does not keep a previous top-three
                    // effect.
                    if (arenaRankingUserData.Rank <= 3)
                    {
                        arenaHallOfFamePanelScrollItem.Particle.Play();
                        arenaHallOfFamePanelScrollItem.GoldFrame.gameObject.SetActive(true);
                    }
                    else
                    {
                        arenaHallOfFamePanelScrollItem.Particle.Stop();
                        arenaHallOfFamePanelScrollItem.Particle.Clear();
                        arenaHallOfFamePanelScrollItem.GoldFrame.gameObject.SetActive(false);
                    }
                }
                else
                {
                    scrollItemBase.gameObject.SetActive(false);
                }
                break;
            // Uses the same layout as Arena, but the rating slot shows the stage and the league
            // icon is derived from rank.
            case HallOfFameTabs.BattleTower:
                if (rowIdx == 0)
                {
                    _quickScroll.SetContentLength(BattleTowerService.Instance.AllTimeRankingList.Count);
                }

                if (rowIdx < BattleTowerService.Instance.AllTimeRankingList.Count)
                {
                    BattleTowerRankedUserData battleTowerRankedUserData = BattleTowerService.Instance.AllTimeRankingList[rowIdx];
                    ArenaHallOfFamePanelScrollItem battleTowerHallOfFamePanelScrollItem = (ArenaHallOfFamePanelScrollItem)scrollItemBase;
                    battleTowerHallOfFamePanelScrollItem.gameObject.SetActive(true);
                    battleTowerHallOfFamePanelScrollItem.AttachedPlayer = battleTowerRankedUserData;

                    battleTowerHallOfFamePanelScrollItem.TitleTextMesh.text = Utility.Ordinal(battleTowerRankedUserData.Rank);
                    battleTowerHallOfFamePanelScrollItem.NameTextMesh.text = battleTowerRankedUserData.Name;
                    // The icon index is 14 minus the rank, so rank 1 gives "iconLeague13" and rank
                    // 10 gives "iconLeague4".
                    battleTowerHallOfFamePanelScrollItem.LeagueIcon.SetSprite("iconLeague" + (14 - battleTowerRankedUserData.Rank));
                    battleTowerHallOfFamePanelScrollItem.RatingTextMesh.text = "Stage " + battleTowerRankedUserData.StageNum;

                    for (int i = 0; i < battleTowerHallOfFamePanelScrollItem.UnitIcons.Length; i++)
                    {
                        if (battleTowerRankedUserData.LastVictoriousTeam == null)
                        {
                            var iconSpriteCollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit((int)EUnitNumber.BIPED);
                            battleTowerHallOfFamePanelScrollItem.UnitIcons[i].IconSprite.SetSprite(iconSpriteCollection, "unknown");
                            battleTowerHallOfFamePanelScrollItem.UnitIcons[i].LevelTextMesh.text = string.Empty;
                        }
                        else
                        {
                            battleTowerHallOfFamePanelScrollItem.UnitIcons[i].AssociatedUserUnit = i < battleTowerRankedUserData.LastVictoriousTeam.Length ? battleTowerRankedUserData.LastVictoriousTeam[i] : null;
                            if (i < battleTowerRankedUserData.LastVictoriousTeam.Length && battleTowerRankedUserData.LastVictoriousTeam[i] != null)
                            {
                                var iconSpriteCollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit(battleTowerRankedUserData.LastVictoriousTeam[i].UnitNum);
                                battleTowerHallOfFamePanelScrollItem.UnitIcons[i].IconSprite.SetSprite(iconSpriteCollection, battleTowerRankedUserData.LastVictoriousTeam[i].UnitNum.ToString());

                                UnitData unitData = UnitDataService.Instance.GetLocalGameUnitData(battleTowerRankedUserData.LastVictoriousTeam[i].UnitNum);
                                int curLvl = battleTowerRankedUserData.LastVictoriousTeam[i].CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
                                battleTowerHallOfFamePanelScrollItem.UnitIcons[i].LevelTextMesh.text = "Lv " + curLvl;
                            }
                            else
                            {
                                var iconSpriteCollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit((int)EUnitNumber.BIPED);
                                battleTowerHallOfFamePanelScrollItem.UnitIcons[i].IconSprite.SetSprite(iconSpriteCollection, "blank");
                                battleTowerHallOfFamePanelScrollItem.UnitIcons[i].LevelTextMesh.text = string.Empty;
                            }
                        }
                    }

                    if (battleTowerRankedUserData.Rank <= 3)
                    {
                        battleTowerHallOfFamePanelScrollItem.Particle.Play();
                        battleTowerHallOfFamePanelScrollItem.GoldFrame.gameObject.SetActive(true);
                    }
                    else
                    {
                        battleTowerHallOfFamePanelScrollItem.Particle.Stop();
                        battleTowerHallOfFamePanelScrollItem.Particle.Clear();
                        battleTowerHallOfFamePanelScrollItem.GoldFrame.gameObject.SetActive(false);
                    }
                }
                else
                {
                    scrollItemBase.gameObject.SetActive(false);
                }
                break;
            // Uses the same layout again. The rating slot shows NumOfCoOp, and the league icon
            // uses the same 14 minus rank rule.
            case HallOfFameTabs.CoOp:
                if (rowIdx == 0)
                {
                    _quickScroll.SetContentLength(UserDataService.Instance.CoOpRankingList.Count);
                }

                if (rowIdx < UserDataService.Instance.CoOpRankingList.Count)
                {
                    CoOpRankedUserData coopRankingUserData = UserDataService.Instance.CoOpRankingList[rowIdx];
                    ArenaHallOfFamePanelScrollItem coopRankingScrollItem = (ArenaHallOfFamePanelScrollItem)scrollItemBase;
                    coopRankingScrollItem.gameObject.SetActive(true);
                    coopRankingScrollItem.AttachedPlayer = coopRankingUserData;

                    coopRankingScrollItem.TitleTextMesh.text = Utility.Ordinal(coopRankingUserData.Rank);
                    coopRankingScrollItem.NameTextMesh.text = coopRankingUserData.Name;
                    coopRankingScrollItem.LeagueIcon.SetSprite("iconLeague" + (14 - coopRankingUserData.Rank));
                    coopRankingScrollItem.RatingTextMesh.text = coopRankingUserData.NumOfCoOp.ToString();

                    for (int i = 0; i < coopRankingScrollItem.UnitIcons.Length; i++)
                    {
                        if (coopRankingUserData.LastVictoriousTeam == null)
                        {
                            var iconSpriteCollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit((int)EUnitNumber.BIPED);
                            coopRankingScrollItem.UnitIcons[i].IconSprite.SetSprite(iconSpriteCollection, "unknown");
                            coopRankingScrollItem.UnitIcons[i].LevelTextMesh.text = string.Empty;
                        }
                        else
                        {
                            coopRankingScrollItem.UnitIcons[i].AssociatedUserUnit = i < coopRankingUserData.LastVictoriousTeam.Length ? coopRankingUserData.LastVictoriousTeam[i] : null;
                            if (i < coopRankingUserData.LastVictoriousTeam.Length && coopRankingUserData.LastVictoriousTeam[i] != null)
                            {
                                var iconSpriteCollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit(coopRankingUserData.LastVictoriousTeam[i].UnitNum);
                                coopRankingScrollItem.UnitIcons[i].IconSprite.SetSprite(iconSpriteCollection, coopRankingUserData.LastVictoriousTeam[i].UnitNum.ToString());

                                UnitData unitData = UnitDataService.Instance.GetLocalGameUnitData(coopRankingUserData.LastVictoriousTeam[i].UnitNum);
                                int curLvl = coopRankingUserData.LastVictoriousTeam[i].CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
                                coopRankingScrollItem.UnitIcons[i].LevelTextMesh.text = "Lv " + curLvl;
                            }
                            else
                            {
                                var iconSpriteCollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit((int)EUnitNumber.BIPED);
                                coopRankingScrollItem.UnitIcons[i].IconSprite.SetSprite(iconSpriteCollection, "blank");
                                coopRankingScrollItem.UnitIcons[i].LevelTextMesh.text = string.Empty;
                            }
                        }
                    }

                    if (coopRankingUserData.Rank <= 3)
                    {
                        coopRankingScrollItem.Particle.Play();
                        coopRankingScrollItem.GoldFrame.gameObject.SetActive(true);
                    }
                    else
                    {
                        coopRankingScrollItem.Particle.Stop();
                        coopRankingScrollItem.Particle.Clear();
                        coopRankingScrollItem.GoldFrame.gameObject.SetActive(false);
                    }
                }
                else
                {
                    scrollItemBase.gameObject.SetActive(false);
                }
                break;
        }

    }

    /// <summary>
    /// Clicking a row with no team does nothing. Otherwise the detail panel's name and units are
    /// assigned before it animates in.
    /// </summary>
    void HandleScrollItemMainBtnClick(ArenaHallOfFamePanelScrollItem scrollItem)
    {
        if (scrollItem.AttachedPlayer.LastVictoriousTeam == null)
            return;

        ArenaRankedUserDetailPanel.Instance.NameToDisplay = scrollItem.AttachedPlayer.Name;
        ArenaRankedUserDetailPanel.Instance.UnitsToDisplay = scrollItem.AttachedPlayer.LastVictoriousTeam;
        ArenaRankedUserDetailPanel.Instance.AnimateIn();
    }
    #endregion

    /// <summary>
    /// Declared in a different order from the tab buttons; the shown code never uses these values
    /// as numbers.
    /// </summary>
    private enum HallOfFameTabs
    {
        Arena,
        CoOp,
        BattleTower
    }
}
