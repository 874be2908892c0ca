/// <summary>
/// The stats a skill modifies; several may be combined (ModifierTypeHelper).
/// </summary>
[System.Flags]
public enum ModifierTypeEnum
{
	ATK = 1,
	DEF = 2,
	SPD = 4,
	REC = 8,
	HP = 16,
	DMG = 32
}
