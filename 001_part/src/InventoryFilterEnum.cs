/// <summary>
/// How the unit inventory is sorted. UnitsInventoryPanel.SortColours has one colour per value, in this order.
/// </summary>
public enum InventoryFilterEnum
{
	HP,
	ATK,
	RARE,
	LVL,
	ELEM,
	REC,
	SPD,
	COST,
	TIME
}
