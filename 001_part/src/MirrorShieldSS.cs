/*
 * Gives one unit a Mirror status that reflects negative statuses with a level-scaled chance. For a
 * WanJiaQiu caster, the target is the active player unit and input is blocked while the coroutine
 * runs. For any other caster, the coroutine picks a teammate. If the target is not the caster, the
 * aura tweens over first. The status is then added or refreshed, and a pooled power-boost effect
 * plays on the target. The coroutine waits out that effect's particle duration before calling
 * Deactivate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MirrorShieldSS : SpecialSkillBase
{
	public float PercentageChance;
	public float PercentChanceGainPerLvl;
	public PowerBoostEffect PowerBoostPrefab;

	public int Duration = 1;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		if(creepVersion)
		{
			// The "#0.#%" format multiplies by 100. PercentageChance 0.2 with 0.05 per level gives
			// 0.3 at level 3, shown as "30%".
			return "An ally gains 'Mirror' status for " + Duration + (Duration > 1 ? " turns" : " turn") + ", giving it a " + (PercentageChance + PercentChanceGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " chance to mirror negative statuses back at its foe.";
		}
		else
		{
			return "Active unit gains 'Mirror' status for " + Duration + (Duration > 1 ? " turns" : " turn") + ", giving it a " + (PercentageChance + PercentChanceGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " chance to mirror negative statuses back at its foe.";
		}
	}

	public override void Activate()
	{
		base.Activate();

		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivationCoroutine());
	}

	IEnumerator ActivationCoroutine()
	{
		float t = 0f;
		UnitEntity target = null;

		// Find a target to apply the buff to
		// For user unit, the current unit
		WanJiaQiu userUnit = _unitEntity as WanJiaQiu;
		if (userUnit != null)
		{
			target = (WanJiaQiu)CoreGameManager.Instance.CurActivePlayerUnit;
			CoreGameInputController.Instance.EnableUserInput = false;
		}
		// For creep units, the one with the highest max HP (boss takes priority)
		else
		{
			UnitEntity[] units = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);

			List<UnitEntity> possibleTargets = new List<UnitEntity>();
			// The first boss found clears the non-boss candidates gathered so far, and after that
			// only bosses are added. So whenever a boss is present, only bosses compete.
			bool isBossFound = false;
			for (int i = 0; i < units.Length; i++)
			{
				if (units[i] == null)
					continue;

				CreepUnit creepUnit = units[i] as CreepUnit;
				if (creepUnit.IsBoss)
				{
					if (!isBossFound)
						possibleTargets.Clear();

					isBossFound = true;
					possibleTargets.Add(creepUnit);
				}
				else if (!isBossFound)
				{
					possibleTargets.Add(creepUnit);
				}
			}

			// Highest TotHp sorts first. On a tie, the unit whose CurHp/TotHp is closer to 0.67
			// wins: with 1000 TotHp each, 700 CurHp (0.03 away) beats 300 CurHp (0.37 away).
			possibleTargets.Sort((x, y) => {
				int ySort = y.TotHp.CompareTo(x.TotHp);
				if (ySort == 0)
					return (Mathf.Abs((float)x.CurHp / (float)x.TotHp - 0.67f)).CompareTo(Mathf.Abs((float)y.CurHp / (float)y.TotHp - 0.67f));

				return ySort;
			});

			if (possibleTargets.Count > 0)
				target = possibleTargets[0];
		}

		if (target == null)
			yield break;

		// Do transfer animation
		if (target != _unitEntity)
		{
			_auraEffect.TransferToUnitTween(target);

			t = 0;
			// Waits 1.5 times the tween length so the aura arrives before the status is applied.
			while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
			{
				yield return null;
				t += Time.fixedDeltaTime;
			}
		}

		MirrorStatus status = target.StatusControl.Find<MirrorStatus>(this.name, _unitEntity);
		// If non existent, add a new status
		if (status == null)
		{
			status = new MirrorStatus();
			status.Name = this.name;

			float reflectChance = PercentageChance + PercentChanceGainPerLvl * (_skillLvl - 1);
			status.ReflectChance = reflectChance;
			status.Duration = Duration;

			target.StatusControl.Add(status, _unitEntity);
		}
		// Existing status. reset the timer
		else
		{
			// A refresh resets only the turn counters. ReflectChance keeps the value set when the
			// status was first added.
			status.Duration = Duration;
			status.Remaining = Duration;
		}

		// Create visual effect
		GameObject effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, target.transform.position, Quaternion.identity);
		PowerBoostEffect effect = effectGO.GetComponent<PowerBoostEffect>();
		effectGO.transform.parent = target.transform;
		effect.Play(target, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
		float effectDuration = effect.AuraParticleSys.duration;

		t = 0;
		
		while (t <= effectDuration)
		{
			yield return null;
			t += Time.fixedDeltaTime;
		}
		Deactivate();

		if (userUnit != null)
		{
			CoreGameInputController.Instance.EnableUserInput = true;
		}
	}
}
