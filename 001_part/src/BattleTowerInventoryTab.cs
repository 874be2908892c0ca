/*
 * Shows the player's units in a grid for choosing a Battle Tower team member. Slot 0 is a "remove"
 * icon, and slots 1 and up map to the user's units. Initialise subscribes to the grid once, then
 * on every call it re-sorts the units and redraws the grid. The grid asks
 * HandleOnUnitIconNeedUpdate to draw each slot and reports clicks to HandleOnUnitClicked. A click
 * equips the unit on the stage tab, or for a fatigued unit opens a dialog to pay gems. Each dialog
 * subscribes a pair of OK/Cancel handlers, and whichever runs removes both.
 */
using System;
using System.Linq;
using UnityEngine;
using TMPro;

public class BattleTowerInventoryTab : SolvaraMonoBehaviour
{
	[SerializeField]
	private tk2dUIItem		_sortBtn;
	[SerializeField]
	private TextMeshPro		_sortBtnText;
	[SerializeField]
	private UnitsSelectionGrid _unitsSelectionGrid;
	[SerializeField]
	private tk2dSlicedSprite _backgroundFrame;
	[SerializeField]
	private Transform _btmMaskTransform;
	/// <summary>
	/// Guards the one-time subscriptions and layout changes in Initialise, so repeated calls don't
	/// add duplicate handlers or grow the layout again.
	/// </summary>
	private bool _isInitialised = false;
	/// <summary>
	/// These sprite ids are static and shared by every instance; -1 means the lookup has not run
	/// yet.
	/// </summary>
	private static int _removeIconSpriteId = -1;
	private static int _lockedOverlayIconSpriteId = -1;
	private static int _leaderOverlayIconSpriteId = -1;
	/// <summary>
	/// Holds the clicked unit between opening the fatigue dialog and its OK handler, which reads
	/// the unit's MongoId.
	/// </summary>
	private UserUnitData _unitToRemoveFatique;
	/// <summary>
	/// Can be called every time the tab is shown: grid setup and event wiring run once, while the
	/// sort label, unit order and grid contents are refreshed on each call.
	/// </summary>
	public void Initialise()
	{
		if (!_isInitialised)
		{
			_isInitialised = true;

			// Only the remove id is tested because all three ids are filled together in this
			// block.
			if (_removeIconSpriteId < 0)
			{
				_removeIconSpriteId = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("remove");
				_lockedOverlayIconSpriteId = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("lock");
				_leaderOverlayIconSpriteId = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("leader");
			}

			_unitsSelectionGrid.Initialise();
			_unitsSelectionGrid.OnUnitIconNeedUpdate += HandleOnUnitIconNeedUpdate;
			_unitsSelectionGrid.OnUnitClicked += HandleOnUnitClicked;
			_sortBtn.OnClick += HandleSortBtnOnClick;

			// On tall screens (height/width above 1.75, e.g. 1920/1080 ≈ 1.78) the mask moves down
			// 255 units and the frame and scroll area grow by 255, so all three stay lined up.
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				var swap = _btmMaskTransform.localPosition;
				swap.y -= 255f;
				_btmMaskTransform.localPosition = swap;

				var swap2 = (Vector3) _backgroundFrame.dimensions;
				swap2.y += 255f;
				_backgroundFrame.dimensions = swap2;

				_unitsSelectionGrid.QuickScrollArea.ScrollableArea.VisibleAreaLength += 255f;

			}
		}

		_sortBtnText.text = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter.ToString();
		// The sort label colour is picked from SortColours by the enum's integer value, so that
		// array needs an entry for every filter value.
		_sortBtnText.color = UnitsInventoryPanel.SortColours[(int) SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];

		_unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value = _unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value;


		// Sorting before Refresh keeps grid slot indexes in step with the sorted unit list that
		// HandleOnUnitIconNeedUpdate reads.
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();

