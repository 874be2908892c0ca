/*
 * Runs a passive skill that grants this unit an attack boost once its team's damage in one of its
 * own turns exceeds a share of its max HP. Init hooks the damage and removal events of every unit
 * on the team. Each damage event adds to a running total, which is reset when the turn number
 * advances. Removed units are unhooked.
 */
using UnityEngine;

public class VictorPS : PassiveSkillBase
{
	private int _accumulatedDamageThisTurn;

	private int _turnNumber;

	public float PercentBoost = 0.15f;

	public float GainPerLvl = 0.015f;

	public float PercentHpToTrigger = 0.75f;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Unit gains " + (PercentBoost + GainPerLvl * (float)(skillLvl - 1)).ToString("#0.#%") + " ATK boost till the end of the next turn if total damage dealt by the team in that turn is at least " + PercentHpToTrigger.ToString("#0.#%") + " of its max HP.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		_turnNumber = -1;
		UnitEntity[] unitsFromTeam = CoreGameManager.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);
		for (int i = 0; i < unitsFromTeam.Length; i++)
		{
			if (!(unitsFromTeam[i] == null) && unitsFromTeam[i].TeamIndex == unitEntity.TeamIndex)
			{
				unitsFromTeam[i].AfterDamageTarget += HandleAfterDamageCalculation;
				unitsFromTeam[i].OnRemoveFromGame += HandleOnDeath;
			}
		}
	}

	private void HandleAfterDamageCalculation(DamageObject dmgObj)
	{
		if (_unitEntity == null)
		{
			return;
		}
		// The reset runs before the team checks, so any damage event on a new turn clears the
		// total.
		if (CoreGameManager.Instance.TurnNumber > _turnNumber)
		{
			_turnNumber = CoreGameManager.Instance.TurnNumber;
			_accumulatedDamageThisTurn = 0;
		}
		// Counts only damage from this team, dealt while this team is the active one.
		if (dmgObj.Originator.TeamIndex != _unitEntity.TeamIndex || CoreGameManager.Instance.CurActiveTeamIdx != _unitEntity.TeamIndex)
		{
			return;
		}
		_accumulatedDamageThisTurn += dmgObj.OriginalDmg + dmgObj.AdditionalDmg;
		// The total must exceed the trigger, e.g. over 750 for UHp 1000 at 0.75.
		if (_accumulatedDamageThisTurn > Utility.FloatToInt((float)_unitEntity.UHp * PercentHpToTrigger))
		{
			AttackBoostStatus attackBoostStatus = _unitEntity.StatusControl.Find<AttackBoostStatus>(base.name, _unitEntity);
			if (attackBoostStatus == null)
			{
				attackBoostStatus = new AttackBoostStatus();
				attackBoostStatus.Name = base.name;
				attackBoostStatus.AddedATKMult = PercentBoost + GainPerLvl * (float)(_skillLvl - 1);
				// Duration 2 keeps the boost through the end of the next turn.
				attackBoostStatus.Duration = 2;
				_unitEntity.StatusControl.Add(attackBoostStatus, _unitEntity);
				UIToastController.Instance.CreateTextToast(_unitEntity.transform.position, "VICTOR", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
			}
			else if (attackBoostStatus.Remaining <= 1)
			{
				attackBoostStatus.Remaining = 2;
				attackBoostStatus.Duration = 2;
				attackBoostStatus.Name = base.name;
			}
		}
	}

	private void HandleOnDeath(UnitEntity unit)
	{
		// Unhooks the removed unit's events.
		unit.AfterDamageTarget -= HandleAfterDamageCalculation;
		unit.OnRemoveFromGame -= HandleOnDeath;
	}
}
