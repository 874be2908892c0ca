/*
 * Gives this unit a chance to earn extra coins when its damage kills a creep. After each hit, the
 * handler checks for a creep target at zero HP or less and rolls. On a success it credits a share
 * of the creep's kill bonus to the game manager, then plays the coin drop effect and a toast.
 */
using System;
using UnityEngine;

public class FortuneAplentyPS : PassiveSkillBase
{
	public float PercentageChance = 2f;

	public float ChanceGain = 0.2f;

	public float PercentCoinIncrease;
	
	private UnityRandom _random;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return (this.PercentageChance + this.ChanceGain * (float)(skillLvl - 1)).ToString("#0.#%") + " chance to cause enemies to drop " + this.PercentCoinIncrease.ToString("#0.#%") + " more coins on kill.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		
		this._random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

		unitEntity.AfterDamageTarget += delegate(DamageObject obj)
		{
			CreepUnit creepUnit = obj.Target as CreepUnit;
			// The && order draws a roll only for killed creeps, so other hits don't advance the
			// random sequence.
			if (creepUnit != null && creepUnit.CurHp <= 0 && this._random.Range(0f, 1f) < this.PercentageChance + this.ChanceGain * (float)(skillLvl - 1))
			{
				// The result is rounded down: a 0.5 increase on a KillBonusCoin of 30 adds 15
				// coins, and on a KillBonusCoin of 1 it adds none.
				int num = Mathf.FloorToInt(this.PercentCoinIncrease * (float)creepUnit.AssignedCreepUnitData.KillBonusCoin);
				SolvaraMonoSingleton<CoreGameManager>.Instance.AddCoins(num);
				creepUnit.DropCurrencyEffect(num, CurrencyDropEffect.CurrencyType.Coin);
				SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "FORTUNE", SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
			}
		};
	}
}
