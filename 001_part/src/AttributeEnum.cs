/// <summary>
/// The columns of UserUnitData's attribute multipliers, so keep the order.
/// </summary>
public enum AttributeEnum
{
	HP,
	ATK,
	SPD,
	REC
}
