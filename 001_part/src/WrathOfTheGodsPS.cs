/// <summary>
/// Runs a passive skill that, after each of this unit's turns end, damages every live opposing unit
/// except boss creeps by a share of its current health. The share uses the level passed to Init.
/// For example, 800 current HP at 0.05 takes 40. Each damage object is built directly, with this
/// unit as originator, and the damage is dealt through the target's own DealDamageToTargetInDmgObj.
/// </summary>
public class WrathOfTheGodsPS : PassiveSkillBase
{
	public float PercentToReduceHealth;

	public float PercentGain;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Reduce the health of all non-boss enemies by " + (PercentToReduceHealth + PercentGain * (float)(skillLvl - 1)).ToString("#0.#%") + " of their current health each turn.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		unitEntity.AfterTurnEnds += delegate
		{
			UnitEntity[] unitsFromTeam = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(unitEntity.TeamIndex));
			for (int i = 0; i < unitsFromTeam.Length; i++)
			{
				CreepUnit creepUnit = unitsFromTeam[i] as CreepUnit;
				if (!(unitsFromTeam[i] == null) && (!(creepUnit != null) || !creepUnit.IsBoss))
				{
					DamageObject damageObject = new DamageObject();
					damageObject.WorldPos = unitsFromTeam[i].transform.position;
					damageObject.Originator = _unitEntity;
					damageObject.Target = unitsFromTeam[i];
					damageObject.Element = _unitEntity.AssignedUnitData.Elem;
					damageObject.OriginalDmg = Utility.FloatToInt((float)unitsFromTeam[i].CurHp * (PercentToReduceHealth + PercentGain * (float)(skillLvl - 1)));
					damageObject.AdditionalDmg = 0;
					unitsFromTeam[i].DealDamageToTargetInDmgObj(damageObject);
				}
			}
		};
	}
}
