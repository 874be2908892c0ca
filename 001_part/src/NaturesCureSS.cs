/*
 * Heals each present teammate by a share of that unit's own REC and strips its negative statuses,
 * all within one Activate call. A pooled healing-wave effect is parented to each healed unit.
 * Input is blocked, and a timed callback restores it after HealingWaveEntity.AnimationDuration,
 * while Deactivate runs at once at the end of Activate.
 */
using System;
using UnityEngine;

public class NaturesCureSS : SpecialSkillBase
{
	public float BasePercentage;
	public HealingWaveEntity HealingWavePrefab;

	public float PercentGainPerLvl = 10;
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Heal all teammates for " + (BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")  + " of each unit's REC and cure all negative ailments.";
	}

	public override void Activate()
	{
		base.Activate();

		CoreGameInputController.Instance.EnableUserInput = false;
		
		UnitEntity[] units = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
		for (int i = 0; i < units.Length; i++)
		{
			if (units[i] != null)
			{
				GameObject effectGO = ObjectPoolManager.InstantiateGO(HealingWavePrefab.gameObject, units[i].transform.position, Quaternion.identity);
				effectGO.transform.parent = units[i].transform;
				HealingWaveEntity effect = effectGO.GetComponent<HealingWaveEntity>();

				// The heal scales with the healed unit's TotRec, not the caster's. With
				// BasePercentage 0.5 at level 1, a unit with 400 REC heals 200.
				int rec = Utility.FloatToInt(units[i].TotRec * (BasePercentage + PercentGainPerLvl * (_skillLvl - 1)));
				units[i].RecoverHealth(_unitEntity, this, rec);
				effect.Init(units[i]);
			}
		}
		// Input stays off for the whole wave animation, even though the skill deactivates before
		// this callback fires.
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(HealingWaveEntity.AnimationDuration, () => {
			CoreGameInputController.Instance.EnableUserInput = true;
		}));
		
		for (int i = 0; i < units.Length; i++)
		{
			if (units[i] != null)
			{
				// Walks backward so that removing an entry does not shift the indices still to be
				// visited.
				for (int j = units[i].StatusControl.Statuses.Count - 1; j >= 0; j--)
				{
					if (units[i].StatusControl.Statuses[j] != null && units[i].StatusControl.Statuses[j].Name != null && 
						units[i].StatusControl.Statuses[j].BuffType == StatusData.BuffTypeEnum.Negative)
					{
						Vector3 toastPos = units[i].transform.position;
						// Each cured status gets its own toast, offset by up to 60 units on x and
						// y, so several toasts from one unit spread out.
						toastPos.x += UnityEngine.Random.Range(-60f, 60f);
						toastPos.y += UnityEngine.Random.Range(-60f, 60f);
						UIToastController.Instance.CreateTextToast(toastPos, "-" + units[i].StatusControl.Statuses[j].ShortForm, SolvaraColor.Green, SolvaraColor.Green, 0.8f);
						units[i].StatusControl.Remove(units[i].StatusControl.Statuses[j]);
					}
				}
			}
		}

		Deactivate();
	}
}
