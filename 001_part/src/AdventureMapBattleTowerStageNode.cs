/*
 * A Battle Tower stage node on the map. It labels itself with its NodeId as the stage number and
 * pulses when it is the player's current stage. On click it moves the marker there and then opens
 * the Battle Tower panel on the Stage tab for this stage. Each Initialise call adds another click
 * handler.
 */
using UnityEngine;

[SelectionBase]
public class AdventureMapBattleTowerStageNode : AdventureMapNode {

	public int StageNum {
		get { return NodeId; }
	}

	public override void Initialise() {
		TextMesh.text = "Stage " + StageNum;

		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum == StageNum) {
			AnimateHasOutstandingStage ();
		}

		UIItem.OnClick += HandleOnClick;
	}

	private void HandleOnClick() {
		SolvaraMonoSingleton<AdventureMap>.Instance.HandlePlayerMoveToNode (this, delegate {
			// When the season is stale or no stage data is loaded, the stage summary is fetched
			// first, and the panel opens in its callback whatever the result flag.
			if(SolvaraMonoSingleton<BattleTowerService>.Instance.CurSeason != SolvaraMonoSingleton<BattleTowerService>.Instance.CurDataSeason ||
				SolvaraMonoSingleton<BattleTowerService>.Instance.CurStageData == null) {
				SolvaraMonoSingleton<BattleTowerService>.Instance.GetCurStageSummary(true, delegate(bool a) {
					SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay = StageNum;
					SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.AnimateIn();
					SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.HandleSetTab(BattleTowerPanel.Tabs.Stage);
				});
			} else {
				SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay = StageNum;
				SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.AnimateIn();
				SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.HandleSetTab(BattleTowerPanel.Tabs.Stage);
			}
		}, false, true);
	}
}
