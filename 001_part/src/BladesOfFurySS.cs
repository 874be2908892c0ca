/*
 * Runs a special skill that drops a fixed number of slashes, one at a time, on randomly chosen
 * live enemies. Init pools the slashes and seeds the random source, and Activate queues the
 * coroutine. The coroutine locks input, spawns slashes 0.07 s apart, and waits until all of them
 * deactivate. It then ends the skill and restores input 0.55 s later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BladesOfFurySS : SpecialSkillBase
{
	public float PercentGainPerLvl = 10f;

	public int NumberOfTimesToHit = 7;

	public float BasePercentage;

	public SlashEntity SlashPrefab;

	public float Radius;

	private UnityRandom _random;

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		ObjectPoolManager.CreatePool(SlashPrefab.gameObject, NumberOfTimesToHit, strictMode: false);
		_random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
	}

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Dishes out " + NumberOfTimesToHit + " savage attacks, each dealing " + (BasePercentage + PercentGainPerLvl * (float)(skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK in damage, on random enemies.";
	}

	public override void Activate()
	{
		base.Activate();
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateCoroutine());
	}

	private IEnumerator ActivateCoroutine()
	{
		CoreGameInputController.Instance.EnableUserInput = false;
		List<SlashEntity> curSlashes = new List<SlashEntity>();
		int opposingTeam = CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
		// Fetched once; destroyed enemies are filtered out again before each slash.
		UnitEntity[] targets = CoreGameManager.Instance.GetUnitsFromTeam(opposingTeam);
		UnitEntity target = null;
		List<UnitEntity> nonNullTargets = new List<UnitEntity>();
		float t = 0f;
		for (int i = 0; i < NumberOfTimesToHit; i++)
		{
			nonNullTargets.Clear();
			for (int j = 0; j < targets.Length; j++)
			{
				if (targets[j] != null)
				{
					nonNullTargets.Add(targets[j]);
				}
			}
			if (nonNullTargets.Count > 0)
			{
				target = nonNullTargets[_random.Range(0, nonNullTargets.Count)];
			}
			// Reached only when no enemy in the array is still alive.
			if (target == null)
			{
				Deactivate();
				CoreGameInputController.Instance.EnableUserInput = true;
				yield break;
			}
			// Offset reaches at most half the target's radius, capped at 100. For example, a
			// radius of 60 allows ±30 on each axis.
			float perturbMax = Mathf.Min(target.Radius / 2f, 100f);
			Vector3 perturb = new Vector3(_random.Range(0f - perturbMax, perturbMax), _random.Range(0f - perturbMax, perturbMax), 0f);
			GameObject go = ObjectPoolManager.InstantiateGO(SlashPrefab.gameObject, target.transform.position + perturb, Quaternion.identity);
			// Even slashes lie at 0–90° and odd ones at 90–180°, so consecutive slashes cross.
			go.transform.localEulerAngles = new Vector3(0f, 0f, (i % 2 == 0) ? _random.Range(0f, 90f) : _random.Range(90f, 180f));
			SlashEntity slash = go.GetComponent<SlashEntity>();
			slash.PercentOfUnitAtk = BasePercentage + PercentGainPerLvl * (float)(_skillLvl - 1);
			slash.HalfLength = 300f * Radius;
			// Width is 35 at Radius 1 and 52.5 at Radius 2.
			slash.Width = 35f + 35f * (Radius - 1f) / 2f;
			slash.Init(_unitEntity);
			curSlashes.Add(slash);
			t = 0f;
			while (t <= 0.07f)
			{
				yield return null;
				t += Time.fixedDeltaTime;
			}
		}
		bool hasActiveEntities = true;
		while (hasActiveEntities)
		{
			// The flag clears only when the last slash is reached without finding an active one.
			for (int i = 0; i < curSlashes.Count; i++)
			{
				if (curSlashes[i].gameObject.activeSelf)
				{
					hasActiveEntities = true;
					break;
				}
				if (i == curSlashes.Count - 1)
				{
					hasActiveEntities = false;
				}
			}
			yield return null;
		}
		Deactivate();
		t = 0f;
		while (t <= 0.55f)
		{
			yield return null;
			t += Time.fixedDeltaTime;
		}
		CoreGameInputController.Instance.EnableUserInput = true;
	}
}
