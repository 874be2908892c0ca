/// <summary>
/// A unit's attribute type: the rows of UserUnitData's attribute multipliers, so keep the order.
/// </summary>
public enum AttributeTypeEnum
{
	None,
	Attack,
	Speed,
	Intel,
	Def,
	Tank,
	DPS,
	Mage,
	Balance
}
