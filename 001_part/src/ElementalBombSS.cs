/*
 * Places a bomb on each enemy, each carrying a damage object worth a level-scaled fraction of the
 * caster's attack. The skill ends once all bombs are finished. The bombs are kept in a list, which
 * a fixed-update coroutine polls until none of them is still active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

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

		ObjectPoolManager.CreatePool(ElementalBombPrefab.gameObject, 5);
		List<GameObject> bombs = new List<GameObject>();

		for (int i = 0; i < units.Length; i++)
		{
			if (units[i] != null)
			{
				// The fraction, for example 0.5 + 0.1 × 2 = 0.7 at level 3, is passed to
				// CreateDamageObj with the SS damage type.
				DamageObject dmgObj = _unitEntity.CreateDamageObj(
					units[i],
					units[i].transform.position,
					(BasePercentage + PercentGainPerLvl * (_skillLvl-1)), 
					DamageType.SS
				);	

				GameObject go = ObjectPoolManager.InstantiateGO(ElementalBombPrefab.gameObject, units[i].transform.position, Quaternion.identity);
				// Parenting makes the bomb follow the unit it sits on.
				go.transform.parent = units[i].transform;
				ElementalBombEntity ebe = go.GetComponent<ElementalBombEntity>();
				// The bomb entity holds the damage object and applies it.
				ebe.Init(_unitEntity, AnimationRadius, dmgObj);
				bombs.Add(go);
			}
		}
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(DeactivateAfterBombsCoroutine(bombs));
	}

	/// <summary>
	/// The skill ends once every bomb has gone back to the pool, or gone with the unit it sat on.
	/// </summary>
	IEnumerator DeactivateAfterBombsCoroutine(List<GameObject> bombs)
	{
		// With no enemies the list is empty, and Deactivate runs on the first step without
		// yielding.
		while (bombs.Exists(go => go != null && go.activeSelf))
			yield return null;
		Deactivate();
	}
}
