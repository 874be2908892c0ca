/*
 * Shows the arena leaderboard tab, with the player's own league, rating, name, level, wins and
 * rank at the top and a pooled scroll list of ArenaRankingTopList below. Initialise wires the rows
 * and the scroll handler once, then refreshes the header and resets the list on every call. Each
 * row's inspect button fetches that user's defense team from ArenaService. When the reply matches
 * the request, it opens ArenaRankedUserDetailPanel with that team.
 */
using System;
using UnityEngine;
using TMPro;

public class RankingsTab : SolvaraMonoBehaviour {
   // CONTENT REFERENCES (RANKED OPPONENT LISTINGS) /////////////////////////////////////////////////////////////////////////
   [SerializeField] private tk2dUIQuickScrollableArea _arenaRankingScrollableArea;
   [SerializeField] private tk2dSprite _leagueIcon;
   [SerializeField] private TextMeshPro _ratingTextMesh;
   [SerializeField] private TextMeshPro _nameTextMesh;
   [SerializeField] private TextMeshPro _lvlNWinsTextMesh;
   [SerializeField] private TextMeshPro _rankCountTextMesh;

   /// <summary>
   /// Keeps the row handlers and the scroll callback from being added more than once across
   /// Initialise calls.
   /// </summary>
   private bool _isInitialised = false;

    //------------------------------------------------------------------------------------------------------------------------//
    // INIT //

    public void Initialise() {
        if (_isInitialised == false) {
            _isInitialised = true;

            _arenaRankingScrollableArea.Initialise();

            for (int i = 0; i < _arenaRankingScrollableArea.ScrollListItemInstances.Length; i++) {
                ArenaPanelRankingScrollItem scrollItem = _arenaRankingScrollableArea.ScrollListItemInstances[i] as ArenaPanelRankingScrollItem;
                // scrollItem is a loop-body local, so each handler is bound to its own row.
                scrollItem.InspectBtn.OnClick += () => { HandleViewBtnClicked(scrollItem); };
                scrollItem.gameObject.SetActive(false);
            }

            // Same tall-screen rule as the other arena tabs: a height-to-width ratio above 1.75
            // adds 240 to the visible length.
            if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f) {
                _arenaRankingScrollableArea.ScrollableArea.VisibleAreaLength += 240;
            }

            _arenaRankingScrollableArea.OnUpdateScrollItem += HandleOnUpdateArenaRankingsScrollItem;
        }

        _leagueIcon.SetSprite("iconLeague" + SolvaraMonoSingleton<ArenaService>.Instance.MyLeague);
        _ratingTextMesh.text = SolvaraMonoSingleton<ArenaService>.Instance.MyRating.ToString();
        _nameTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name;
        _lvlNWinsTextMesh.text = "Lv " + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl() + " / " + SolvaraMonoSingleton<ArenaService>.Instance.MyWins + " Wins";

        // A rank of 0 or below shows "-"; otherwise the rank is grouped, so 12345 shows as
        // "12,345" under an English culture.
        if (SolvaraMonoSingleton<ArenaService>.Instance.MyRank <= 0) {
            _rankCountTextMesh.text = "-";
        } else {
            _rankCountTextMesh.text = SolvaraMonoSingleton<ArenaService>.Instance.MyRank.ToString("n0");
        }

        // The scroll returns to the top and the list is sized to the current leaderboard.
        _arenaRankingScrollableArea.ScrollableArea.SetScrollPercentWithoutEvent(0);
        _arenaRankingScrollableArea.RefreshContent(true);
        _arenaRankingScrollableArea.SetContentLength(SolvaraMonoSingleton<ArenaService>.Instance.ArenaRankingTopList.Count);
    }

    //------------------------------------------------------------------------------------------------------------------------//
    // CALLBACKS //

    private void HandleOnUpdateArenaRankingsScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItem) {
        // Fills a pooled row from the leaderboard entry at rowIdx and stores that entry on the row
        // for its inspect button; indices at or past the end hide the row.
        var opponents = SolvaraMonoSingleton<ArenaService>.Instance.ArenaRankingTopList;

        if (rowIdx < opponents.Count) {
            int tempCount = rowIdx;
            var opponent = opponents[tempCount];
            var item = scrollItem as ArenaPanelRankingScrollItem;

            item.AttachedRankingOpponent = opponent;

            item.RankingTextMesh.text = opponent.Rank.ToString();
            item.LeagueIcon.SetSprite("iconLeague" + opponent.League);
            item.RatingTextMesh.text = opponent.Rating.ToString();
            item.NameTextMesh.text = opponent.Name;
            item.LvlNWinsTextMesh.text = "Lv " + opponent.CalculateCurLvl().ToString() + " / " + opponent.ArenaWins.ToString("n0") + " Wins";

            item.gameObject.SetActive(true);
        } else {
            scrollItem.gameObject.SetActive(false);
        }
    }

    private void HandleViewBtnClicked(ArenaPanelRankingScrollItem item) {
        // The spinner stays up until a matching reply arrives.
        SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0.0f, 10);

        // The id is captured now, so the reply can be checked against the request that was
        // actually made.
        var searchId = item.AttachedRankingOpponent.MongoId;

        SolvaraMonoSingleton<ArenaService>.Instance.GetUserDefenseTeam(searchId, delegate (string id, UserUnitData[] obj) {
            // A reply for another id is ignored and the panel stays closed. The name shown is read
            // from the row when the reply arrives, not when the button was clicked.
            if (id.Equals(searchId, StringComparison.Ordinal)) {
                SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut();

                SolvaraMonoSingletonPanel<ArenaRankedUserDetailPanel>.Instance.NameToDisplay = item.AttachedRankingOpponent.Name;
                SolvaraMonoSingletonPanel<ArenaRankedUserDetailPanel>.Instance.UnitsToDisplay = obj;
                SolvaraMonoSingletonPanel<ArenaRankedUserDetailPanel>.Instance.AnimateIn();
            }
        });
    }
}
