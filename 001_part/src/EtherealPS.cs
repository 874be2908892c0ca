/*
 * Gives this unit a chance to cancel an incoming hit entirely. Before damage is taken, a roll from
 * a per-unit seeded generator that comes in below the level-scaled chance zeroes both damage parts
 * and shows a MISS toast.
 */
using System;
using UnityEngine;

public class EtherealPS : PassiveSkillBase
{
	public float PercentageChance;

	public float ChanceGain;
	
	private UnityRandom _random;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return (this.PercentageChance + this.ChanceGain * (float)(skillLvl - 1)).ToString("#0.#%") + " chance to avoid taking damage when hit by any attack.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		
		this._random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

		unitEntity.BeforeTakingDamage += delegate(DamageObject obj)
		{
			// There is no check on damage type or attacker, so every hit routed through
			// BeforeTakingDamage draws one roll, including hits with no Originator.
			if (this._random.Range(0f, 1f) < this.PercentageChance + this.ChanceGain * (float)(skillLvl - 1))
			{
				obj.OriginalDmg = 0;
				obj.AdditionalDmg = 0;
				SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "MISS", SolvaraColor.GetElementColor1(this._unitEntity.AssignedUnitData.Elem), SolvaraColor.GetElementColor2(this._unitEntity.AssignedUnitData.Elem), 0.8f);
			}
		};
	}
}
