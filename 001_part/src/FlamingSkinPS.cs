/*
 * Gives this unit a chance, after each strike hit, to burn the struck enemy with damage derived
 * from this unit's ATK. The handler rolls a per-unit seeded generator, then adds a BurnStatus or
 * refreshes the one this skill already placed on the target, and shows a toast.
 */
using System;
using UnityEngine;

public class FlamingSkinPS : PassiveSkillBase
{
	public float PercentChance = 20f;

	public float ChanceGain = 3f;

	public float PercentDamage = 20f;

	public float PercentDmgGainPerLvl = 3f;

	public int Duration = 2;
	
	private UnityRandom _random;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return string.Concat(new object[]
		{
			(this.PercentChance + this.ChanceGain * (float)(skillLvl - 1)).ToString("#0.#%"),
			" chance to burn enemies upon striking, dealing ",
			(this.PercentDamage + this.PercentDmgGainPerLvl * (float)(skillLvl - 1)).ToString("#0.#%"),
			" of this unit's ATK as damage for ",
			this.Duration,
			(this.Duration <= 1) ? " turn." : " turns."
		});
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		
		this._random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

		unitEntity.AfterStrikeHit += delegate(DamageObject obj)
		{
			// Procs only when the roll is strictly below the level-scaled chance.
			if (this._random.Range(0f, 1f) < this.PercentChance + this.ChanceGain * (float)(skillLvl - 1))
			{
				BurnStatus burnStatus = obj.Target.StatusControl.Find<BurnStatus>(base.name, this._unitEntity);
				if (burnStatus == null)
				{
					burnStatus = new BurnStatus();
					burnStatus.Name = base.name;
					burnStatus.Duration = this.Duration;
					// Burn damage is fixed at the moment it is applied. A base of 0.5 plus 0.25
					// per level at level 2 is 0.75, and times a TotAtk of 1000 that gives a
					// DamageAmt of 750, rounded down.
					burnStatus.DamageAmt = Mathf.FloorToInt((this.PercentDamage + this.PercentDmgGainPerLvl * (float)(skillLvl - 1)) * (float)unitEntity.TotAtk);
					burnStatus.OriginatorElem = this._unitEntity.AssignedUnitData.Elem;
					obj.Target.StatusControl.Add(burnStatus, this._unitEntity);
				}
				else
				{
					// A refresh recomputes DamageAmt from the current ATK and restarts the
					// countdown, so any change in ATK since the last proc is carried over.
					burnStatus.Name = base.name;
					burnStatus.DamageAmt = Mathf.FloorToInt((this.PercentDamage + this.PercentDmgGainPerLvl * (float)(skillLvl - 1)) * (float)unitEntity.TotAtk);
					burnStatus.Duration = this.Duration;
					burnStatus.Remaining = this.Duration;
				}
				SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "BURN", SolvaraColor.ElementColor1[(int)this._unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)this._unitEntity.AssignedUnitData.Elem], 0.75f);
			}
		};
	}
}
