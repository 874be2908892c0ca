/// <summary>
/// Reduces support skill damage that this unit takes from sources of its own element. It subtracts
/// a level-scaled share of both damage parts from AdditionalDmg before the hit lands.
/// </summary>
public class ElementalShellPS : PassiveSkillBase
{
	public float PercentageDmgReduction;

	public float PercentGain;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Receives " + (this.PercentageDmgReduction + this.PercentGain * (float)(skillLvl - 1)).ToString("#0.#%") + " less damage from support skill hits of enemies that are of the same element as itself.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		unitEntity.BeforeTakingDamage += delegate(DamageObject obj)
		{
			if (obj.DamageType == DamageType.FS)
			{
				ElementEnum? element = obj.Element;
				// The null test is needed because GetValueOrDefault turns a missing element into
				// the enum's default value, and that value could equal this unit's element.
				if ((element.GetValueOrDefault() == unitEntity.AssignedUnitData.Elem) && element != null)
				{
					int num = Utility.FloatToInt((float)obj.OriginalDmg * (this.PercentageDmgReduction + this.PercentGain * (float)(skillLvl - 1)));
					int num2 = Utility.FloatToInt((float)obj.AdditionalDmg * (this.PercentageDmgReduction + this.PercentGain * (float)(skillLvl - 1)));
					// The combined reduction is taken from AdditionalDmg only, so that field can
					// go below zero while OriginalDmg stays as it was.
					obj.AdditionalDmg -= num + num2;
				}
			}
		};
	}
}
