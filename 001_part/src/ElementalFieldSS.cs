/*
 * Deals each enemy damage equal to a level-scaled fraction of its current health, all at once,
 * then deactivates within the same call.
 */
using UnityEngine;

public class ElementalFieldSS : SpecialSkillBase 
{
	public float BasePercentage;
	public float PercentGainPerLvl = 10f;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "All enemies lose " +
			(BasePercentage + PercentGainPerLvl * (skillLvl-1)).ToString("#0.#%") +
			" of their current Health.";
	}

	public override void Activate ()
	{
		base.Activate ();

		int userTeam = CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
		UnitEntity[] units = CoreGameManager.Instance.GetUnitsFromTeam(userTeam);

		for (int i = 0; i < units.Length; i++)
		{
			if (units[i] != null)
			{
				DamageObject dmgObj = new DamageObject();
				dmgObj.WorldPos = units[i].transform.position;
				dmgObj.Originator = _unitEntity;
				dmgObj.Target = units[i];
				dmgObj.Element = _unitEntity.AssignedUnitData.Elem;
				// Based on the target's CurHp, so 800 HP at 0.1 gives 80, and repeated casts deal
				// less as health falls. The damage carries the caster's element and no additional
				// damage.
				dmgObj.OriginalDmg = Utility.FloatToInt(
						units[i].CurHp * (BasePercentage + PercentGainPerLvl * (_skillLvl-1))
					);
				dmgObj.AdditionalDmg = 0;
				
				_unitEntity.DealDamageToTargetInDmgObj(dmgObj);
			}
		}

		this.Deactivate();
	}
}
