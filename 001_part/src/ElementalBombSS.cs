using UnityEngine;

/// <summary>
/// Spawns one bomb on each living enemy, with its damage object built ahead of time.
/// </summary>
public class ElementalBombSS : SpecialSkillBase
{
	public float BasePercentage;
	public float PercentGainPerLvl = 10f;
	
	public ElementalBombEntity ElementalBombPrefab;

	public float AnimationRadius = 200f;
	
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Deal " + (BasePercentage + PercentGainPerLvl * (skillLvl-1)).ToString("#0.#%") + " elemental attack damage to all enemies.";
	}
	
	public override void Activate()
	{
		base.Activate();

		var userTeam = CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
		var units = CoreGameManager.Instance.GetUnitsFromTeam(userTeam);

		// Pool of 5 is set up on each activation; further bombs beyond that rely on the pool
		// manager.
		ObjectPoolManager.CreatePool(ElementalBombPrefab.gameObject, 5);

		for (int i = 0; i < units.Length; i++)
		{
			if (units[i] != null)
			{
				DamageObject dmgObj = _unitEntity.CreateDamageObj(
					units[i],
					units[i].transform.position,
					(BasePercentage + PercentGainPerLvl * (_skillLvl-1)), 
					DamageType.SS
				);	

				GameObject go = ObjectPoolManager.InstantiateGO(ElementalBombPrefab.gameObject, units[i].transform.position, Quaternion.identity);
				go.transform.parent = units[i].transform;
				ElementalBombEntity ebe = go.GetComponent<ElementalBombEntity>();
				// The bomb entity holds the damage object and is expected to apply it and end the
				// skill, since Activate does not deactivate.
				ebe.Init(_unitEntity, AnimationRadius, dmgObj);
			}
		}
	}
}
