/*
 * Lengthens every positive, non-permanent status on the caster's team by IncreasedDuration turns.
 * It then heals the caster by a level-scaled fraction of the team's summed TotRec. All of this
 * happens inside Activate, which deactivates the skill before returning.
 */
using UnityEngine;

public class EnergyManipulationSS : SpecialSkillBase
{
	public float BasePercentage = 10f;
	public float PercentGainPerLvl = 1f;
	
	public int IncreasedDuration = 1;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return (BasePercentage + PercentGainPerLvl * (skillLvl-1)).ToString("#0.#%")  + 
		" of the team's REC will be restored as Health " +
		"and the duration of positive buffs on all allies will be increased by " +
		IncreasedDuration + ((IncreasedDuration > 1) ? " turns." : " turn.");
	}
	
	public override void Activate()
	{
		base.Activate();

		int healthRecovered = 0;
		var units = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
		for (int i = 0; i < units.Length; i++)
		{
			if (units[i] != null)
			{
				for (int j = 0; j < units[i].StatusControl.Statuses.Count; j++)
				{
					// If positive BUFF and not permanent status
					if (units[i].StatusControl.Statuses[j] != null &&
						units[i].StatusControl.Statuses[j].Name != null &&
						units[i].StatusControl.Statuses[j].BuffType == StatusData.BuffTypeEnum.Positive &&
						units[i].StatusControl.Statuses[j].Duration != -1)
					{
						// A Duration of -1 marks a permanent status, which is left unchanged.
						units[i].StatusControl.Statuses[j].Duration += this.IncreasedDuration;
					}
				}

				// Units that carry a fester stack add nothing to the total.
				if (units[i].StatusControl.Parameters.FesterStack <= 0)
				{
					healthRecovered += units[i].TotRec;
				}
			}
		}

		// For example, take allies with TotRec 200, 300 and 100, where the 300 unit is festered.
		// At 0.1 this gives (200 + 100) × 0.1 = 30, all of which goes to the caster.
		healthRecovered = Utility.FloatToInt(
					healthRecovered * 
					(BasePercentage + PercentGainPerLvl * (_skillLvl-1)));
		_unitEntity.RecoverHealth(_unitEntity, this, healthRecovered);

		this.Deactivate();
	}
}