		Refresh();
	}

	/// <summary>
	/// Resizes the grid to the current unit count and redraws it, passing bruteForce on to the
	/// grid's own Refresh.
	/// </summary>
	void Refresh(bool bruteForce = true)
	{
		// Rows of five, one extra slot counted for the remove icon. For example, 10 units give 10
		// / 5 + 1 = 3.
		var contentLength = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count / 5 + 1;

		_unitsSelectionGrid.SetContentLength(contentLength);

		_unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value = _unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value;
		_unitsSelectionGrid.Refresh(bruteForce);
	}

	/// <summary>
	/// The success flag returned by the mode handler is not used here.
	/// </summary>
	void HandleOnUnitClicked(int iconIdx, UnitSelectionGridUnitIcon icon)
	{
		HandleOnUnitClicked_SelectTeamMemberMode(iconIdx, icon);
	}

	// returns true if successfully changed
	bool HandleOnUnitClicked_SelectTeamMemberMode(int iconIdx, UnitSelectionGridUnitIcon icon)
	{

		// don't do anything if icon already exists in b tower squad


		if (icon.AssociatedPlayerUnitData != null)
		{
			// A unit already on the stage tab's team, matched by reference, ignores clicks. Slot 0
			// has no associated unit, so it skips this check.
			for (int i = 0; i < SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageTab.Team.Length; i++)
			{
				if (SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageTab.Team[i] == icon.AssociatedPlayerUnitData)
				{
					return false;
				}
			}
		}

		// Slot 0 clears the equipped unit on the stage tab and switches back to it.
		if (iconIdx == 0)
		{
			SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageTab.SetEquippedUnit(null);
			SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.HandleSetTab(BattleTowerPanel.Tabs.Stage);
			return true;
		}
		else
		{
			// A unit whose MongoId is in BattleTowerService's UsedUnits is fatigued. Instead of
			// being equipped, it opens a dialog asking to pay
			// GameGlobals.BattleTowerRemoveFatigueGemReq gems.
			if (SolvaraMonoSingleton<BattleTowerService>.Instance.UsedUnits.ContainsKey(icon.AssociatedPlayerUnitData.MongoId))
			{
				_unitToRemoveFatique = icon.AssociatedPlayerUnitData;
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(
					"Battle Tower",
					"Remove fatigue from this Sphere for " + GameGlobals.BattleTowerRemoveFatigueGemReq + " gems?",
					"Ok",
					"Cancel", true, false);
				// These two handlers stay on the dialog buttons until one of them runs and removes
				// both.
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleRemoveFatiqueOkOnClick;
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleRemoveFatiqueCancelOnClick;
			}
			else
			{
				SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageTab.SetEquippedUnit(icon.AssociatedPlayerUnitData);
				SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.HandleSetTab(BattleTowerPanel.Tabs.Stage);
				return true;
			}

		}
		// Reached only on the fatigue-dialog path, where nothing has been equipped yet.
		return false;

	}



	/// <summary>
	/// Removes its handlers first so the dialog can be reused. With enough gems it asks the service
	/// to reset fatigue and reports the outcome; otherwise it offers the gem shop. This code only
	/// compares the gem count and does not subtract it.
	/// </summary>
	void HandleRemoveFatiqueOkOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleRemoveFatiqueOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleRemoveFatiqueCancelOnClick;

		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems >= GameGlobals.BattleTowerRemoveFatigueGemReq) // take gems
		{
			SolvaraMonoSingleton<BattleTowerService>.Instance.ResetFatique(
				_unitToRemoveFatique.MongoId,
				delegate(bool obj)
				{
					if (obj)
					{
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(
							"Battle Tower",
							"Fatigue removed!",
							"Ok",
							null, true, false);
						// Redraws the grid so the unit no longer shows the fatigue label.
						Refresh();
					}
					else
					{
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(
							"Battle Tower",
							"Failed to remove fatigue...",
							"Ok",
							null, true, false);
					}
				});
		}
		else // goto shop
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(
				"Battle Tower",
				"Not enough gems...\nDo you wish to purchase some?",
				"Ok",
				"Cancel", true, true);
			// The "not enough gems" dialog uses its own handler pair, removed the same way as the
			// fatigue pair.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandlePurchaseGemOnClick;
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandlePurchaseGemCancelOnClick;
		}
	}

	void HandleRemoveFatiqueCancelOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleRemoveFatiqueOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleRemoveFatiqueCancelOnClick;
	}


	void HandlePurchaseGemOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandlePurchaseGemOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandlePurchaseGemCancelOnClick;
		// Opens the shop directly on its gem section.
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn(0);
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Gems);
	}

	void HandlePurchaseGemCancelOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandlePurchaseGemOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandlePurchaseGemCancelOnClick;
	}


	/// <summary>
	/// Slot index maps to Units[iconIdx - 1]. For example, slot 3 shows Units[2], and with 10 units
	/// slot 11 gives 11 - 1 = 10, which is not below 10, so it is hidden. Slot 0 is always the
	/// remove icon.
	/// </summary>
	void HandleOnUnitIconNeedUpdate(int iconIdx, UnitSelectionGridUnitIcon icon)
	{
		if (iconIdx == 0)
		{
			icon.gameObject.SetActive(true);
			icon.IconOverlay.gameObject.SetActive(false);
			icon.Icon.gameObject.SetActive(true);

			// The remove sprite comes from the icon collection returned for unit number 1.
			icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _removeIconSpriteId);
			icon.CenterTextMesh.text = string.Empty;
			icon.LowerTextMesh.text = string.Empty;
			// Clearing the association lets a click on slot 0 skip the team check in the click
			// handler.
			icon.AssociatedPlayerUnitData = null;
			return;
		}

		if (iconIdx - 1 < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count) // Ensure we are in range
		{
			icon.gameObject.SetActive(true);
			icon.Icon.gameObject.SetActive(true);

			UserUnitData unit = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[iconIdx - 1];
			icon.AssociatedPlayerUnitData = unit;

			tk2dSpriteCollectionData collection =
				SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unit.UnitNum);

			// Sprites are named by unit number; when the lookup returns -1, the "unknown" sprite
			// from unit 1's collection is shown instead.
			int unitIconSpriteId = collection.GetSpriteIdByName(unit.UnitNum.ToString());

			if (unitIconSpriteId != -1)
			{
				icon.Icon.SetSprite(collection, unitIconSpriteId);
			}
			else
			{
				icon.Icon.SetSprite(
					SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), "unknown");
			}

			// Team membership wins over fatigue: a team unit shows "TEAM" in grey and its fatigue
			// is not checked.
			bool removedFromInventoryCos = false;
			for (int i = 0; i < SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageTab.Team.Length; i++)
			{
				if (SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageTab.Team[i] == icon.AssociatedPlayerUnitData)
				{
					removedFromInventoryCos = true;
					break;
				}
			}

			if (removedFromInventoryCos)
			{
				icon.CenterTextMesh.text = "TEAM";
				icon.CenterTextMesh.color = UnitsInventoryPanel.ColorTextSet;
				icon.Icon.color = UnitsInventoryPanel.ColorIconGrey;
			}
			else
			{
				// This label reads the user's BattleTower.UsedUnits, while the click handler reads
				// BattleTowerService's UsedUnits.
				var isFatigue =
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.UsedUnits.ContainsKey(
						unit.MongoId);

				if (isFatigue)
				{
					icon.CenterTextMesh.text = "FATG";
					icon.CenterTextMesh.color = UnitsInventoryPanel.ColorTextCost;
					icon.Icon.color = UnitsInventoryPanel.ColorIconGrey;
				}
				else
				{
					icon.CenterTextMesh.text = string.Empty;
					icon.Icon.color = Color.white;
				}
			}


			// The lower text and its colour follow the current inventory filter, matching the sort
			// button.
			icon.LowerTextMesh.text = UnitsInventoryPanel.FilterString(unit);
			icon.LowerTextMesh.color =
				UnitsInventoryPanel.SortColours[
					(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];

			// The leader overlay takes priority over the lock overlay; a unit that is neither has
			// its overlay hidden.
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(unit))
			{
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
			}
			else if (unit.Lock)
			{
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
			}
			else
			{
				icon.IconOverlay.gameObject.SetActive(false);
			}
		}
		else // Otherwise deactivate it
		{
			// Slots past the last unit are hidden and unlinked so a stale unit can't be clicked.
			icon.gameObject.SetActive(false);
			icon.AssociatedPlayerUnitData = null;
		}
	}

	/// <summary>
	/// Cycles through nine filter values with (value + 1) % 9, so 8 wraps to 0. It then re-sorts,
	/// redraws the grid and updates the button label.
	/// </summary>
	void HandleSortBtnOnClick()
	{
		int val = (int) SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter + 1;
		val %= 9;

		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter =
			(InventoryFilterEnum) val;

		SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();

		Refresh();


		_sortBtnText.text =
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter.ToString();
		_sortBtnText.color =
			UnitsInventoryPanel.SortColours[
				(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
	}


}
