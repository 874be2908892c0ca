/*
 * Builds the tab's reward row once. On tall screens it first extends the lower mask, background
 * frame and scroll area by 240 units. It then shows one icon per entry in the battle tower
 * service's reward pool, using the template for the first entry and a clone for each later one.
 * Unit and shard rewards take their sprite from the unit's icon collection and open the unit
 * description panel when clicked; other rewards use a sprite from the GUI collection.
 */
using System;
using UnityEngine;

public class BattleTowerRulesAndRewardsTab : SolvaraMonoBehaviour
{
	[SerializeField]
	private BattleTowerRulesAndRewardsTabRewardIcon _iconTemplate;

	[SerializeField]
	private tk2dUIScrollableArea _scrollArea;

	[SerializeField]
	private tk2dSlicedSprite _backgroundFrame;

	[SerializeField]
	private Transform _btmMaskTransform;

	[SerializeField]
	private tk2dSpriteCollectionData _guiCollection;

	private bool _isInitialised;

	public void Initialise()
	{
		// Repeat calls do nothing, so clones and click handlers are never added twice.
		if (!_isInitialised)
		{
			this._isInitialised = true;
			// An aspect ratio above 1.75 (for example 1920/1080 ≈ 1.78) counts as a tall screen.
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				Vector3 localPosition = this._btmMaskTransform.localPosition;
				localPosition.y -= 240f;
				this._btmMaskTransform.localPosition = localPosition;
				localPosition = this._backgroundFrame.dimensions;
				// The frame grows by the same 240 units that the mask moved down.
				localPosition.y += 240f;
				this._backgroundFrame.dimensions = localPosition;
				this._scrollArea.VisibleAreaLength += 240f;
			}
			RewardData[] rewardPool = SolvaraMonoSingleton<BattleTowerService>.Instance.RewardPool;
			if (rewardPool != null)
			{
				// An empty pool hides the template, because the loop never fills it.
				if (rewardPool.Length <= 0)
				{
					this._iconTemplate.gameObject.SetActive(false);
				}
				for (int i = 0; i < rewardPool.Length; i++)
				{
					BattleTowerRulesAndRewardsTabRewardIcon battleTowerRulesAndRewardsTabRewardIcon = this._iconTemplate;
					// Index 0 fills the template itself; later indexes clone it under the same
					// parent.
					if (i > 0)
					{
						battleTowerRulesAndRewardsTabRewardIcon = UnityEngine.Object.Instantiate<BattleTowerRulesAndRewardsTabRewardIcon>(this._iconTemplate, this._iconTemplate.transform.position, Quaternion.identity);
						battleTowerRulesAndRewardsTabRewardIcon.transform.parent = this._iconTemplate.transform.parent;
					}
					if (rewardPool[i].Type == RewardData.RewardTypeEnum.Unit || rewardPool[i].Type == RewardData.RewardTypeEnum.Shard)
					{
						// Each loop pass declares a new local, so each click handler opens its own
						// unit.
						int unitNum = rewardPool[i].Params[0];
						tk2dSpriteCollectionData itemCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitNum);
						battleTowerRulesAndRewardsTabRewardIcon.Icon.SetSprite(itemCollection, rewardPool[i].Params[0].ToString());
						battleTowerRulesAndRewardsTabRewardIcon.Btn.OnClick += delegate
						{
							SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance;
							SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowVirtualUnit;
							SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = new UserUnitData
							{
								UnitNum = unitNum
							};
							SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn(0f);
						};
					}
					else
					{
						battleTowerRulesAndRewardsTabRewardIcon.Icon.SetSprite(this._guiCollection, rewardPool[i].ItemIcon);
					}
					battleTowerRulesAndRewardsTabRewardIcon.QtyTextMesh.text = string.Empty;
					string iconOverlay = rewardPool[i].IconOverlay;
					// An icon without an overlay hides its overlay sprite.
					if (iconOverlay == null)
					{
						battleTowerRulesAndRewardsTabRewardIcon.IconOverlay.gameObject.SetActive(false);
					}
					else
					{
						battleTowerRulesAndRewardsTabRewardIcon.IconOverlay.gameObject.SetActive(true);
						battleTowerRulesAndRewardsTabRewardIcon.IconOverlay.SetSprite(iconOverlay);
					}
					Vector3 localPosition = battleTowerRulesAndRewardsTabRewardIcon.transform.localPosition;
					// Icons sit 120 units apart, centred on zero. For 3 rewards, x is -120, 0 and
					// 120.
					localPosition.x = 120f * ((float)i) - ((float)(rewardPool.Length - 1)) * 60f;
					battleTowerRulesAndRewardsTabRewardIcon.transform.localPosition = localPosition;
				}
			}
		}
	}
}
