/*
 * Drives the arena tab that lists opponents to battle and shows the player's victory aura badge, a
 * bonus popup and an aura countdown. Initialise wires the buttons and the pooled scroll rows once.
 * On every call it refreshes the badge, resets the opponent list from ArenaService and starts
 * TimersCoroutine, which updates the countdown every half second while the arena panel shows. Each
 * visible row is filled by HandleOnUpdateArenaOpponentsScrollItem from OpponentList and the
 * player's league rewards, plus aura bonuses from the two Calculate methods. The refresh and
 * battle buttons hand off to ArenaService, the shop and the pre-battle panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class BattlersTab : SolvaraMonoBehaviour {
    // CONTENT REFERENCES (HEALTH AURA BONUS & BATTLE LISTINGS) //////////////////////////////////////////////////////////////
    [SerializeField] private GameObject _victoryAuraRootGO;
    [SerializeField] private TextMeshPro _victoryAuraCountTextmesh;
    [SerializeField] private tk2dSprite _victoryAuraCountBacking;
    [SerializeField] private tk2dUIItem _victoryAuraViewMoreBtn;
    [SerializeField] private GameObject _victoryAuraBonusesRootGO;
    [SerializeField] private GameObject _victoryAuraDetailsGO;
    [SerializeField] private GameObject _victoryAuraDetailsChineseSimplifiedGO;
    [SerializeField] private GameObject _victoryAuraDetailsChineseTraditionalGO;
    [SerializeField] private tk2dUIItem _victoryAuraBonusesCloseBtn;
    [SerializeField] private TextMeshPro _victoryAuraBonusesTimeTextmesh;
    [SerializeField] private TextMeshPro[] _victoryAuraBonusesInfoTitleTextmesh;
    [SerializeField] private TextMeshPro _permanentLvlBonusTextmesh;
    /// <summary>
    /// Bottom gradient color of the bonus titles as authored, captured on the first Initialise so
    /// that unhighlighted titles can be restored after a title was turned red.
    /// </summary>
    private Color _victoryInfoTitleDefaultColor2;

    [SerializeField] private GameObject _emptyListTitleGO;
    [SerializeField] private Transform _emptyListHandSpriteTransform;
    [SerializeField] private tk2dUIItem _refreshBtn;
    [SerializeField] private tk2dUIQuickScrollableArea _arenaOpponentsScrollableArea;

    /// <summary>
    /// Guards the one-time wiring in Initialise; without it each call would add another set of
    /// click and scroll handlers.
    /// </summary>
    private bool _isInitialised = false;

    //------------------------------------------------------------------------------------------------------------------------//
    // INIT //
    
    public void Initialise() {
        if (_isInitialised == false) {
            _isInitialised = true;

            // Read from entry 0 before any recoloring, so the array must hold at least one title;
            // every title is later restored to this one color.
            _victoryInfoTitleDefaultColor2 = _victoryAuraBonusesInfoTitleTextmesh[0].colorGradient.bottomLeft;

            _arenaOpponentsScrollableArea.Initialise();

            // Every pooled row starts hidden; HandleOnUpdateArenaOpponentsScrollItem shows it
            // again once it is bound to an opponent.
            for (int i = 0; i < _arenaOpponentsScrollableArea.ScrollListItemInstances.Length; i++) {
                ArenaPanelBattlerScrollItem scrollItem = _arenaOpponentsScrollableArea.ScrollListItemInstances[i] as ArenaPanelBattlerScrollItem;

                // scrollItem is declared inside the loop body, so each lambda captures its own row
                // and a click reports the row that was clicked.
                scrollItem.BattleBtn.OnClick += () => { HandleBattleBtnClicked(scrollItem); };

                scrollItem.gameObject.SetActive(false);
            }

            // Tall screens get 240 more units of visible list: a 1080x1920 portrait (ratio about
            // 1.78) qualifies, while a 768x1024 one (1.33) does not.
            if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f) {
                _arenaOpponentsScrollableArea.ScrollableArea.VisibleAreaLength += 240;
            }

            // Rows are filled on demand through this handler rather than all at once here.
            _arenaOpponentsScrollableArea.OnUpdateScrollItem += HandleOnUpdateArenaOpponentsScrollItem;

            _refreshBtn.OnClick += HandleRefreshOnClick;

            // Each time the bonus popup opens, its content is derived again: the details text for
            // the user's language, the highlighted aura tier and the permanent HP bonus.
            _victoryAuraViewMoreBtn.OnClick += delegate {
                _victoryAuraBonusesRootGO.SetActive(true);

                // Only one of the three details objects is made active; languages other than the
                // two Chinese variants use the default details object, as English does.
                switch (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage) {
                    case Language.ChineseSimplified:
                        _victoryAuraDetailsGO.SetActive(false);
                        _victoryAuraDetailsChineseSimplifiedGO.SetActive(true);
                        _victoryAuraDetailsChineseTraditionalGO.SetActive(false);
                        // The valor event window excludes its start second and includes its end
                        // second, the same test CalculateValorGainFromAura uses to choose 2 over
                        // 1. The last character of the shown text is overwritten with "2" inside
                        // the window and with "1" outside it.
                        if (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > SolvaraMonoSingleton<PersistentDataController>.Instance.User.ValorPointEventStartTimestamp && SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.ValorPointEventEndTimestamp) {
                            _victoryAuraDetailsChineseSimplifiedGO.GetComponent<TextMeshPro>().text = _victoryAuraDetailsChineseSimplifiedGO.GetComponent<TextMeshPro>().text.Substring(0, _victoryAuraDetailsChineseSimplifiedGO.GetComponent<TextMeshPro>().text.Length - 1) + "2";
                        } else {
                            _victoryAuraDetailsChineseSimplifiedGO.GetComponent<TextMeshPro>().text = _victoryAuraDetailsChineseSimplifiedGO.GetComponent<TextMeshPro>().text.Substring(0, _victoryAuraDetailsChineseSimplifiedGO.GetComponent<TextMeshPro>().text.Length - 1) + "1";
                        }
                        break;
                    case Language.ChineseTraditional:
                        _victoryAuraDetailsGO.SetActive(false);
                        _victoryAuraDetailsChineseSimplifiedGO.SetActive(false);
                        _victoryAuraDetailsChineseTraditionalGO.SetActive(true);
                        if (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > SolvaraMonoSingleton<PersistentDataController>.Instance.User.ValorPointEventStartTimestamp && SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.ValorPointEventEndTimestamp) {
                            _victoryAuraDetailsChineseTraditionalGO.GetComponent<TextMeshPro>().text = _victoryAuraDetailsChineseTraditionalGO.GetComponent<TextMeshPro>().text.Substring(0, _victoryAuraDetailsChineseTraditionalGO.GetComponent<TextMeshPro>().text.Length - 1) + "2";
                        } else {
                            _victoryAuraDetailsChineseTraditionalGO.GetComponent<TextMeshPro>().text = _victoryAuraDetailsChineseTraditionalGO.GetComponent<TextMeshPro>().text.Substring(0, _victoryAuraDetailsChineseTraditionalGO.GetComponent<TextMeshPro>().text.Length - 1) + "1";
                        }
                        break;
                    case Language.English:
                        _victoryAuraDetailsGO.SetActive(true);
                        _victoryAuraDetailsChineseSimplifiedGO.SetActive(false);
                        _victoryAuraDetailsChineseTraditionalGO.SetActive(false);
                        if (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > SolvaraMonoSingleton<PersistentDataController>.Instance.User.ValorPointEventStartTimestamp && SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.ValorPointEventEndTimestamp) {
                            _victoryAuraDetailsGO.GetComponent<TextMeshPro>().text = _victoryAuraDetailsGO.GetComponent<TextMeshPro>().text.Substring(0, _victoryAuraDetailsGO.GetComponent<TextMeshPro>().text.Length - 1) + "2";
                        } else {
                            _victoryAuraDetailsGO.GetComponent<TextMeshPro>().text = _victoryAuraDetailsGO.GetComponent<TextMeshPro>().text.Substring(0, _victoryAuraDetailsGO.GetComponent<TextMeshPro>().text.Length - 1) + "1";
                        }
                        break;
                    default:
                        _victoryAuraDetailsGO.SetActive(true);
                        _victoryAuraDetailsChineseSimplifiedGO.SetActive(false);
                        _victoryAuraDetailsChineseTraditionalGO.SetActive(false);
                        if (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > SolvaraMonoSingleton<PersistentDataController>.Instance.User.ValorPointEventStartTimestamp && SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.ValorPointEventEndTimestamp) {
                            _victoryAuraDetailsGO.GetComponent<TextMeshPro>().text = _victoryAuraDetailsGO.GetComponent<TextMeshPro>().text.Substring(0, _victoryAuraDetailsGO.GetComponent<TextMeshPro>().text.Length - 1) + "2";
                        } else {
                            _victoryAuraDetailsGO.GetComponent<TextMeshPro>().text = _victoryAuraDetailsGO.GetComponent<TextMeshPro>().text.Substring(0, _victoryAuraDetailsGO.GetComponent<TextMeshPro>().text.Length - 1) + "1";
                        }
                        break;
                }

                // Tier to highlight, taken from ArenaService rather than the user's stored
                // ArenaVictoryAura that the Calculate methods read.
                int idx = SolvaraMonoSingleton<ArenaService>.Instance.MyVictoryAura;

                for (int i = 0; i < _victoryAuraBonusesInfoTitleTextmesh.Length; i++) {
                    // Title idx-1 turns red, and the last title also covers every aura of 5 or
                    // more. With five titles, aura 3 reddens title 2; aura 7 matches no idx-1
                    // title, so only title 4 turns red; aura 0 reddens none.
                    if (i == idx - 1 || (i == _victoryAuraBonusesInfoTitleTextmesh.Length - 1 && idx >= 5)) {
                        // VertexGradient is a struct, so the copy is edited and then assigned back
                        // for the change to reach the text.
                        VertexGradient titleGradient2 = _victoryAuraBonusesInfoTitleTextmesh[i].colorGradient;
                        titleGradient2.bottomLeft = Color.red;
                        titleGradient2.bottomRight = Color.red;
                        _victoryAuraBonusesInfoTitleTextmesh[i].colorGradient = titleGradient2;
                    } else {
                        VertexGradient titleGradient2 = _victoryAuraBonusesInfoTitleTextmesh[i].colorGradient;
                        titleGradient2.bottomLeft = _victoryInfoTitleDefaultColor2;
                        titleGradient2.bottomRight = _victoryInfoTitleDefaultColor2;
                        _victoryAuraBonusesInfoTitleTextmesh[i].colorGradient = titleGradient2;
                    }
                }

                // The "00%" format multiplies by 100 and pads to two digits: a multiplier of 0.05
                // shows "+05% HP", and 0.12 shows "+12% HP".
                _permanentLvlBonusTextmesh.text = "+" + SolvaraMonoSingleton<ArenaService>.Instance.CalBonusHpMultiplier(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl()).ToString("00%") + " HP";
            };

            // Closing only hides the popup; its content is rebuilt on the next open.
            _victoryAuraBonusesCloseBtn.OnClick += delegate {
                _victoryAuraBonusesRootGO.SetActive(false);
            };

            // The hand pointer bobs by (10, -10) relative to its start, in 0.7 s ping-pong steps,
            // with no end. It is started only here, on the first Initialise while the list is
            // empty.
            if (SolvaraMonoSingleton<ArenaService>.Instance.OpponentList.Count <= 0) {
                Go.to(_emptyListHandSpriteTransform, 0.7f, new TweenConfig().localPosition(new Vector3(10, -10), true).setEaseType(EaseType.SineInOut).setIterations(-1, LoopType.PingPong));
            }
        }

        // Negative aura values are clamped to 0, so -1 shows "0" and the sprite "iconVictoryAura0"
        // rather than a negative count.
        int aura = Mathf.Max(0, SolvaraMonoSingleton<ArenaService>.Instance.MyVictoryAura);
        _victoryAuraCountTextmesh.text = aura.ToString();
        _victoryAuraCountBacking.SetSprite("iconVictoryAura" + aura.ToString());

        // The list goes back to the top before the new content length is set, in the same order
        // used after a refresh.
        _arenaOpponentsScrollableArea.ScrollableArea.SetScrollPercentWithoutEvent(0);
        _arenaOpponentsScrollableArea.RefreshContent(true);
        _arenaOpponentsScrollableArea.SetContentLength(SolvaraMonoSingleton<ArenaService>.Instance.OpponentList.Count);

        if (SolvaraMonoSingleton<ArenaService>.Instance.OpponentList.Count <= 0) {
            _emptyListTitleGO.SetActive(true);
        } else {
            _emptyListTitleGO.SetActive(false);
        }

        // The popup starts closed whenever the tab is initialised.
        _victoryAuraBonusesRootGO.SetActive(false);

        // A new coroutine starts on every Initialise call; each one ends once the arena panel
        // stops showing or this component is disabled.
        StartCoroutine(TimersCoroutine());
    }

    //------------------------------------------------------------------------------------------------------------------------//

    private static Color _ongoingTextColor = new Color(1f, 0.8f, 0.42f, 0.68f);
    /// <summary>
    /// Battle button text colors: _ongoingTextColor is used for the WON! and LOST... rows, and
    /// _collectTextColor for the active BATTLE! button.
    /// </summary>
    private static Color _collectTextColor = new Color(1f, 1f, 0.35f, 1f);

    /// <summary>
    /// Counts down to ArenaVictoryAuraExpiry against server time every 0.5 s and zeroes the badge
    /// once the aura has expired; only Initialise sets the badge back to a stored value.
    /// </summary>
    private IEnumerator TimersCoroutine() {
        while (SolvaraMonoSingletonPanel<ArenaPanel>.Instance.IsShowing && this.enabled) {
            int secsLeft = SolvaraMonoSingleton<PersistentDataController>.Instance.User.ArenaVictoryAuraExpiry - SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
            secsLeft = Mathf.Max(secsLeft, 0);

            if (secsLeft <= 0) {
                _victoryAuraCountTextmesh.text = "0";
                _victoryAuraCountBacking.SetSprite("iconVictoryAura0");
            }

            // Splits the remainder into minutes and seconds: 125 seconds shows "Time Remaining:
            // 2:05". Minutes are not padded, so 610 seconds shows "10:10", and an expiry in the
            // past clamps to "0:00".
            int minsLeft = secsLeft / 60;
            secsLeft -= (minsLeft * 60);

            _victoryAuraBonusesTimeTextmesh.text = "Time Remaining: " + minsLeft + ":" + secsLeft.ToString("00");

            yield return new WaitForSeconds(0.5f);
        }
    }

    //------------------------------------------------------------------------------------------------------------------------//
    // CALLBACKS //

    private void HandleRefreshOnClick() {
        // Refreshing needs at least one arena ticket; with none, the shop's ticket purchase flow
        // opens instead.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ArenaTickets > 0) {
            // The spinner stays up until the completion callback below hides it.
            SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0.0f, 20);

            // On completion the list is reset as in Initialise, and the empty-list title is hidden
            // whatever the new opponent count is.
            SolvaraMonoSingleton<ArenaService>.Instance.GetArenaOpponents(true, delegate () {
                _arenaOpponentsScrollableArea.ScrollableArea.SetScrollPercentWithoutEvent(0);
                _arenaOpponentsScrollableArea.RefreshContent(true);
                _arenaOpponentsScrollableArea.SetContentLength(SolvaraMonoSingleton<ArenaService>.Instance.OpponentList.Count);
                _emptyListTitleGO.SetActive(false);

                SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut();
            });
        } else {
            SolvaraMonoSingletonPanel<ShopPanel>.Instance.HandleBuyArenaTixOnClick();
        }
    }

    /// <summary>
    /// Binds one pooled row to OpponentList[rowIdx], and hides rows at or past the end of the list.
    /// Rows are filled for whatever index they are given, so each label, icon and button field is
    /// written again here.
    /// </summary>
    private void HandleOnUpdateArenaOpponentsScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItem) {
        List<ArenaOpponentData> opponentList = SolvaraMonoSingleton<ArenaService>.Instance.OpponentList;

        if (rowIdx < opponentList.Count) {
            ArenaOpponentData opponent = opponentList[rowIdx];
            int opponentLeague = opponent.League;

            ArenaPanelBattlerScrollItem item = scrollItem as ArenaPanelBattlerScrollItem;
            item.gameObject.SetActive(true);
            item.AttachedOpponent = opponent;

            item.NameTextMesh.text = opponent.Name;
            item.LvlNWinsTextMesh.text = "Lv " + opponent.CalculateCurLvl().ToString() + " / " + opponent.ArenaWins.ToString("n0") + " Wins";
            item.LeagueIcon.SetSprite("iconLeague" + opponentLeague);
            item.RatingTextMesh.text = opponent.Rating.ToString();

            item.FlashEarnings();
            // Reward figures come from the player's own league entry (MyLeague), not the
            // opponent's. Valor and stamina add the aura bonuses: a base valor of 3 with an
            // unexpired aura of 5, outside the event window, shows "+4".
            item.CoinEarnTextMesh.text = "+" + SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList[SolvaraMonoSingleton<ArenaService>.Instance.MyLeague].MatchWonCoins;
            item.ValorEarnTextMesh.text = "+" + (SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList[SolvaraMonoSingleton<ArenaService>.Instance.MyLeague].MatchWonValor + CalculateValorGainFromAura());
            item.StaminaEarnTextMesh.text = "+" + (SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList[SolvaraMonoSingleton<ArenaService>.Instance.MyLeague].MatchWonStamina + CalculateStaminaGainFromAura());

            // Each icon slot is filled from the defense team; slots past the team's length or
            // holding null get the "blank" sprite from unit 1's collection and an empty level.
            for (int i = 0; i < item.UnitIcons.Length; i++) {
                item.UnitIcons[i].AssociatedUserUnit = i < opponent.ArenaDefenseTeam.Length ? opponent.ArenaDefenseTeam[i] : null;

                if (i >= opponent.ArenaDefenseTeam.Length || opponent.ArenaDefenseTeam[i] == null) {
                    tk2dSpriteCollectionData iconCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
                    item.UnitIcons[i].IconSprite.SetSprite(iconCollection, "blank");
                    item.UnitIcons[i].LevelTextMesh.text = string.Empty;
                } else {
                    tk2dSpriteCollectionData iconCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(opponent.ArenaDefenseTeam[i].UnitNum);
                    item.UnitIcons[i].IconSprite.SetSprite(iconCollection, opponent.ArenaDefenseTeam[i].UnitNum.ToString());
                    UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(opponent.ArenaDefenseTeam[i].UnitNum);
                    // The level is computed from the unit's local experience curve and level cap,
                    // so local unit data is expected for every UnitNum an opponent can field.
                    int curLvl = opponent.ArenaDefenseTeam[i].CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
                    item.UnitIcons[i].LevelTextMesh.text = "Lv " + curLvl;
                }
            }

            // The button responds only while the opponent has neither been beaten by the player
            // nor beaten the player.
            item.BattleBtn.enabled = !(opponent.Defeated || opponent.DefeatedBy);

            // A won row fades the button to 0.67 alpha; the BATTLE! branch tweens back to full
            // alpha because the row may have shown a won opponent before.
            if (opponent.Defeated) {
                item.BattleBtnTextmesh.text = "WON!";
                item.BattleBtnTextmesh.color = _ongoingTextColor;
                item.BattleBtnSlicedSprite.SetSprite("sliceSpriteButtonBlue");

                SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(item.BattleBtn.gameObject, 0.0f, 0.67f, null, 0.0f);
            } else if (opponent.DefeatedBy) {
                item.BattleBtnTextmesh.text = "LOST...";
                item.BattleBtnTextmesh.color = _ongoingTextColor;
                item.BattleBtnSlicedSprite.SetSprite("sliceSpriteButtonOrange");
            } else {
                item.BattleBtnTextmesh.text = "BATTLE!";
                item.BattleBtnTextmesh.color = _collectTextColor;
                item.BattleBtnSlicedSprite.SetSprite("sliceSpriteButtonGreen");

                SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(item.BattleBtn.gameObject, 0.0f, 1f, null, 0.0f);
            }
        } else {
            scrollItem.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets up the pre-battle panel for an arena fight against the row's opponent with no friend,
    /// so it is in the arena team selection state before it animates in.
    /// </summary>
    private void HandleBattleBtnClicked(ArenaPanelBattlerScrollItem item) {
        SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.ArenaOpponent = item.AttachedOpponent;
        SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.PanelState = PreBattlePanel.State.SelectingArenaTeam;
        SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.FriendToBring = null;
        SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.AnimateIn();
    }

	/// <summary>
	/// Adds 1 stamina per win while the stored aura is at least 3 and unexpired; an aura whose
	/// expiry equals the current server time counts as expired.
	/// </summary>
	private int CalculateStaminaGainFromAura() {
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.ArenaVictoryAuraExpiry > SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp && SolvaraMonoSingleton<PersistentDataController>.Instance.User.ArenaVictoryAura >= 3)
			return 1;
		else
			return 0;
	}

	/// <summary>
	/// Adds valor while the stored aura is at least 5 and unexpired: 2 inside the valor event
	/// window (start exclusive, end inclusive), 1 outside it, and 0 otherwise.
	/// </summary>
	private int CalculateValorGainFromAura() {
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.ArenaVictoryAuraExpiry > SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp && SolvaraMonoSingleton<PersistentDataController>.Instance.User.ArenaVictoryAura >= 5) {
			if (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > SolvaraMonoSingleton<PersistentDataController>.Instance.User.ValorPointEventStartTimestamp && SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.ValorPointEventEndTimestamp)
				return 2;
			else
				return 1;
		} else
			return 0;
	}

    //------------------------------------------------------------------------------------------------------------------------//

}
