/// <summary>
/// Statuses that StatusTypeHelper puts on a target.
/// </summary>
public enum StatusTypeEnum
{
	Poison,
	Bleed
}
