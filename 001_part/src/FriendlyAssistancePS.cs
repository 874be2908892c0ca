/*
 * Gives this unit a capped chance to fire its own support skill whenever a teammate's support
 * skill is about to activate. Init hooks BeforeFSActivate and OnDeath on every other team member
 * present at that moment, and the death handler removes both hooks. The activation handler resets
 * its per-turn counter when the turn number moves on, then rolls. On a success it triggers either
 * the player unit's friend skill or a chosen creep skill.
 */
using System;
using UnityEngine;


public class FriendlyAssistancePS : PassiveSkillBase
{
	public float BasePercentChance = 0.03f;

	public float PercentGainPerLvl = 0.05f;

	public int MaxReactivation = 1;

	/// <summary>
	/// Starts at -1, so the first call in turn 0 or later resets the counter.
	/// </summary>
	private int _turnNumber = -1;

	private int _timesActivatedThisTurn;

	private UnityRandom _random;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return string.Concat(new object[]
		{
			(this.BasePercentChance + this.PercentGainPerLvl * (float)(skillLvl - 1)).ToString("#0.#%"),
			" chance to activate this unit's support skill when a teammate's support skill is activated. Max. of ",
			this.MaxReactivation,
			" additional support skill ",
			(this.MaxReactivation <= 1) ? "activation" : "activations",
			" per turn."
		});
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		
		this._random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

		UnitEntity[] unitsFromTeam = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);
		for (int i = 0; i < unitsFromTeam.Length; i++)
		{
			// Skips this unit and empty slots. Units that join the team after Init are not hooked.
			if (!(unitsFromTeam[i] == unitEntity) && !(unitsFromTeam[i] == null))
			{
				unitsFromTeam[i].BeforeFSActivate += this.HandleBeforeFSActivate;
				unitsFromTeam[i].OnDeath += this.HandleOnDeath;
			}
		}
	}

	private void HandleOnDeath(UnitEntity unitEntity)
	{
		unitEntity.BeforeFSActivate -= this.HandleBeforeFSActivate;
		unitEntity.OnDeath -= this.HandleOnDeath;
	}

	private void HandleBeforeFSActivate(FriendshipSkillBase skill, UnitEntity unit)
	{
		if (SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber > this._turnNumber)
		{
			this._turnNumber = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;
			this._timesActivatedThisTurn = 0;
		}
		// The roll is drawn before the cap test, so it is used up even when the cap has already
		// been reached.
		if (this._random.Range(0f, 1f) < this.BasePercentChance + this.PercentGainPerLvl * (float)(this._skillLvl - 1) && this._timesActivatedThisTurn < this.MaxReactivation)
		{
			WanJiaQiu wanJiaQiu = this._unitEntity as WanJiaQiu;
			if (wanJiaQiu)
			{
				// The flag is saved and restored around the extra activation, so the unit's own
				// activation state for the turn stays unchanged.
				bool isFriendshipSkillActivated = wanJiaQiu.IsFriendshipSkillActivated;
				wanJiaQiu.ActivateFriendSkill(null);
				wanJiaQiu.IsFriendshipSkillActivated = isFriendshipSkillActivated;
			}
			else
			{
				CreepUnit creepUnit = this._unitEntity as CreepUnit;
				if (creepUnit)
				{
					if (Debug.isDebugBuild)
					{
						Debug.LogWarning("This skill should not be used on a creepUnit as it's too powerful.");
					}
					int num = 0;
					// Picks the skill with the lowest cooldown and skips any skill named "Creep
					// SS"; on a tie the earlier index is kept. For example, cooldowns [3, 1, 2]
					// choose index 1. FSSkills must be at least as long as AttackSkillsCooldown.
					for (int i = 1; i < creepUnit.AttackSkillsCooldown.Length; i++)
					{
						if (creepUnit.FSSkills[i].name.Equals("Creep SS"))
						{
							continue;
						}
						if (creepUnit.FSSkills[num].name.Equals("Creep SS") || creepUnit.AttackSkillsCooldown[num] > creepUnit.AttackSkillsCooldown[i])
						{
							num = i;
						}
					}
					creepUnit.FSSkills[num].Activate();
				}
			}
			// Counts toward the cap even when the unit is neither type and nothing was activated.
			this._timesActivatedThisTurn++;
		}
	}
}
