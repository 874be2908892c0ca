/*
 * Lists the arena's weekly league rewards in a pooled scroll list, with the highest list index
 * first. Initialise wires the rows once and, on every call, resets the list to the length of
 * ArenaWeeklyRewardsList. HandleOnUpdateArenaRewardsScrollItem fills each visible row with the
 * league's name, icon, required rating and rank, and with as many rewards as the row has slots.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class WeeklyRewardsTab : SolvaraMonoBehaviour {
    // CONTENT REFERENCES (WEEKLY REWARDS) ///////////////////////////////////////////////////////////////////////////////////
    [SerializeField] private tk2dSpriteCollectionData _guiCollection;
    [SerializeField] private tk2dUIQuickScrollableArea _arenaRewardsScrollableArea;

    private bool _isInitialised = false;

    //------------------------------------------------------------------------------------------------------------------------//
    // INIT //

    public void Initialise() {
        if (_isInitialised == false) {
            _isInitialised = true;

            _arenaRewardsScrollableArea.Initialise();

            for (int i = 0; i < _arenaRewardsScrollableArea.ScrollListItemInstances.Length; i++) {
                // All pooled rows start hidden until they are bound to a league.
                _arenaRewardsScrollableArea.ScrollListItemInstances[i].gameObject.SetActive(false);
            }

            // Tall screens with a height-to-width ratio above 1.75 get 240 more units of visible
            // list.
            if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f) {
                _arenaRewardsScrollableArea.ScrollableArea.VisibleAreaLength += 240;
            }

            _arenaRewardsScrollableArea.OnUpdateScrollItem += HandleOnUpdateArenaRewardsScrollItem;
        }

        _arenaRewardsScrollableArea.ScrollableArea.SetScrollPercentWithoutEvent(0);
        _arenaRewardsScrollableArea.RefreshContent(true);
        _arenaRewardsScrollableArea.SetContentLength(SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList.Count);
    }

    //------------------------------------------------------------------------------------------------------------------------//
    // CALLBACKS //

    private void HandleOnUpdateArenaRewardsScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItem) {
        List<ArenaWeeklyRewards> weeklyRewards = SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList;

        if (rowIdx < SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList.Count) {
            ArenaPanelRewardScrollItem item = scrollItem as ArenaPanelRewardScrollItem;

            // Rows run in reverse: with 6 entries, row 0 shows entry 5 and row 5 shows entry 0.
            // The icon name uses the list index, the same index BattlersTab reads through
            // MyLeague.
            int reversedRowIdx = weeklyRewards.Count - rowIdx - 1;

            ArenaWeeklyRewards weeklyRewardSet = weeklyRewards[reversedRowIdx];

            item.gameObject.SetActive(true);

            item.LeagueNameTextMesh.text = weeklyRewardSet.Name;
            item.LeagueIcon.SetSprite("iconLeague" + reversedRowIdx);
            item.LeagueRatingTextMesh.text = weeklyRewardSet.ReqRating.ToString();

            // A required rank is shown only when it is above 0.
            if (weeklyRewardSet.ReqRank > 0) {
                item.LeagueRankGO.SetActive(true);
                item.LeagueRankTextMesh.text = "Rank " + weeklyRewardSet.ReqRank.ToString();
            } else {
                item.LeagueRankGO.SetActive(false);
            }

            // Slots beyond the league's rewards are hidden, and rewards beyond the row's slot
            // count are not shown.
            for (int i = 0; i < item.RewardsGO.Length; i++) {
                if (i < weeklyRewardSet.Rewards.Length) {
                    RewardData reward = weeklyRewardSet.Rewards[i];
                    item.RewardsGO[i].SetActive(true);

                    item.RewardsTextMesh[i].text = reward.Qty.ToString();

                    // Unit rewards take their icon from Params[0], the unit number, which selects
                    // both the sprite collection and the sprite name; other reward types use
                    // ItemIcon from the GUI collection.
                    if (reward.Type == RewardData.RewardTypeEnum.Unit) {
                        tk2dSpriteCollectionData iconCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(reward.Params[0]);
                        item.RewardsIcon[i].SetSprite(iconCollection, reward.Params[0].ToString());
                    } else {
                        item.RewardsIcon[i].SetSprite(_guiCollection, reward.ItemIcon);
                    }

                    string iconOverlaySprite = reward.IconOverlay;

                    // A null overlay name hides the overlay; any other name is shown on top of the
                    // reward icon.
                    if (iconOverlaySprite != null) {
                        item.RewardsIconOverlay[i].gameObject.SetActive(true);
                        item.RewardsIconOverlay[i].SetSprite(iconOverlaySprite);
                    } else {
                        item.RewardsIconOverlay[i].gameObject.SetActive(false);
                    }
                } else {
                    item.RewardsGO[i].SetActive(false);
                }
            }
        } else {
            // Rows past the end of the list are hidden.
            scrollItem.gameObject.SetActive(false);
        }
    }
}
