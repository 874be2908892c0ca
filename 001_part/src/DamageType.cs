/// <summary>
/// What dealt a hit: a strike, a support (FS), special (SS) or passive (PS) skill, or a passive attack (PA).
/// </summary>
public enum DamageType
{
	Strike,
	FS,
	SS,
	PS,
	PA
}
