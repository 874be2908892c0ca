/// <summary>
/// How often a chapter's activation repeats (StageDataUtility.TotalSecondsInCycle).
/// </summary>
public enum CycleTypeEnum
{
	None,
	Daily,
	Weekly,
	OneOff
}
