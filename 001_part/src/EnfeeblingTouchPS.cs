/*
 * Gives a player unit a chance, after each strike hit, to leave a damage-taken debuff on the
 * struck enemy for a set number of turns. Init seeds a per-unit random generator and hooks
 * AfterStrikeHit. The handler rolls, then either adds a new DefenseBoostStatus with a negative
 * damage-reduction multiplier or refreshes the one this skill already placed, and shows a toast.
 */
using System;
using UnityEngine;

public class EnfeeblingTouchPS : PassiveSkillBase
{
	public float PercentageChance;

	public float ChanceGain;
	
	private UnityRandom _random;

	public float DamageReductionPercent = 0.5f;

	public int NumTurns = 3;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return string.Concat(new object[]
		{
			(this.PercentageChance + this.ChanceGain * (float)(skillLvl - 1)).ToString("#0.#%"),
			" chance to increase damage inflicted on struck enemies by ",
			this.DamageReductionPercent.ToString("#0.#%"),
			" for ",
			this.NumTurns,
			(this.NumTurns <= 1) ? " turn." : " turns."
		});
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		
		this._random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

		WanJiaQiu wanJiaQiu = unitEntity as WanJiaQiu;
		// Non-player units only log an error and get no handler, so the skill does nothing on
		// them.
		if (wanJiaQiu == null)
		{
			Debug.LogError("EnfeeblingTouchPS is User unit only skill");
			return;
		}
		wanJiaQiu.AfterStrikeHit += delegate(DamageObject dmgObj)
		{
			if (dmgObj.Target == null)
			{
				return;
			}
			// Procs only when the roll is strictly below the level-scaled chance.
			if (this._random.Range(0f, 1f) < this.PercentageChance + this.ChanceGain * (float)(skillLvl - 1))
			{
				// Looks up a status by this skill's name with this unit as its source, so a repeat
				// proc refreshes that status instead of adding another copy.
				DefenseBoostStatus defenseBoostStatus = dmgObj.Target.StatusControl.Find<DefenseBoostStatus>(base.name, this._unitEntity);
				if (defenseBoostStatus == null)
				{
					defenseBoostStatus = new DefenseBoostStatus();
					defenseBoostStatus.Name = base.name;
					defenseBoostStatus.AddedDmgReductionMult = -this.DamageReductionPercent;
					defenseBoostStatus.Duration = this.NumTurns;
					dmgObj.Target.StatusControl.Add(defenseBoostStatus, this._unitEntity);
				}
				else
				{
					// Refreshing resets the multiplier and restarts both Duration and Remaining at
					// NumTurns.
					defenseBoostStatus.ResetValue(-this.DamageReductionPercent);
					defenseBoostStatus.Duration = this.NumTurns;
					defenseBoostStatus.Remaining = defenseBoostStatus.Duration;
				}
				SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "TOUCH", SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
			}
		};
	}
}
