/*
 * Rains NumberToSpawn storm explosions on random points, one every 0.3 s of fixed steps. Each
 * explosion deals the caster's DamageModifier stat times the level-scaled percentage.
 * GetDescription changes only the projectile noun by ElementModifier; the damage wording is the
 * same in every branch. The coroutine keeps user input off and tracks spawned entities in
 * _activeEntities. Once none of them is active, it deactivates the skill, clears the list and
 * turns input back on. Init must run first to pool the prefab and seed the random source.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StormSS : SpecialSkillBase 
{
	public ElementEnum ElementModifier;
	public ModifierTypeEnum DamageModifier;
	public float BasePercentage;
    public float PercentGainPerLvl = 10;
	/// <summary>
	/// Passed to each explosion as its radius argument.
	/// </summary>
	public float AnimationRadius = 200;
	public int NumberToSpawn;
	public StormExplosionEntity StormPrefab;
	List<StormExplosionEntity> _activeEntities = new List<StormExplosionEntity>();
	/// <summary>
	/// Seeded from the unit index plus the match's random seed.
	/// </summary>
	UnityRandom _random;

	public override string GetDescription(int skillLvl, bool creepVersion = false) 
	{
		// Example: BasePercentage 1.5 and PercentGainPerLvl 0.1 at level 4 give 1.5 + 0.3 = 1.8,
		// printed as "180%".
		if(ElementModifier == ElementEnum.Fire)
		{
			return "Summons " + NumberToSpawn + " fiery meteors that rain down on random locations, dealing " +
				(BasePercentage + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") +
                " of this unit's " + DamageModifier.ToString() + " as damage to all enemies hit.";
		}
		else if(ElementModifier == ElementEnum.Water)
		{
			return "Summons " + NumberToSpawn + " glacial orbs that rain down on random locations, dealing " +
				(BasePercentage + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") +
                " of this unit's " + DamageModifier.ToString() + " as damage to all enemies hit.";
		}
        else if (ElementModifier == ElementEnum.Nature)
        {
            return "Summons " + NumberToSpawn + " boulders that rain down on random locations, dealing " +
                (BasePercentage + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") +
                " of this unit's " + DamageModifier.ToString() + " as damage to all enemies hit.";
        }
        else if (ElementModifier == ElementEnum.Light)
        {
            return "Summons " + NumberToSpawn + " luminous orbs that rain down on random locations, dealing " +
                (BasePercentage + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") +
                " of this unit's " + DamageModifier.ToString() + " as damage to all enemies hit.";
        }
        else if (ElementModifier == ElementEnum.Dark)
        {
            return "Summons " + NumberToSpawn + " infernal orbs that rain down on random locations, dealing " +
                (BasePercentage + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") +
                " of this unit's " + DamageModifier.ToString() + " as damage to all enemies hit.";
        }
        else
        {
            return "Summons " + NumberToSpawn + " orbs that rain down on random locations, dealing " +
                (BasePercentage + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") +
                " of this unit's " + DamageModifier.ToString() + " as damage to all enemies hit.";
        }
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		ObjectPoolManager.CreatePool(StormPrefab.gameObject, NumberToSpawn);
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
	}

	public override void Activate() 
    {
		base.Activate();
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateCoroutine());
	}

	IEnumerator ActivateCoroutine()
    {
		CoreGameInputController.Instance.EnableUserInput = false;

		for(int i = 0; i < NumberToSpawn; ++i)
		{
			// x is drawn from 130 to 920 and y from 450 to 1470, with z fixed at -1.
			Vector3 spawnPosition = new Vector3(_random.Range(130f, 920f), _random.Range(450f, 1470f), -1);
			GameObject go = ObjectPoolManager.InstantiateGO(StormPrefab.gameObject, spawnPosition);
			StormExplosionEntity storm = go.GetComponent<StormExplosionEntity>();
			// Damage is recalculated for each spawn using the level stored in _skillLvl.
			storm.Init(_unitEntity, spawnPosition, ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier,
                                BasePercentage + (PercentGainPerLvl * (_skillLvl - 1)), _unitEntity), 1, AnimationRadius);
			_activeEntities.Add(storm);
			for(float t = 0; t <= 0.3f; t += Time.fixedDeltaTime) yield return null;
		}

		bool anyStormsActive = true;
		while(anyStormsActive)//check as to when all storms end
		{
			// Reset on every pass, so the loop ends on the first step at which every entity is
			// inactive.
			anyStormsActive = false;
			for(int i = 0; i < _activeEntities.Count; ++i)
			{
				if(_activeEntities[i].gameObject.activeSelf)
				{
					anyStormsActive = true;
					break;
				}
			}
			yield return null;//don't do yield break here because storm pieces still need to be animated to one or two more 'repeats'
		}

		Deactivate();
		// Cleared after the wait so the next activation starts from an empty list.
		_activeEntities.Clear();
		CoreGameInputController.Instance.EnableUserInput = true;
	}
}
