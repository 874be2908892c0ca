/*
 * Shows the player's own Battle Tower standing and a scrolling ranking list, both read from
 * BattleTowerService. Initialise sets up the scroll area once, then on every call rewrites the
 * header texts, returns the list to the top and sets its length to the ranking count. The scroll
 * area calls HandleOnUpdateScrollItem to fill each visible row.
 */
using UnityEngine;
using TMPro;

public class BattleTowerLeaderboardsTab : SolvaraMonoBehaviour
{
	[SerializeField]
	private tk2dUIQuickScrollableArea _quickScroll;
	[SerializeField]
	private TextMeshPro _nameTextMesh;
	[SerializeField]
	private TextMeshPro _stageNTurnsTextMesh;
	[SerializeField]
	private TextMeshPro _rankCountTextMesh;
	private bool _isInitialised = false;

	public void Initialise()
	{

		if (!_isInitialised)
		{
			_isInitialised = true;

			_quickScroll.Initialise();
			// Tall screens (height/width above 1.75) get 240 more units of visible list.
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				_quickScroll.ScrollableArea.VisibleAreaLength += 240f;
			}
			_quickScroll.OnUpdateScrollItem += HandleOnUpdateScrollItem;
		}

		_nameTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name;

		// With no stage reached the line is blank. For example, stage 12 with 1 turn gives "Stage
		// 12  / 1 Turn taken", and zero turns leaves only "Stage 12 ".
		if (SolvaraMonoSingleton<BattleTowerService>.Instance.MyFurthestStage > 0)
		{
			_stageNTurnsTextMesh.text = 
				"Stage " + SolvaraMonoSingleton<BattleTowerService>.Instance.MyFurthestStage + " " +
				(SolvaraMonoSingleton<BattleTowerService>.Instance.MyTurnsTaken > 0 
					? " / " + SolvaraMonoSingleton<BattleTowerService>.Instance.MyTurnsTaken + (SolvaraMonoSingleton<BattleTowerService>.Instance.MyTurnsTaken > 1 ? " Turns taken" : " Turn taken") 
					: string.Empty); 
			
		}
		else
		{
			_stageNTurnsTextMesh.text = string.Empty;
		}

		// A rank of zero or below shows "-"; otherwise the "n0" format adds group separators.
		if (SolvaraMonoSingleton<BattleTowerService>.Instance.MyRank <= 0)
		{
			_rankCountTextMesh.text = "-";
		}
		else
		{
			_rankCountTextMesh.text = SolvaraMonoSingleton<BattleTowerService>.Instance.MyRank.ToString("n0");
		}




		_quickScroll.ScrollableArea.SetScrollPercentWithoutEvent(0f);
		_quickScroll.RefreshContent(true);
		_quickScroll.SetContentLength(SolvaraMonoSingleton<BattleTowerService>.Instance.RankingList.Count);
	}

	void HandleOnUpdateScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItem)
	{

		var rankingList = SolvaraMonoSingleton<BattleTowerService>.Instance.RankingList;

		// Rows at or past the ranking count are hidden.
		if (rowIdx < rankingList.Count)
		{

			int itemIdx = rowIdx;
			BattleTowerRankedUserData rankedUserData = rankingList[itemIdx];

			var scrollItemCasted = scrollItem as BattleTowerLeaderboardsTabScrollItem;
		

			scrollItemCasted.RankingTextMesh.text = rankedUserData.Rank.ToString();
			scrollItemCasted.StageTextMesh.text = rankedUserData.StageNum.ToString();
			scrollItemCasted.NameTextMesh.text = rankedUserData.Name;
			// A TurnsTaken of 1 or less uses the singular "Turn taken".
			scrollItemCasted.TurnsTextMesh.text = "Lv "+ rankedUserData.CalculateCurLvl().ToString() +" / " + rankedUserData.TurnsTaken.ToString("n0") + (rankedUserData.TurnsTaken > 1 ? " Turns taken" : " Turn taken");

			scrollItemCasted.gameObject.SetActive(true);
		}
		else
		{
			scrollItem.gameObject.SetActive(false);
		}

	}


}
