/// <summary>
/// Cuts the damage this unit takes from attackers that are weak to this unit's element. It does
/// this by subtracting a level-scaled fraction through the damage object's AdditionalDmg before the
/// hit resolves.
/// </summary>
public class ElementalAdvantagePS : PassiveSkillBase
{
	public float PercentageDmgReduction;

	public float PercentGain;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Further reduces damage by attacks from the element this unit is strong against by " + (this.PercentageDmgReduction + this.PercentGain * (float)(skillLvl - 1)).ToString("#0.#%") + ".";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);

		unitEntity.BeforeTakingDamage += delegate(DamageObject obj)
		{
			if (obj.Originator == null)
			{
				return;
			}
			// Both damage parts are scaled and the total comes off AdditionalDmg alone. At a
			// fraction of 0.25, OriginalDmg 1000 and AdditionalDmg 200 give 250 + 50, which leaves
			// AdditionalDmg at -100.
			if (obj.Originator.IsWeakToElement(unitEntity.AssignedUnitData.Elem))
			{
				int num = Utility.FloatToInt((float)obj.OriginalDmg * (this.PercentageDmgReduction + this.PercentGain * (float)(skillLvl - 1)));
				int num2 = Utility.FloatToInt((float)obj.AdditionalDmg * (this.PercentageDmgReduction + this.PercentGain * (float)(skillLvl - 1)));
				obj.AdditionalDmg -= num + num2;
			}
		};
	}
}
