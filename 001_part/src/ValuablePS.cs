/// <summary>
/// Passive skill that only supplies a description.
/// </summary>
public class ValuablePS : PassiveSkillBase
{
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "May be sold for an abundance of coins!";
	}
}
