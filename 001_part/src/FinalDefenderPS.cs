/*
 * Raises this unit's REC once its team's total HP falls below a level-scaled fraction. Init
 * subscribes HandleOnTurnChanged to the game manager's turn-change event. Each turn change
 * compares the matching team's current HP with its maximum HP. On the first turn below the
 * threshold, the handler applies the modifier, shows a toast and unsubscribes itself.
 */
using UnityEngine;

public class FinalDefenderPS : PassiveSkillBase
{
	public float PercentageToActivate;

	public float PercentGain;

	public float PercentRECIncrease;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "When the team's health drops under " + (this.PercentageToActivate + this.PercentGain * (float)(skillLvl - 1)).ToString("#0.#%") + ", this unit's REC is increased by " + this.PercentRECIncrease.ToString("#0.#%") + " until the end of the battle.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged += this.HandleOnTurnChanged;
	}

	private void HandleOnTurnChanged()
	{
		// Only team indexes 1 and 2 are checked, so a unit on any other team never triggers.
		if (this._unitEntity.TeamIndex == 1)
		{
			// For example, Team1CurHP 2000 of Team1MaxHP 10000 is 0.2. That is under a threshold
			// of 0.2 plus 0.05 at level 2, so the boost applies.
			if (1f * (float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP / (float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team1MaxHP < this.PercentageToActivate + this.PercentGain * (float)(this._skillLvl - 1))
			{
				ModifierTypeHelper.SetStatusOnTarget(this._unitEntity, ModifierTypeEnum.REC, this._unitEntity, base.name, this.PercentRECIncrease, -1);
				SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(this._unitEntity.transform.position, "FINAL DEFENDER", SolvaraColor.ElementColor1[(int)this._unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)this._unitEntity.AssignedUnitData.Elem], 0.7f);
				// Unsubscribing here makes the boost a one-time trigger per Init.
				SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged -= this.HandleOnTurnChanged;
			}
		}
		else if (this._unitEntity.TeamIndex == 2 && 1f * (float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team2CurHP / (float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team2MaxHP < this.PercentageToActivate + this.PercentGain * (float)(this._skillLvl - 1))
		{
			ModifierTypeHelper.SetStatusOnTarget(this._unitEntity, ModifierTypeEnum.REC, this._unitEntity, base.name, this.PercentRECIncrease, -1);
			SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(this._unitEntity.transform.position, "FINAL DEFENDER", SolvaraColor.ElementColor1[(int)this._unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)this._unitEntity.AssignedUnitData.Elem], 0.7f);
			SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged -= this.HandleOnTurnChanged;
		}
	}
}
