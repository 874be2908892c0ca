/*
 * Lets a unit's support skill projectiles inflict a Bleed status on the enemies they hit. Init
 * hooks projectile creation for a player's single support skill or for every skill of a creep.
 * Each projectile is tracked in _curEntities and gets ChanceToBleed after it deals damage. It also
 * gets EntityCleanUp, which removes both handlers when it is cleaned up. IsActive is true while
 * any tracked projectile is active and empties the list otherwise.
 */
using System;
using UnityEngine;

using System.Collections.Generic;

public class FSCauseBleedPS : PassiveSkillBase
{
    public float PercentChance = 10f;

    public float PercentGainPerLvl = 1f;

    public int Duration = 2;
    
    private UnityRandom _random;
    
    private Job _removeDelegates;

    private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();

	public override bool IsActive
	{
		get
		{
			for (int i = 0; i < this._curEntities.Count; i++)
			{
				if (this._curEntities[i].gameObject.activeSelf)
				{
					return true;
				}
			}
			this._curEntities.Clear();
			return false;
		}
	}

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		// At a chance of 1 or more, the text states the effect without a percentage.
		if (this.PercentChance + this.PercentGainPerLvl * (float)(skillLvl - 1) >= 1f)
		{
			return "Support skill hits inflict 'Bleed' status on enemies for " + this.Duration + ((this.Duration > 1) ? " turns." : " turn.");
		}
		return "Support skill hits have a " + (this.PercentChance + this.PercentGainPerLvl * (float)(skillLvl - 1)).ToString("#0.#%") + " chance to inflict 'Bleed' status on enemies for " + this.Duration + ((this.Duration > 1) ? " turns." : " turn.");
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);

		this._random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

		WanJiaQiu wanjiaqiu = unitEntity as WanJiaQiu;
		if (wanjiaqiu != null)
		{
			wanjiaqiu.FSSkill.OnInitialiseFSProjectile += delegate(FriendshipSkillEntity obj)
			{
				this._curEntities.Add(obj);
				obj.AfterFSDamageTarget += this.ChanceToBleed;
				obj.OnCleanUp += this.EntityCleanUp;
			};
		}
		else
		{
			CreepUnit creepUnit = unitEntity as CreepUnit;
			for (int i = 0; i < creepUnit.FSSkills.Length; i++)
			{
				creepUnit.FSSkills[i].OnInitialiseFSProjectile += delegate(FriendshipSkillEntity obj)
				{
					this._curEntities.Add(obj);
					obj.AfterFSDamageTarget += this.ChanceToBleed;
					obj.OnCleanUp += this.EntityCleanUp;
				};
			}
		}
	}

	private void ChanceToBleed(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
	{
		// The roll is drawn before the target check, so a hit with no target still advances the
		// random sequence.
		if (this._random.Range(0f, 1f) < this.PercentChance + this.PercentGainPerLvl * (float)(this._skillLvl - 1) && dmgObj.Target != null)
		{
			// Matched by this skill's name with this unit as its source, so a repeat proc
			// refreshes the Bleed this skill placed instead of adding another.
			BleedStatus bleedStatus = dmgObj.Target.StatusControl.Find<BleedStatus>(base.name, this._unitEntity);
			if (bleedStatus == null)
			{
				BleedStatus status = new BleedStatus
				{
					Name = base.name,
					Duration = this.Duration,
					OriginatorElem = this._unitEntity.AssignedUnitData.Elem
				};
				dmgObj.Target.StatusControl.Add(status, this._unitEntity);
			}
			else
			{
				// Refreshing restarts the countdown at Duration turns.
				bleedStatus.Remaining = this.Duration;
				bleedStatus.Duration = this.Duration;
			}
			SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "BLEED", SolvaraColor.Red, SolvaraColor.Red, 0.75f);
		}
	}

	/// <summary>
	/// Unhooks both handlers, so later hits by that object no longer roll for Bleed. The object
	/// stays listed until IsActive clears the list.
	/// </summary>
	private void EntityCleanUp(FriendshipSkillEntity fsEntity)
	{
		fsEntity.AfterFSDamageTarget -= this.ChanceToBleed;
		fsEntity.OnCleanUp -= this.EntityCleanUp;
	}
}
