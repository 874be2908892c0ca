/// <summary>
/// The unit numbers that the main menu tutorial gives and points at.
/// </summary>
public static class TutorialUnits
{
	public const int FUSION_UNIT = 13;
	public const int EVOLVE_UNIT = 14;
	public const int EVOLVE_MAT_1 = 15;
	public const int UNIT_AFTER_EVOLVE = 16;
}
