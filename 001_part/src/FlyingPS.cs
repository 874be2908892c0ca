/// <summary>
/// Lets this unit move through enemies and adds flat SPD. Both are applied once in Init by raising
/// values in the unit's status parameters.
/// </summary>
public class FlyingPS : PassiveSkillBase
{
	public int BaseSpdIncrease = 10;

	public int SpdGainPerLvl = 1;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		int num = this.BaseSpdIncrease + this.SpdGainPerLvl * (skillLvl - 1);
		return "Unit passes through enemies when moving. SPD increased by " + num + ".";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		// This is a counter rather than a flag, so other sources can add to it as well.
		unitEntity.StatusControl.Parameters.FlyingStack++;
		// At the default values, level 5 adds 10 + 1 × 4 = 14 SPD.
		unitEntity.StatusControl.Parameters.SpdBonus += this.BaseSpdIncrease + this.SpdGainPerLvl * (skillLvl - 1);
	}
}
