/*
 * Fires the active player unit's support skill several times and boosts the damage of every
 * projectile it spawns meanwhile. The coroutine subscribes to that skill's
 * OnInitialiseFSProjectile and activates it ActivateNumOfTimes times, ActivationInterval apart. It
 * waits until both its tracked entities and the support skill are idle, then unsubscribes,
 * deactivates and restores input.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OutburstSS : SpecialSkillBase
{
	public int ActivateNumOfTimes;
	public float DamagePercentBoost;
	public float DamagePercentIncreasePerLvl;
	public float ActivationInterval = 0.3f;
	List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Triggers the active unit's support skill " + ActivateNumOfTimes.ToString() + " times and boosts it's damage by " + (DamagePercentBoost + DamagePercentIncreasePerLvl * (skillLvl - 1)).ToString("#0.#%") + ".";
	}

	public override bool IsActive
	{
		get
		{
			// Returns true while any tracked entity is active. Once all are inactive, it also
			// clears the list, so reading this property has a side effect.
			for (int i = 0; i < _curEntities.Count; i++)
			{
				if (_curEntities[i].gameObject.activeSelf)
					return true;
			}
			_curEntities.Clear();
			return false;
		}
	}

	public override void Activate()
	{
		base.Activate();
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateBumpSkillCoroutine());
	}

	IEnumerator ActivateBumpSkillCoroutine()
	{
		CoreGameInputController.Instance.EnableUserInput = false;

		WanJiaQiu unit = _unitEntity as WanJiaQiu;
		if (unit == null)
		{
			// A caster that is not a WanJiaQiu ends the skill at once, still restoring input.
			Deactivate();
			CoreGameInputController.Instance.EnableUserInput = true;
			yield break;
		}

		CoreGameManager.Instance.CurActivePlayerUnit.FSSkill.OnInitialiseFSProjectile += HandleOnInitialiseFSProjectile;

		int _timesActivated = 0;
		while (_timesActivated < ActivateNumOfTimes)
		{
			// Interval between activations
			if (_timesActivated > 0)
			{
				float t = 0f;
				while (t <= ActivationInterval)
				{
					yield return null;
					t += Time.fixedDeltaTime;
				}
			}

			CoreGameManager.Instance.CurActivePlayerUnit.FSSkill.Activate();
			_timesActivated++;
		}

		// The support skill spawns its projectiles in its own later fixed steps.
		while (IsActive || CoreGameManager.Instance.CurActivePlayerUnit.FSSkill.IsActive)
		{
			yield return null;
		}

		CoreGameManager.Instance.CurActivePlayerUnit.FSSkill.OnInitialiseFSProjectile -= HandleOnInitialiseFSProjectile;
		Deactivate();

		CoreGameInputController.Instance.EnableUserInput = true;
	}

	void HandleOnInitialiseFSProjectile(FriendshipSkillEntity fsEntity)
	{
		// Each new projectile is tracked for IsActive and hooked for the bonus.
		// HandleEntityCleanUp removes both hooks, but the entry stays listed until IsActive clears
		// the list.
		_curEntities.Add(fsEntity);
		fsEntity.BeforeFSDamageTarget += HandleBeforeFSDamageTarget;
		fsEntity.OnCleanUp += HandleEntityCleanUp;
	}

	void HandleBeforeFSDamageTarget(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
	{
		// Adds the floored boost: 120 original damage at 50% adds 60.
		dmgObj.AdditionalDmg += Mathf.FloorToInt(dmgObj.OriginalDmg * (DamagePercentBoost + DamagePercentIncreasePerLvl * (_skillLvl - 1)));
	}

	void HandleEntityCleanUp(FriendshipSkillEntity fsEntity)
	{
		fsEntity.BeforeFSDamageTarget -= HandleBeforeFSDamageTarget;
		fsEntity.OnCleanUp -= HandleEntityCleanUp;
	}
}
