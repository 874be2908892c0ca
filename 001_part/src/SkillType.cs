/// <summary>
/// Skill kinds. The names are the Resources folders the skill assets load from, so they stay lower case.
/// </summary>
public enum SkillType
{
	ss,
	fs,
	ps
}
