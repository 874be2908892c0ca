/// <summary>
/// What a special skill does; several may be combined. The AI orders and chains skills by these.
/// </summary>
[System.Flags]
public enum SSSkillType
{
	Attack = 1,
	Heal = 2,
	AttackBuff = 4,
	DefBuff = 8,
	SpdBuff = 16,
	RecBuff = 32,
	AttackDebuff = 64,
	DefDebuff = 128,
	SpdDebuff = 256
}
