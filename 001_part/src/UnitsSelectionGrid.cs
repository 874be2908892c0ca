/*
 * Shows a scrollable grid of unit icons by recycling a fixed set of row objects from a
 * tk2dUIQuickScrollableArea. Initialise must run before use: it subscribes to the scroll area's
 * row refresh and attaches a click handler to every icon in every recycled row. When a row is
 * refreshed, each icon is passed to OnUnitIconNeedUpdate with its flat item index so the owner can
 * fill it. A click maps the icon's recycled slot back to that flat index and raises OnUnitClicked.
 * The tutorial methods lock scrolling, bring chosen icons forward in z and parent a pointer sprite
 * to one; TutorialUnitCleanUp undoes this for the first two rows.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitsSelectionGrid : MonoBehaviour {
    [SerializeField]
    private tk2dUIQuickScrollableArea _unitsQuickScroll;

    //————————————————————————————————————————————————————————————————————————————————————

    public event OnUnitIconEventHandler OnUnitIconNeedUpdate;

    //————————————————————————————————————————————————————————————————————————————————————

    public event OnUnitIconEventHandler OnUnitClicked;

    //————————————————————————————————————————————————————————————————————————————————————

    public UnitSelectionGridUnitIcon	IconTemplate {
        // Returns the first icon of the scroll area's row template, so the template must hold at
        // least one icon.
        get {
            UnitsSelectionGridScrollItemRow rowTemplate = (UnitsSelectionGridScrollItemRow) _unitsQuickScroll.ScrollItemTemplate;

            return rowTemplate.UnitIcons[0];
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public tk2dUIQuickScrollableArea	QuickScrollArea {
        get {
            return _unitsQuickScroll;
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public void Initialise() {
        _unitsQuickScroll.Initialise();
        _unitsQuickScroll.OnUpdateScrollItem += HandleOnUpdateScrollItem;

        for (int row = 0; row < _unitsQuickScroll.ScrollListItemInstances.Length; ++row) {
            // Row and column are copied into locals so that each click closure captures its own
            // values rather than the shared loop variables.
            int rowIdx = row;
            UnitsSelectionGridScrollItemRow scrollItem = (UnitsSelectionGridScrollItemRow) _unitsQuickScroll.ScrollListItemInstances[row];

            for (int col = 0; col < scrollItem.UnitIcons.Length; ++col) {
                UnitSelectionGridUnitIcon unitIcon = scrollItem.UnitIcons[col];
                int colIdx = col;

                scrollItem.UnitIcons[col].UIItem.OnClick += () => {
                    // Slot F % N is treated as holding content row F, where F is the first
                    // displayed row and N the number of recycled rows. For example, with N 4 and F
                    // 6, slot 3 column 1 gives (3 - 2 + 6) * 5 + 1 = 36, which is row 7. The 5 is
                    // the number of icons per row and must match the UnitIcons.Length used by
                    // HandleOnUpdateScrollItem.
                    int firstScrollListItemIdx = _unitsQuickScroll.CurDisplayedFirstElemIndex % _unitsQuickScroll.ScrollListDisplayCount;
                    int itemIdx = (rowIdx - firstScrollListItemIdx + _unitsQuickScroll.CurDisplayedFirstElemIndex) * 5 + colIdx;
                    // Slots before F % N have wrapped around and hold later rows, so a full cycle
                    // of N * 5 items is added. Slot 0 column 1 in the example above becomes 21 +
                    // 20 = 41, which is row 8.
                    if (rowIdx < _unitsQuickScroll.CurDisplayedFirstElemIndex % _unitsQuickScroll.ScrollListDisplayCount) {
                        itemIdx += _unitsQuickScroll.ScrollListDisplayCount * 5;
                    }

                    if (OnUnitClicked != null) {
                        OnUnitClicked(itemIdx, unitIcon);
                    }
                };
            }
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public void Refresh(bool bruteForce = true) {
        _unitsQuickScroll.RefreshContent(bruteForce);
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public void SetContentLength(int numRows) {
        // Takes a number of rows, not units: 12 units at five per row need 3 rows.
        _unitsQuickScroll.SetContentLength(numRows);
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public void Clear() {
        // Only drops each icon's unit data; the content length and the display are left unchanged
        // until the next refresh.
        for (int rowIdx = 0; rowIdx < _unitsQuickScroll.ScrollListItemInstances.Length; ++rowIdx) {
            UnitsSelectionGridScrollItemRow scrollItem = (UnitsSelectionGridScrollItemRow) _unitsQuickScroll.ScrollListItemInstances[rowIdx];

            for (int colIdx = 0; colIdx < scrollItem.UnitIcons.Length; ++colIdx) {
                scrollItem.UnitIcons[colIdx].AssociatedPlayerUnitData = null;
            }
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    private void HandleOnUpdateScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItem) {

        UnitsSelectionGridScrollItemRow scrollItemCast = (UnitsSelectionGridScrollItemRow) scrollItem;

        for (int i = 0; i < scrollItemCast.UnitIcons.Length; ++i) {
            // Here rowIdx is the content row, not the recycled slot, so row 3 with five icons
            // yields item indices 15 to 19.
            int itemIdx = i + rowIdx * scrollItemCast.UnitIcons.Length;

            if (OnUnitIconNeedUpdate != null) {
                OnUnitIconNeedUpdate(itemIdx, scrollItemCast.UnitIcons[i]);
            }
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public delegate void 		OnUnitIconEventHandler(int iconIdx, UnitSelectionGridUnitIcon icon);

    //————————————————————————————————————————————————————————————————————————————————————

    // TUTORIAL DIALOGUE 1
    public void TutorialUnitSetup(float zPos, tk2dSprite pointerSprite, List<UserUnitData> selectedUnits = null) {
        // Scrolling stays off so the highlighted icon stays under the pointer until
        // TutorialUnitCleanUp turns it back on.
        _unitsQuickScroll.ScrollableArea.enabled = false;

        // This branch runs when a Fusion or Evolve panel exists and is showing. Only the first two
        // recycled rows are searched, the same rows the cleanup resets.
        if ((SolvaraMonoSingletonPanel<FusionPanel>.Reference != null && SolvaraMonoSingletonPanel<FusionPanel>.Reference.IsShowing) || (SolvaraMonoSingletonPanel<EvolvePanel>.Reference != null && SolvaraMonoSingletonPanel<EvolvePanel>.Reference.IsShowing)) {
            int count = Mathf.Min(_unitsQuickScroll.ScrollListItemInstances.Length, 2);
            for (int rowIdx = 0; rowIdx < count; ++rowIdx) {
                UnitsSelectionGridScrollItemRow scrollItem = (UnitsSelectionGridScrollItemRow) _unitsQuickScroll.ScrollListItemInstances[rowIdx];

                for (int colIdx = 0; colIdx < scrollItem.UnitIcons.Length; ++colIdx) {
                    if (scrollItem.UnitIcons[colIdx].gameObject.activeSelf) {
                        // Fusion: the first icon holding FUSION_UNIT gets the pointer and ends
                        // that row's scan. The break leaves only the inner loop, so the second row
                        // is still searched and a match there takes the pointer.
                        if (SolvaraMonoSingletonPanel<FusionPanel>.Instance.IsShowing && scrollItem.UnitIcons[colIdx].AssociatedPlayerUnitData.UnitNum == TutorialUnits.FUSION_UNIT) {
                            Transform unit = scrollItem.UnitIcons[colIdx].transform;
                            unit.position = new Vector3(unit.position.x, unit.position.y, zPos);
                            scrollItem.UnitIcons[colIdx].DisableUnitDescription = true;
                            pointerSprite.transform.parent = unit;
                            break;
                        } else if (SolvaraMonoSingletonPanel<EvolvePanel>.Instance.IsShowing && scrollItem.UnitIcons[colIdx].AssociatedPlayerUnitData.UnitNum == TutorialUnits.EVOLVE_MAT_1) {
                            Transform unit = scrollItem.UnitIcons[colIdx].transform;
                            unit.position = new Vector3(unit.position.x, unit.position.y, zPos);
                            scrollItem.UnitIcons[colIdx].DisableUnitDescription = true;
                            if (selectedUnits.Count == 0) {
                                pointerSprite.transform.parent = unit;
                            }
                        }
                    }
                }
            }
        } else {
            // ViewUnits mode searches only the first recycled row. It picks the first icon whose
            // unit number is above 12 and is not UNIT_AFTER_EVOLVE.
            if (SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode == UnitsInventoryPanel.ModeEnum.ViewUnits) {
                UnitsSelectionGridScrollItemRow scrollItem = (UnitsSelectionGridScrollItemRow) _unitsQuickScroll.ScrollListItemInstances[0];
                for (int i = 0; i < scrollItem.UnitIcons.Length; ++i) {
                    if (scrollItem.UnitIcons[i].AssociatedPlayerUnitData != null && scrollItem.UnitIcons[i].AssociatedPlayerUnitData.UnitNum > 12 && scrollItem.UnitIcons[i].AssociatedPlayerUnitData.UnitNum != TutorialUnits.UNIT_AFTER_EVOLVE) {
                        Transform unit = scrollItem.UnitIcons[i].transform;
                        unit.position = new Vector3(unit.position.x, unit.position.y, zPos);
                        scrollItem.UnitIcons[i].DisableUnitDescription = true;
                        pointerSprite.transform.parent = unit;
                        break;
                    }
                }
            } else {
                // Any other inventory mode points at the first icon in the first recycled row that
                // holds EVOLVE_UNIT.
                UnitsSelectionGridScrollItemRow scrollItem = (UnitsSelectionGridScrollItemRow) _unitsQuickScroll.ScrollListItemInstances[0];
                for (int i = 0; i < scrollItem.UnitIcons.Length; ++i) {
                    if (scrollItem.UnitIcons[i].AssociatedPlayerUnitData != null && scrollItem.UnitIcons[i].AssociatedPlayerUnitData.UnitNum == TutorialUnits.EVOLVE_UNIT) {
                        Transform unit = scrollItem.UnitIcons[i].transform;
                        unit.position = new Vector3(unit.position.x, unit.position.y, zPos);
                        scrollItem.UnitIcons[i].DisableUnitDescription = true;
                        pointerSprite.transform.parent = unit;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets the first two rows, the most that the Fusion and Evolve search touches. Setup changed
    /// world z, while this sets local z back to -1 for every icon there, whether or not it was
    /// moved. The pointer sprite keeps the parent it was given.
    /// </summary>
    public void TutorialUnitCleanUp() {
        _unitsQuickScroll.ScrollableArea.enabled = true;

        int count = Mathf.Min(_unitsQuickScroll.ScrollListItemInstances.Length, 2);
        for (int rowIdx = 0; rowIdx < count; ++rowIdx) {
            UnitsSelectionGridScrollItemRow scrollItem = (UnitsSelectionGridScrollItemRow) _unitsQuickScroll.ScrollListItemInstances[rowIdx];

            for (int colIdx = 0; colIdx < scrollItem.UnitIcons.Length; ++colIdx) {
                scrollItem.UnitIcons[colIdx].DisableUnitDescription = false;
                scrollItem.UnitIcons[colIdx].transform.localPosition = new Vector3(scrollItem.UnitIcons[colIdx].transform.localPosition.x, scrollItem.UnitIcons[colIdx].transform.localPosition.y, -1);
            }
        }
    }
}
