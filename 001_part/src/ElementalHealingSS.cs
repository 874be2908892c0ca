/*
 * Heals every teammate that shares the caster's element by a level-scaled fraction of the caster's
 * TotRec. It attaches a pooled healing wave visual to each healed unit and deactivates within the
 * same call.
 */
using UnityEngine;

public class ElementalHealingSS : SpecialSkillBase
{
	public float BasePercentage;
	public float PercentGainPerLvl = 10f;
	
	public HealingWaveEntity HealingWavePrefab;
	
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Heal each teammate of the same element for " + 
			(BasePercentage + PercentGainPerLvl * (skillLvl-1)).ToString("#0.#%") +
			" of this unit's REC.";
	}

	public override void Activate()
	{
		base.Activate();
		
		UnitEntity[] units = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);

		ObjectPoolManager.CreatePool(HealingWavePrefab.gameObject, 10);

		for (int i = 0; i < units.Length; i++)
		{
			if (units[i] != null && (units[i].AssignedUnitData.Elem == _unitEntity.AssignedUnitData.Elem))
			{
				GameObject go = ObjectPoolManager.InstantiateGO(HealingWavePrefab.gameObject, units[i].transform.position, Quaternion.identity);
				go.transform.parent = units[i].transform;
				HealingWaveEntity hwe = go.GetComponent<HealingWaveEntity>();
				
				// The amount depends only on the caster, so every healed unit gets the same value.
				// For example, TotRec 400 at 0.25 gives 100.
				int healthAmount = Utility.FloatToInt(_unitEntity.TotRec * (BasePercentage + PercentGainPerLvl * (_skillLvl-1)));

				units[i].RecoverHealth(_unitEntity, this, healthAmount);
				// The wave is initialised after the heal has been applied.
				hwe.Init(
					units[i]
				);
			}
		}
		
		this.Deactivate();
	}
}
