/*
 * Gives a unit's support skill projectiles a chance, on each hit, to debuff the struck enemy
 * according to that enemy's element. Init hooks the skill's projectile-creation event. Each new
 * projectile is recorded in _curEntities and gets ChanceToInflictNegativeStatus on its pre-damage
 * event and EntityCleanUp on its cleanup event, which removes both handlers again. IsActive
 * reports whether any recorded projectile is still live. Rolls come from a per-unit generator
 * created in Init, so Init must run before any projectile fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EggCantripPS : PassiveSkillBase
{
	public float PercentChance = 10f;

	public float PercentGainPerLvl = 1f;

	public int NumTurns = 2;

	/// <summary>
	/// Seeded in Init from the unit index plus the battle seed, so each unit draws its own sequence
	/// tied to that seed.
	/// </summary>
	private UnityRandom _random;
	
	private Job _removeDelegates;

	/// <summary>
	/// Holds every projectile handed to this skill since the list was last emptied. Entries are
	/// never removed one by one, only all at once by IsActive.
	/// </summary>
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
			// Reached only when no tracked projectile is active, so the list is emptied to stop it
			// growing across casts.
			this._curEntities.Clear();
			return false;
		}
	}

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return string.Concat(new object[] {
			(this.PercentChance + this.PercentGainPerLvl * (float)(skillLvl - 1)).ToString("#0.#%"),
			" chance to inflict a negative status on enemies in the Egg Bomb's explosion radius based on their element for ",
			this.NumTurns,
			(this.NumTurns <= 1) ? " turn." : " turns."
		});
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);

		this._random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

		// A player unit has one support skill. Any other unit is treated as a CreepUnit with
		// several support skills, and each of them is hooked.
		WanJiaQiu wanjiaqiu = unitEntity as WanJiaQiu;
		if (wanjiaqiu != null)
		{
			wanjiaqiu.FSSkill.OnInitialiseFSProjectile += delegate(FriendshipSkillEntity obj)
			{
				this._curEntities.Add(obj);
				obj.BeforeFSDamageTarget += this.ChanceToInflictNegativeStatus;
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
					obj.BeforeFSDamageTarget += this.ChanceToInflictNegativeStatus;
					obj.OnCleanUp += this.EntityCleanUp;
				};
			}
		}
	}

	private void ChanceToInflictNegativeStatus(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
	{
		// Hits with no target unit return before a roll is drawn, so they don't advance the random
		// sequence.
		if (dmgObj.Target == null)
		{
			return;
		}
		// The hit goes on only when the roll is at or below the level-scaled chance. For example,
		// a chance of 0.12 against a roll of 0.3 returns with no debuff.
		if (this.PercentChance + this.PercentGainPerLvl * (float)(this._skillLvl - 1) < this._random.Range(0f, 1f))
		{
			return;
		}
		// The struck enemy's element picks the debuff. Elements without a case here get nothing,
		// though the roll was still used.
		switch (dmgObj.Target.AssignedUnitData.Elem)
		{
			case ElementEnum.Fire:
				/* 10% DEF reduction for NumTurns. */
				ModifierTypeHelper.SetStatusOnTarget(dmgObj.Target, ModifierTypeEnum.DEF, this._unitEntity, base.name, -0.1f, this.NumTurns);
				break;
			case ElementEnum.Water:
				/* 10% ATK reduction for NumTurns. */
				ModifierTypeHelper.SetStatusOnTarget(dmgObj.Target, ModifierTypeEnum.ATK, this._unitEntity, base.name, -0.1f, this.NumTurns);
				break;
			case ElementEnum.Nature:
				/* Infect Poison for NumTurns. */
				StatusTypeHelper.SetStatusOnTarget(dmgObj.Target, StatusTypeEnum.Poison, this._unitEntity, base.name, this.NumTurns);
				break;
			case ElementEnum.Light:
				/* 5% ATK, DEF and REC reduction for NumTurns. */
				ModifierTypeHelper.SetStatusOnTarget(dmgObj.Target, ModifierTypeEnum.ATK, this._unitEntity, base.name, -0.05f, this.NumTurns);
				ModifierTypeHelper.SetStatusOnTarget(dmgObj.Target, ModifierTypeEnum.DEF, this._unitEntity, base.name, -0.05f, this.NumTurns);
				ModifierTypeHelper.SetStatusOnTarget(dmgObj.Target, ModifierTypeEnum.REC, this._unitEntity, base.name, -0.05f, this.NumTurns);
				break;
			case ElementEnum.Dark:
				/* Infect Bleed for NumTurns. */
				StatusTypeHelper.SetStatusOnTarget(dmgObj.Target, StatusTypeEnum.Bleed, this._unitEntity, base.name, this.NumTurns);
				break;
		}
	}
	
	/// <summary>
	/// Unhooks both handlers when a projectile is cleaned up, so later hits by that object no
	/// longer run this effect. The object stays in _curEntities until IsActive clears the list.
	/// </summary>
	private void EntityCleanUp(FriendshipSkillEntity fsEntity)
	{
		fsEntity.BeforeFSDamageTarget -= this.ChanceToInflictNegativeStatus;
		fsEntity.OnCleanUp -= this.EntityCleanUp;
	}
}
