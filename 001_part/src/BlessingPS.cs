/// <summary>
/// The passive of a Bless unit. It does nothing in battle: fused into another unit, the Bless
/// unit raises that unit's blessing of AttributeType by one, up to BlessMaxLevel blessings.
/// </summary>
public class BlessingPS : PassiveSkillBase
{
	public AttributeEnum AttributeType;

	public int BlessMaxLevel = 5;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Fuse into a unit to bless its " + AttributeType + " by one level (up to " + BlessMaxLevel + " blessings).";
	}
}
