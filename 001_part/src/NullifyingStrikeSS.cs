/*
 * Boosts the active player unit's strikes and strips one positive status from each struck enemy
 * until the player's turn ends. Activate blocks input and tweens the aura to the active unit.
 * After 1.5 times the tween length, it spawns the boost effect and hooks
 * HandleCollisionWithEnemyUnit to that unit's BeforeStrikeHit. It also hooks Deactivate to
 * OnPlayerTurnEnd and restores input. Deactivate removes both hooks through _skillActiveOnUnit,
 * which only that delayed callback sets.
 */
using UnityEngine;
using System.Collections.Generic;

public class NullifyingStrikeSS : SpecialSkillBase
{
	public float BasePercentBoost;
	public float PercentGainPerLvl;
	public PowerBoostEffect PowerBoostPrefab;

	UnityRandom _random;
	WanJiaQiu _skillActiveOnUnit;
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Active unit's strikes deal " + (BasePercentBoost + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " more damage and removes a random positive status from each enemy when striking them for 1 turn.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		// Seeded from the unit index plus the battle's RandomSeed, so the same setup picks
		// statuses in the same sequence.
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

		WanJiaQiu user = unitEntity as WanJiaQiu;
		if (user == null)
		{
			Debug.LogError("NullifyingStrikeSS is User unit only skill");
			return;
		}
	}

	public override void Activate()
	{
		CoreGameInputController.Instance.EnableUserInput = false;

		// Do transfer animation
		_auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);

		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f, () => {
			GameObject effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, CoreGameManager.Instance.CurActivePlayerUnit.transform.position, Quaternion.identity);
			PowerBoostEffect effect = effectGO.GetComponent<PowerBoostEffect>();
			effectGO.transform.parent = CoreGameManager.Instance.CurActivePlayerUnit.transform;
			effect.Play(CoreGameManager.Instance.CurActivePlayerUnit, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
		
			_skillActiveOnUnit = CoreGameManager.Instance.CurActivePlayerUnit;
			_skillActiveOnUnit.BeforeStrikeHit += HandleCollisionWithEnemyUnit;
			CoreGameManager.Instance.OnPlayerTurnEnd += Deactivate;
			CoreGameInputController.Instance.EnableUserInput = true;
		}));
	}

	public override void Deactivate()
	{
		_skillActiveOnUnit.BeforeStrikeHit -= HandleCollisionWithEnemyUnit;
		CoreGameManager.Instance.OnPlayerTurnEnd -= Deactivate;

		base.Deactivate();
	}

	void HandleCollisionWithEnemyUnit(DamageObject dmgObj)
	{
		if (dmgObj.Target == null)
			return;

		// Scanning starts at a random index and wraps around: with 4 statuses and start 2, the
		// order is 2, 3, 0, 1. With no statuses, the loop body never runs and the modulo is never
		// reached.
		int start = _random.Range(0, dmgObj.Target.StatusControl.Statuses.Count);
		for (int i = 0; i < dmgObj.Target.StatusControl.Statuses.Count; i++)
		{
			int status_index = (i + start) % dmgObj.Target.StatusControl.Statuses.Count;

			// Only the first positive status found whose Duration is not -1 is removed. The toast
			// jitter uses UnityEngine.Random, not the seeded generator.
			if (dmgObj.Target.StatusControl.Statuses[status_index].BuffType == StatusData.BuffTypeEnum.Positive && dmgObj.Target.StatusControl.Statuses[status_index].Duration != -1)
			{
				Vector3 toastPos = dmgObj.Target.transform.position;
				toastPos.x += Random.Range(-60f, 60f);
				toastPos.y += Random.Range(-60f, 60f);
				UIToastController.Instance.CreateTextToast(toastPos, "-" + dmgObj.Target.StatusControl.Statuses[status_index].ShortForm, SolvaraColor.Green, SolvaraColor.Green, 0.8f);
				dmgObj.Target.StatusControl.Remove(dmgObj.Target.StatusControl.Statuses[status_index]);
				break;
			}
		}

		// The bonus applies whether or not a status was removed: 200 original damage at 25% adds
		// 50.
		dmgObj.AdditionalDmg += Mathf.FloorToInt(dmgObj.OriginalDmg * (BasePercentBoost + PercentGainPerLvl * (_skillLvl - 1)));
	}
}
