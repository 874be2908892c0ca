using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The battle's jobs through CoreGameManager in CoreGameScene, started as a stage starts.</summary>
public class BattleTests : GameTest
{
	static CoreGameManager Game { get { return SolvaraMonoSingleton<CoreGameManager>.Instance; } }

	/// <summary>Starts a stage of world 1 as PreBattlePanel does (stageStartSinglePlayer, the setup from its answer,
	/// CoreGameScene) with a team of the given unit numbers, and runs until the first unit's turn.</summary>
	static void StartStage(string stageId, params int[] team)
	{
		EngineHost.RegisterScene(2, "CoreGameScene", BattleScene.Build);
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("scenes/DynamicAssetsManager")); // kept from the boot scene
		Accounts.SignUpNewPlayer();
		Assert.True(EngineHost.RunUntil(() => SolvaraMonoSingleton<UnitDataService>.Instance.IsInitialised && SolvaraMonoSingleton<WorldDataService>.Instance.IsWorldDataPulled, 300));
		WorldData world = SolvaraMonoSingleton<WorldDataService>.Instance.GetLocalWorldData(1);
		ChapterData chapter = SolvaraMonoSingleton<WorldDataService>.Instance.GetLocalChapterData(1, int.Parse(stageId.Split('-')[1]));
		StageData stage = chapter.Stages.First(s => s.Id == stageId);
		SolvaraMonoSingleton<UserDataService>.Instance.StartSinglePlayerGame(world, chapter, stage, null, (success, data) =>
		{
			Assert.True(success);
			UserUnitData[] units = team.Select(n => new UserUnitData { UnitNum = n }).ToArray();
			CoreGameManager.IsLoadingSavedGame = false;
			CoreGameManager.Setup = new CoreGameSetup { GameMode = GameModeEnum.Story, RandomSeed = 1, // the skills' rolls repeat each run (the engine's Random does not)
				GameInstanceId = data.GameInstanceId,
				Team1StartingUnits = units, Team1UnitsPlayerIdx = new int[units.Length], TeamIdx = 1, WorldId = world.Id, ChapterId = chapter.Id,
				StageId = stageId, StageData = data.StageData, WorldType = world.Type };
			SceneManager.LoadScene(2);
		});
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 2 && Game.CurActivePlayerUnit != null, 1200), "no first turn");
		EngineHost.RunSeconds(2f);
	}

	/// <summary>Presses the field, drags back away from the target and releases, as a finger does.</summary>
	static void Shoot(WanJiaQiu unit, Vector3 target, float pull = 300f)
	{
		tk2dUIItem field = SolvaraMonoSingleton<GameField>.Instance.GameFieldUIItem;
		Vector3 press = new Vector3(540f, 960f), back = (target - unit.transform.position).normalized * pull;
		Input.mousePosition = press;
		field.SimulateDown();
		EngineHost.RunFrames(2);
		Input.mousePosition = press - new Vector3(back.x, back.y);
		EngineHost.RunFrames(2);
		field.SimulateRelease();
		Assert.True(unit.HasMadeMoveYet);
	}

	/// <summary>Runs until the next unit's turn has come (the enemy turn played out between).</summary>
	static void RunToNextTurn()
	{
		WanJiaQiu unit = Game.CurActivePlayerUnit;
		Assert.True(EngineHost.RunUntil(() => Game.CurActivePlayerUnit != null && Game.CurActivePlayerUnit != unit && !Game.CurActivePlayerUnit.HasMadeMoveYet, 3600), "no next turn");
	}

	[Fact]
	public void StageSetsUpUnitsWavesAndTeamHpAndRunsTurnsAndWaves()
	{
		StartStage("1-1-2", 1, 9);
		Transform field = SolvaraMonoSingleton<GameField>.Instance.transform;
		Assert.Equal(new[] { 1, 9 }, Game.Team1PlayerUnits.Select(u => u.AssignedUnitData.Id));
		Assert.Equal(Game.Team1PlayerUnits.Sum(u => u.TotHp), Game.Team1MaxHP);
		Assert.Equal(Game.Team1MaxHP, Game.Team1CurHP);
		Assert.Equal(new[] { 21, 20 }, Game.CreepUnits.Select(c => c.AssignedUnitData.Id));
		Assert.Equal(new[] { 280, 260 }, Game.CreepUnits.Select(c => c.CurHp));
		Assert.NotNull(field.Find("grass1(Clone)"));
		Assert.Equal(0, Game.WaveNumber);
		Assert.Same(Game.Team1PlayerUnits[0], Game.CurActivePlayerUnit);
		Assert.Empty(Game.Deposits);

		// a turn that dealt damage: the next unit's turn, and the wave's deposit comes up
		Shoot(Game.CurActivePlayerUnit, Game.CreepUnits[0].transform.position);
		RunToNextTurn();
		Assert.Same(Game.Team1PlayerUnits[1], Game.CurActivePlayerUnit);
		Assert.Equal(1, Game.TurnNumber);
		DepositEntity deposit = Assert.Single(Game.Deposits);
		Assert.Equal("Speed", deposit.name);

		// the wave cleared: the next wave's creeps and background, the deposits gone
		foreach (CreepUnit creep in Game.CreepUnits)
			Game.CurActivePlayerUnit.DealDamageToTargetInDmgObj(Game.CurActivePlayerUnit.CreateDamageObj(creep, creep.transform.position, 10000, DamageType.Strike));
		Assert.True(EngineHost.RunUntil(() => Game.WaveNumber == 1 && Game.CurActivePlayerUnit != null && !Game.CurActivePlayerUnit.HasMadeMoveYet, 1200));
		Assert.Equal(new[] { 21 }, Game.CreepUnits.Select(c => c.AssignedUnitData.Id));
		Assert.NotNull(field.Find("grass2(Clone)"));
		Assert.True(deposit == null);
	}

	[Fact]
	public void ShotStrikesByElementBouncesOffWallsAndEnemiesFiresBumpedAllyAndTakesDeposit()
	{
		StartStage("1-2-2", 1, 9);
		WanJiaQiu fire = Game.Team1PlayerUnits[0], ally = Game.Team1PlayerUnits[1];
		CreepUnit nature = Game.CreepUnits[0];
		var hits = new List<DamageObject>();
		foreach (CreepUnit creep in Game.CreepUnits) creep.AfterTakingDamage += hits.Add;
		bool? bounced = null;
		fire.AfterStrikeHit += d => bounced = bounced ?? fire.MovementControl.velocity.y < 0f;

		// a Fire unit's strike on a Nature creep: its attack and the element bonus; it bounces back
		Shoot(fire, nature.transform.position);
		RunToNextTurn();
		DamageObject strike = hits[0];
		Assert.Equal(DamageType.Strike, strike.DamageType);
		Assert.Same(nature, strike.Target);
		Assert.Equal(fire.TotAtk, strike.OriginalDmg);
		Assert.Equal(Mathf.FloorToInt(fire.TotAtk * DamageObject.ELEMENT_BONUS_MULTIPLIER), strike.AdditionalDmg);
		Assert.Equal(nature.TotHp - strike.OriginalDmg - strike.AdditionalDmg, nature.CurHp);
		Assert.True(bounced == true);

		// the ally bumped fires its support skill; a deposit on the way is taken
		Game.CreateDeposit("Speed", (fire.transform.localPosition + ally.transform.localPosition) / 2f);
		DepositEntity deposit = Game.Deposits.Last();
		hits.Clear();
		Shoot(ally, fire.transform.position);
		RunToNextTurn();
		Assert.Contains(hits, d => d.DamageType == DamageType.FS && d.Originator == fire);
		Assert.False(deposit.collider.enabled);

		// into the left wall: it turns back
		float? turnedTo = null;
		fire.CollidedWithWall += p => turnedTo = turnedTo ?? fire.MovementControl.velocity.x;
		Shoot(fire, fire.transform.position + new Vector3(-100f, 20f));
		RunToNextTurn();
		Assert.True(turnedTo > 0f);
	}

	[Fact]
	public void SupportSkillFiredAsTheLastEnemiesLeaveTheFieldStillLetsTheTurnEnd()
	{
		StartStage("1-1-2", 9, 21);
		WanJiaQiu first = Game.Team1PlayerUnits[0], bat = Game.Team1PlayerUnits[1];
		// the wave struck down, the bumped bat stabs (Stab) at the fallen creeps, which leave the field mid-burst:
		// the burst ends there and the next turn comes
		foreach (CreepUnit creep in Game.CreepUnits)
			first.DealDamageToTargetInDmgObj(first.CreateDamageObj(creep, creep.transform.position, 10000, DamageType.Strike));
		EngineHost.RunSeconds(0.5f);
		bat.ActivateFriendSkill();
		SolvaraMonoSingleton<CoreGameInputController>.Instance.ForceTurnOver();
		RunToNextTurn();
	}

	[Fact]
	public void SpecialSkillReadiesOverDamagingTurnsAndFiresFromItsIconAndPassiveTriggersOnSupportHit()
	{
		Resources.Load<FieryHitPS>("ps/Fiery Hit").PercentChance = 1f; // the fire unit's passive, sure to trigger here
		StartStage("1-1-2", 1, 9);
		WanJiaQiu fire = Game.Team1PlayerUnits[0], healer = Game.Team1PlayerUnits[1];
		UIUnitsPanelUnitIcon icon = SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UnitIcons[1];
		Assert.Equal("3", icon.SSCooldownTM.text);

		// the bumped ally's support hits carry its passive (Fiery Hit: the target takes more damage)
		var added = new List<StatusData>(); // a creep that the hits kill takes its statuses with it
		foreach (CreepUnit creep in Game.CreepUnits) creep.StatusControl.AfterAddingStatus += added.Add;
		Shoot(fire, Game.CreepUnits.First(c => c).transform.position);
		RunToNextTurn();
		Shoot(healer, fire.transform.position);
		RunToNextTurn();
		Assert.Contains(added, st => st.Name == "Fiery Hit" && st is DefenseBoostStatus);
		Shoot(fire, Game.CreepUnits.First(c => c).transform.position);
		RunToNextTurn();

		// three turns that dealt damage: the special skill is ready; its icon fires it
		Assert.Equal(0, healer.SpecialSkillTurnsBeforeUsable);
		Assert.Equal("", icon.SSCooldownTM.text);
		int heals = 0;
		foreach (WanJiaQiu unit in Game.Team1PlayerUnits) unit.AfterRecoverHp += (skill, hp) => heals++;
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false; // as in the tutorial's skill lesson
		icon.UIItem.SimulateClick();
		EngineHost.RunSeconds(3f);
		Assert.Equal(2, heals);
		Assert.Equal(3, healer.SpecialSkillTurnsBeforeUsable);
	}

	[Fact]
	public void StatusesActEachTurnAndRunOut()
	{
		StartStage("1-1-2", 1, 9);
		WanJiaQiu first = Game.Team1PlayerUnits[0], second = Game.Team1PlayerUnits[1];
		CreepUnit creep = Game.CreepUnits[0];
		CoreGameInputController input = SolvaraMonoSingleton<CoreGameInputController>.Instance;

		// on the creep: poison (5% of max HP) and burn (a set amount) each enemy turn, for two turns
		StatusTypeHelper.SetStatusOnTarget(creep, StatusTypeEnum.Poison, first, "Poison", 2);
		creep.StatusControl.Add(new BurnStatus { Name = "Burn", Duration = 2, DamageAmt = 30 }, first);
		// on the team: a boost for this turn, a stun on the next unit, immunity refusing poison, a shield
		int atk = first.TotAtk;
		ModifierTypeHelper.SetStatusOnTarget(first, ModifierTypeEnum.ATK, second, "Boost", 0.5f, 1);
		Assert.Equal(atk + Mathf.FloorToInt(atk * 0.5f), first.TotAtk);
		second.StatusControl.Add(new StunStatus { Name = "Stun", Duration = 2 }, creep);
		first.StatusControl.Add(new ImmunityStatus { Name = "Immunity", Duration = 1 }, second);
		StatusTypeHelper.SetStatusOnTarget(first, StatusTypeEnum.Poison, creep, "Poison", 2);
		Assert.Null(first.StatusControl.Find<PoisonStatus>());
		second.StatusControl.Add(new ManaShieldStatus { Name = "Shield", Duration = 2, ShieldAmt = 50 }, first);
		int hp = Game.Team1CurHP;
		creep.DealDamageToTargetInDmgObj(creep.CreateDamageObj(second, second.transform.position, 80, DamageType.FS));
		Assert.Equal(hp - 30, Game.Team1CurHP);

		input.ForceTurnOver();
		RunToNextTurn();
		Assert.Equal(creep.TotHp - Mathf.RoundToInt(creep.TotHp * 0.05f) - 30, creep.CurHp);
		Assert.Equal(atk, first.TotAtk);

		// the stunned unit's turn passes without a move; the stun and its label are gone after it
		Vector3 stunnedAt = second.transform.position;
		Assert.True(second.StatusDisplayTextMesh.gameObject.activeInHierarchy);
		RunToNextTurn();
		Assert.Equal(stunnedAt, second.transform.position);
		Assert.Null(second.StatusControl.Find<StunStatus>());
		Assert.False(second.StatusDisplayTextMesh.gameObject.activeInHierarchy);

		input.ForceTurnOver();
		RunToNextTurn();
		Assert.Equal(creep.TotHp - 2 * (Mathf.RoundToInt(creep.TotHp * 0.05f) + 30), creep.CurHp);
		Assert.Empty(creep.StatusControl.Statuses);
		Assert.Empty(first.StatusControl.Statuses);
		Assert.False(creep.StatusDisplayTextMesh.gameObject.activeInHierarchy || first.StatusDisplayTextMesh.gameObject.activeInHierarchy);
	}

	[Fact]
	public void CreepsAttackOnCooldownUseTheirSkillAndEscape()
	{
		StartStage("1-1-3", 1, 9);
		CoreGameInputController input = SolvaraMonoSingleton<CoreGameInputController>.Instance;
		CreepUnit imp = Game.CreepUnits[0], bat = Game.CreepUnits[1];
		Assert.Equal(new[] { 2, 2 }, imp.AttackSkillsCooldown);
		Assert.Equal(new[] { 2, 3 }, bat.AttackSkillsCooldown);
		int hp = Game.Team1CurHP;

		// an enemy turn counts the cooldowns down; nothing is due yet
		input.ForceTurnOver();
		RunToNextTurn();
		Assert.Equal(new[] { 1, 1 }, imp.AttackSkillsCooldown);
		Assert.Equal(hp, Game.Team1CurHP);

		// the next, with a unit gone up close: the imp's melee attack strikes it, and the imp casts its own special
		// skill as a creep skill (it cheers itself on, which brings one of its attacks a turn forward)
		Vector3 start = Game.Team1PlayerUnits[0].transform.position;
		Game.Team1PlayerUnits[0].transform.position = imp.transform.position + new Vector3(0f, -200f);
		input.ForceTurnOver();
		RunToNextTurn();
		Assert.True(Game.Team1CurHP < hp);
		Assert.NotNull(imp.StatusControl.Find<AttackBoostStatus>("Cheer"));
		Assert.Equal(3, imp.AttackSkillsCooldown.Sum());

		// the third: the bat's escape is due; it leaves the field with no reward
		Game.Team1PlayerUnits[0].transform.position = start;
		input.ForceTurnOver();
		RunToNextTurn();
		Assert.True(bat == null);
		Assert.Equal(0, CoreGameManager.Earnings.PlayerExpEarned);

		// the wave cleared, the next brings the boss: its guardian passive cuts the damage it takes, not all of it
		WanJiaQiu striker = Game.Team1PlayerUnits[0];
		striker.DealDamageToTargetInDmgObj(striker.CreateDamageObj(imp, imp.transform.position, 1000000, DamageType.Strike));
		RunToNextTurn();
		CreepUnit boss = Game.CreepUnits.Single(c => c);
		Assert.True(boss.AssignedCreepUnitData.IsBoss);
		striker.DealDamageToTargetInDmgObj(striker.CreateDamageObj(boss, boss.transform.position, 100, DamageType.Strike));
		Assert.True(boss.CurHp < boss.TotHp);
	}

	/// <summary>The skills written for creeps: a creep holds them as its attacks or passives.</summary>
	static readonly string[] CreepSkills = { "Creep Escape", "Creep SS", "Elusive", "Mass Assault", "Summon Minion", "Boss Guardian", "Creep Retreat", "Enrage", "Boost Percent Stats On Teammate Killed", "Enchant", "Pounce", "Charged Burst" };

	/// <summary>Each skill asset in turn on a unit holding it (a creep for the creeps' own skills): it loads, starts
	/// (support and special skills fire), leaves a mark on the battle (damage, heal, status, a hook, a move or its own
	/// state; a passive with no battle part is exempt), logs no exception and lets the turn go on.</summary>
	[Fact]
	public void EverySkillAssetLoadsOnAUnitHoldingItAndActs()
	{
		UnityEngine.Random.InitState(7);
		StartStage("1-2-2", 5, 1, 9, 20);
		WanJiaQiu ally = Game.Team1PlayerUnits[1];
		ally.AssignedUserUnitData.SSExp = 100000;
		// fresh creeps come in for each skill; a skill that clears them brings the next of many waves
		StageData stage = CoreGameManager.Setup.StageData;
		stage.CreepWaves = Enumerable.Repeat(stage.CreepWaves[0], 50).ToArray();
		string wave = Newtonsoft.Json.JsonConvert.SerializeObject(stage.CreepWaves[0].Creeps);
		int effects = 0;
		Action<UnitEntity> count = unit =>
		{
			unit.AfterTakingDamage += d => effects++;
			unit.AfterRecoverHp += (skill, hp) => effects++;
			unit.StatusControl.AfterAddingStatus += status => effects++;
		};
		foreach (WanJiaQiu unit in Game.Team1PlayerUnits) count(unit);
		var log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		var failed = new List<string>();
		try
		{
			foreach (string kind in new[] { "fs", "ss", "ps" })
				foreach (string name in Directory.GetFiles(Path.Combine(EngineHost.ResourcesPath, kind)).Select(Path.GetFileNameWithoutExtension))
					// a skill that picks its targets at random may miss them all once: it gets a second go, with another seed
					for (int attempt = 0; attempt < 2; attempt++)
					{
						CoreGameManager.Setup.RandomSeed += attempt;
						// a fresh field: new creeps, the team at full health with no statuses (but a poison for the cleansers),
						// a player turn not yet played, the holder and the active unit up close
						EngineHost.RunUntil(() => Game.CurActivePlayerUnit != null && !Game.CurActivePlayerUnit.HasMadeMoveYet, 1200);
						foreach (CreepUnit old in Game.CreepUnits.Where(c => c)) UnityEngine.Object.Destroy(old.gameObject);
						Game.InstantiateCreepUnits(Newtonsoft.Json.JsonConvert.DeserializeObject<CreepUnitData[]>(wave), false, true);
						EngineHost.RunFrames(1);
						CreepUnit creep = Game.CreepUnits[Game.CreepUnits.Count - 2];
						count(creep);
						count(Game.CreepUnits.Last());
						foreach (WanJiaQiu unit in Game.Team1PlayerUnits)
							foreach (StatusData status in unit.StatusControl.Statuses.ToArray()) unit.StatusControl.Remove(status);
						Game.Team1CurHP = Game.Team1MaxHP;
						StatusTypeHelper.SetStatusOnTarget(Game.CurActivePlayerUnit, StatusTypeEnum.Poison, creep, "Poison", 2);
						ally.UpdateStartTurn();
						ally.transform.position = creep.transform.position + new Vector3(0f, -150f, -3f);
						Game.CurActivePlayerUnit.transform.position = Game.CreepUnits.Last().transform.position + new Vector3(0f, -150f);
						// a summoner calls minions in where its fallen wave mates stood
						if (name == "Summon Minion")
							ally.DealDamageToTargetInDmgObj(ally.CreateDamageObj(Game.CreepUnits.Last(), Vector2.zero, 1000000, DamageType.Strike));
						UnitEntity holder = CreepSkills.Contains(name) ? (UnitEntity)creep : ally;
						Func<string> mark = () => Hooks() + (Vector2)holder.transform.position + string.Join(",", Game.CreepUnits.Where(c => c).SelectMany(c => c.AttackSkillsCooldown))
							+ (kind == "ps" ? UnityEngine.Object.FindObjectsOfType<GameObject>().Length.ToString() : State(holder == creep ? creep.FSSkills.FirstOrDefault() : kind == "fs" ? ally.FSSkill : (object)ally.SSSkillBase));
						Action start = holder == creep ? () => creep.InitSkillAndStatus(false) : (Action)(() => ally.InitSkillAndStatus());
						if (holder == creep)
						{
							creep.AssignedCreepUnitData.FS = kind == "fs" ? new[] { new CreepUnitFSData { Name = name, Lvl = 1 } } : new CreepUnitFSData[0];
							creep.AssignedCreepUnitData.Passives = new CreepUnitPassiveData[0];
						}
						else
						{
							ally.AssignedUnitData.FS = kind == "fs" ? name : kind == "ss" ? "Homing Shot" : "Egg Bomb";
							ally.AssignedUnitData.SS = kind == "ss" ? name : "";
							ally.AssignedUnitData.Passives = new string[0];
						}
						start();
						if (kind == "ps" && holder == creep) creep.AssignedCreepUnitData.Passives = new[] { new CreepUnitPassiveData { Name = name, Lvl = 1 } };
						if (kind == "ps" && holder == ally) ally.AssignedUnitData.Passives = new[] { name };
						string before = mark();
						effects = 0;
						log.GetStringBuilder().Clear();
						start();
						if (kind != "ps") before = mark();
						if (kind == "fs" && holder == creep) creep.ExecuteCreepAtksIfAny(true, 0);
						if (kind == "fs" && holder == ally) ally.ActivateFriendSkill();
						if (kind == "ss") { ally.SpecialSkillTurnsBeforeUsable = 0; ally.ActivateSpecialSkill(); }
						EngineHost.RunSeconds(kind == "ss" ? 5f : 2f);
						Func<bool> busy = () => Game.Team1PlayerUnits.Concat<UnitEntity>(Game.CreepUnits).Any(u => u && u != Game.CurActivePlayerUnit && u.IsActive);
						EngineHost.RunUntil(() => !busy(), 1200);
						bool inert = kind == "ps" && Resources.Load("ps/" + name).GetType().GetMethod("Init").DeclaringType == typeof(SkillBase);
						string exception = log.ToString().Split('\n').FirstOrDefault(l => l.Contains("Exception"));
						bool acted = effects > 0 || mark() != before || inert;
						if (acted || attempt > 0 || exception != null || busy())
						{
							if (!acted || exception != null || busy())
								failed.Add(kind + "/" + name + (acted ? "" : " idle") + (busy() ? " busy " : " ") + exception);
							break;
						}
					}
		}
		finally { Console.SetOut(console); }
		Assert.True(failed.Count == 0, string.Join("\n", failed));
	}

	/// <summary>A skill's own state: its flags (armed, active, ...).</summary>
	static string State(object skill)
	{
		var fields = new List<string>();
		for (Type t = skill?.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
			foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
				if (f.FieldType == typeof(bool)) fields.Add(f.Name + "=" + f.GetValue(skill));
		return string.Join(",", fields);
	}

	/// <summary>What the battle's units and manager have hooked, the units' status parameters and the creeps on the field.</summary>
	static string Hooks()
	{
		var sources = Game.Team1PlayerUnits.Concat<UnitEntity>(Game.CreepUnits.Where(c => c))
			.SelectMany(u => new object[] { u, u.StatusControl, (u as WanJiaQiu)?.FSSkill }.Concat((u as CreepUnit)?.FSSkills ?? new FriendshipSkillBase[0])).Where(o => o != null).Append(Game);
		return string.Join(",", sources.SelectMany(o => o.GetType().GetFields().Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)).Select(f => ((Delegate)f.GetValue(o))?.GetInvocationList().Length)))
			+ string.Join(",", Game.Team1PlayerUnits.Concat<UnitEntity>(Game.CreepUnits.Where(c => c)).Select(u => Newtonsoft.Json.JsonConvert.SerializeObject(u.StatusControl.Parameters)));
	}
}
