/*
 * Holds the unit icons of one recycled row in UnitsSelectionGrid.
 */
using UnityEngine;

public class UnitsSelectionGridScrollItemRow : SolvaraMonoBehaviour {
    public UnitSelectionGridUnitIcon[]		UnitIcons;
}
