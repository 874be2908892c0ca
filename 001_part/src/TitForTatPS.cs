/*
 * Runs a passive skill that fires the unit's support skill repeatedly whenever a non-boss creep
 * teammate dies. Init subscribes to the death of each current non-boss creep teammate and of
 * creeps spawned later. It also hooks the unit's own death to remove those subscriptions. Each
 * teammate death queues a coroutine that locks input until the unit is inactive, then activates a
 * skill ActivateTotalNumOfTimes times, ActivationInterval apart.
 */
using System;
using System.Collections;
using UnityEngine;

public class TitForTatPS : PassiveSkillBase
{
	public float ActivationInterval = 0.5f;
	public int ActivateTotalNumOfTimes = 3;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "This unit's support skill is activated " + ActivateTotalNumOfTimes + " times when a teammate is killed.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		UnitEntity[] unitsFromTeam = CoreGameManager.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);
		for (int i = 0; i < unitsFromTeam.Length; i++)
		{
			if (unitsFromTeam[i] != unitEntity)
			{
				CreepUnit creepUnit = unitsFromTeam[i] as CreepUnit;
				// Only non-boss creeps are watched at setup; creeps spawned later are watched
				// without a boss check.
				if (!(creepUnit == null) && (!(creepUnit != null) || !creepUnit.IsBoss))
				{
					creepUnit.OnDeath += HandleIfKilled;
				}
			}
		}
		unitEntity.OnDeath += HandleOnDeath;
		CoreGameManager.Instance.InstantiateCreepWhileGameInProgress += HandleNewCreepsInstantiated;
	}

	private void HandleNewCreepsInstantiated(CreepUnit[] creepUnits)
	{
		for (int i = 0; i < creepUnits.Length; i++)
		{
			if (creepUnits[i] != null)
			{
				creepUnits[i].OnDeath += HandleIfKilled;
			}
		}
	}

	private void HandleOnDeath(UnitEntity unit)
	{
		UnitEntity[] unitsFromTeam = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
		for (int i = 0; i < unitsFromTeam.Length; i++)
		{
			if (unitsFromTeam[i] != _unitEntity)
			{
				CreepUnit creepUnit = unitsFromTeam[i] as CreepUnit;
				if (!(creepUnit == null))
				{
					creepUnit.OnDeath -= HandleIfKilled;
				}
			}
		}
		CoreGameManager.Instance.InstantiateCreepWhileGameInProgress -= HandleNewCreepsInstantiated;
	}

	private void HandleIfKilled(UnitEntity unit)
	{
		CreepUnit creepUnit = unit as CreepUnit;
		if (creepUnit != null)
		{
			// Unsubscribed on the first death so one creep triggers at most one burst.
			creepUnit.OnDeath -= HandleIfKilled;
		}
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(HandleIfKilledCoroutine());
	}

	private IEnumerator HandleIfKilledCoroutine()
	{
		CoreGameInputController.Instance.EnableUserInput = false;
		// Waits until this unit is no longer active before firing.
		while (_unitEntity.IsActive)
		{
			yield return null;
		}
		float t = 0f;
		for (int _timesActivated = 0; _timesActivated < ActivateTotalNumOfTimes; _timesActivated++)
		{
			if (_timesActivated > 0)
			{
				t = 0f;
				while (t <= ActivationInterval)
				{
					yield return null;
					t += Time.fixedDeltaTime;
				}
			}
			CreepUnit creep = _unitEntity as CreepUnit;
			if (creep != null)
			{
				int maxIdx = 0;
				// Picks the skill with the lowest cooldown that is not named "Creep SS". Index 0
				// is replaced by the first eligible index if it is itself "Creep SS".
				for (int i = 1; i < creep.AttackSkillsCooldown.Length; i++)
				{
					if (!creep.FSSkills[i].name.Equals("Creep SS"))
					{
						if (creep.FSSkills[maxIdx].name.Equals("Creep SS") || creep.AttackSkillsCooldown[maxIdx] > creep.AttackSkillsCooldown[i])
						{
							maxIdx = i;
						}
					}
				}
				creep.FSSkills[maxIdx].Activate();
				continue;
			}
			// A non-creep unit fires nothing; input is restored with no toast.
			CoreGameInputController.Instance.EnableUserInput = true;
			yield break;
		}
		UIToastController.Instance.CreateTextToast(_unitEntity.transform.position, "TIT FOR TAT", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
		CoreGameInputController.Instance.EnableUserInput = true;
	}
}
