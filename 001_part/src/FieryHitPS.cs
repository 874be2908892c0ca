/*
 * Gives support skill damage dealt by this unit a chance to lower the target's DEF for a number of
 * turns. A handler on AfterDamageTarget filters for FS damage, rolls a per-unit seeded generator
 * and applies a negative DEF modifier.
 */
using System;
using UnityEngine;

public class FieryHitPS : PassiveSkillBase
{
	public float PercentChance = 10f;

	public float PercentGainPerLvl = 1f;

	public float DamageTakenIncrease = 0.1f;

	public int Duration = 2;
	
	private UnityRandom _random;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return string.Concat(new object[]
		{
			"Support skill attacks have a ",
			(this.PercentChance + this.PercentGainPerLvl * (float)(skillLvl - 1)).ToString("#0.#%"),
			" chance to increase the damage taken by enemies by ",
			this.DamageTakenIncrease.ToString("#0.#%"),
			" for ",
			this.Duration,
			(this.Duration <= 1) ? " turn." : " turns."
		});
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		
		this._random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

		unitEntity.AfterDamageTarget += this.HandleAfterDamageTarget;
	}

	private void HandleAfterDamageTarget(DamageObject dmgObj)
	{
		// Non-support damage returns before the roll, so only FS hits use up random values.
		if (dmgObj.Target == null || dmgObj.DamageType != DamageType.FS)
		{
			return;
		}
		// Returns only when the chance is below the roll, so a roll equal to the chance still
		// procs.
		if (this.PercentChance + this.PercentGainPerLvl * (float)(this._skillLvl - 1) < this._random.Range(0f, 1f))
		{
			return;
		}
		// The extra damage taken is applied as lower DEF: a DamageTakenIncrease of 0.1 becomes a
		// -0.1 DEF modifier.
		ModifierTypeHelper.SetStatusOnTarget(dmgObj.Target, ModifierTypeEnum.DEF, this._unitEntity, base.name, -this.DamageTakenIncrease, this.Duration);
	}
}
