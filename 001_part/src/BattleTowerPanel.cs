/*
 * The Battle Tower screen, holding four tabs with at most one of them active. HandleSetTab
 * activates only the requested tab and calls its Initialise each time. The first AnimateIn hooks
 * up the back button and opens the stage tab. Back on any other tab returns to the stage tab, and
 * back on the stage tab closes the panel.
 */
using UnityEngine;

public class BattleTowerPanel : NonStackablePanel<BattleTowerPanel>
{
	public BattleTowerStageTab StageTab;
	public BattleTowerInventoryTab InventoryTab;
	public BattleTowerLeaderboardsTab BattleTowerLeaderboardsTab;
	public BattleTowerRulesAndRewardsTab BattleTowerRulesAndRewardsTab;

	public int StageNumToDisplay{ get;  set; }
	private bool _isInitialised = false;


	/// <summary>
	/// Null matches no tab, so HandleSetTab(Tabs.Null) deactivates all four.
	/// </summary>
	public enum Tabs
	{
		Null,
		Stage,
		Inventory,
		Rankings,
		RulesAndRewards,
	}

	public void HandleSetTab(Tabs tab)
	{

		StageTab.gameObject.SetActive(tab == Tabs.Stage);
		if(tab == Tabs.Stage) StageTab.Initialise();

		InventoryTab.gameObject.SetActive(tab == Tabs.Inventory);
		if (tab == Tabs.Inventory) InventoryTab.Initialise();

		BattleTowerLeaderboardsTab.gameObject.SetActive(tab == Tabs.Rankings);
		if (tab == Tabs.Rankings) BattleTowerLeaderboardsTab.Initialise();

		BattleTowerRulesAndRewardsTab.gameObject.SetActive(tab == Tabs.RulesAndRewards);
		if (tab == Tabs.RulesAndRewards) BattleTowerRulesAndRewardsTab.Initialise();

	}

	public override void AnimateIn(float offset = 0f)
	{

		base.AnimateIn(offset);
		// The back-button handler is added only once, so reopening the panel doesn't stack
		// handlers.
		if (!_isInitialised)
		{
			_isInitialised = true;

			_backBtn.OnClick += ()=>{
				if (InventoryTab.gameObject.activeSelf || 
					BattleTowerLeaderboardsTab.gameObject.activeSelf ||
					BattleTowerRulesAndRewardsTab.gameObject.activeSelf)  HandleSetTab( Tabs.Stage);
				else AnimateOut(true);
			};


			HandleSetTab( Tabs.Stage);
		}



	}
}
