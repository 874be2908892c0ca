/*
 * Runs one battle scene from setup to result: it spawns the player teams and creep waves, drives
 * the turn order in one long coroutine, tracks pooled team HP, deposits and earnings, and submits
 * the outcome when the game ends. Start waits for persistent data. It then either restores a save
 * through LoadSavedGame or builds fresh teams from the static Setup, initialises the field and
 * panels, and starts ManageWaveAndTurnOrderCoroutine. That coroutine alternates player-team turns
 * with creep turns in Story and Coop, or with the second team's turn in Arena and Duel, and
 * advances the active team and unit indexes that the properties and the save code read. A fall in
 * HP to zero starts death effects and the end-of-game path through PlayerDeathCheck, HandleVictory
 * or HandleGameOver. LeaveGame drops the save, submits any unfinished result and holds the scene
 * change until _submitGameComplete is true, optionally starting an auto-replay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// Reached through SolvaraMonoSingleton&lt;CoreGameManager&gt;.Instance, as this class itself does
/// in HandleLeaveGameDialogOnClick and in LeaveGame's replay check. Awake calls the base first and
/// OnDestroy calls it last.
/// </summary>
public class CoreGameManager : SolvaraMonoSingleton<CoreGameManager>
{
    #region Events

    /// <summary>
    /// Raised once per player turn after the turn number and both active unit indexes have
    /// advanced, and once at the end of LoadSavedGame.
    /// </summary>
    public Action OnTurnChanged;
    /// <summary>
    /// Raised after each team's turn in the inner turn loop, after _activeTeamIdx has already moved
    /// on to the next team.
    /// </summary>
    public Action OnPlayerTurnEnd;

    /// <summary>
    /// Raised after a new wave's creeps are spawned and their opening attacks have settled.
    /// </summary>
    public Action OnWaveChanged;
    /// <summary>
    /// Raised once a wave's creeps exist and its music is set, just before the loop waits on
    /// HoldStageStart and HoldBeforeBossMove, so handlers can set those holds to pause the wave
    /// start.
    /// </summary>
    public Action OnWaveInit;
    /// <summary>
    /// Raised at the start of HandleVictory, after user input has been disabled.
    /// </summary>
    public Action OnStageClear;

    /// <summary>
    /// Raised by ReportCreepDeath with the creep that died.
    /// </summary>
    public Action<CreepUnit> OnCreepKilled;

    /// <summary>
    /// Raised by InstantiateCreepUnits only when gameInProgress is true. The array keeps a null
    /// entry for each creep that was skipped because its HP proportion was zero or less.
    /// </summary>
    public Action<CreepUnit[]> InstantiateCreepWhileGameInProgress;

    #endregion

    #region Private Serialized Fields

    /// <summary>
    /// Played by the wave loop for non-boss waves, and on every PvP loop pass when a different clip
    /// is playing.
    /// </summary>
    [SerializeField]
    private AudioClip _battleBgm;

    /// <summary>
    /// Chosen instead of _battleBgm when any creep in the wave is a boss, both at wave start and
    /// when resuming a save.
    /// </summary>
    [SerializeField]
    private AudioClip _bossBgm;

    /// <summary>
    /// Played each time a wave's creeps are spawned.
    /// </summary>
    [SerializeField]
    private AudioClip _initialiseCreepsSfx;
    
    /// <summary>
    /// Template cloned once per filled starting slot of each team in InitialisePlayerUnits.
    /// </summary>
    [SerializeField]
    private WanJiaQiu _playerUnitTemplatePrefab;

    /// <summary>
    /// Template cloned for every creep, whether it comes from a wave, from a mid-game spawn or from
    /// a rebuilt save.
    /// </summary>
    [SerializeField]
    private CreepUnit _creepUnitTemplatePrefab;

    [SerializeField]
    private ShopPanel _shopPanelPrefab;

    /// <summary>
    /// Set to the static Setup at the end of Start. Because it holds a reference, later changes to
    /// that same object's fields show through it.
    /// </summary>
    private CoreGameSetup _setupForEditorView;

    private CoreGameEarnings _earningsForEditorView;

    #endregion

    #region Fields

    /// <summary>
    /// Set before the scene loads to make Start restore PersistentDataController.SaveGame instead
    /// of building fresh teams. Start clears it before calling LoadSavedGame, which raises it again
    /// for the duration of the load.
    /// </summary>
    public static bool IsLoadingSavedGame = false;

    /// <summary>
    /// Static, so the configuration written before the battle scene loads (mode, teams, stage,
    /// seed) is what Awake, Start and InitialisePlayerUnits read. LoadSavedGame replaces it with
    /// the saved copy, and HandleOnStartSinglePlayerGameComplete rewrites it for a replay.
    /// </summary>
    public static CoreGameSetup Setup = new CoreGameSetup();
    /// <summary>
    /// Replaced with a fresh instance in Start and with the saved earnings in LoadSavedGame; the
    /// Add methods accumulate into it.
    /// </summary>
    public static CoreGameEarnings Earnings = new CoreGameEarnings();

    /// <summary>
    /// HP is pooled per team: each team has one current/max pair, and the max is summed from its
    /// units in CalculateTeamIdxMaxHp. The values are stored as ObscuredInt and read or written
    /// through the int properties below.
    /// </summary>
    private ObscuredInt _team1CurHp;
    private ObscuredInt _team1MaxHp;

    private ObscuredInt _team2CurHp;
    private ObscuredInt _team2MaxHp;

    /// <summary>
    /// Both start at -1. _waveNumber is incremented before each new wave is built, so -1 means no
    /// wave yet. _turnNumber is incremented before each player turn, so the first turn is 0, and
    /// the HP setters' death and revive effects stay off until then.
    /// </summary>
    private int _waveNumber = -1;
    private int _turnNumber = -1;

    /// <summary>
    /// Index into the team's unit list of its current unit. It stays -1 until the first turn steps
    /// it to the first filled slot.
    /// </summary>
    private int _team1ActiveUnitIdx = -1;
    private int _team2ActiveUnitIdx = -1;
    /// <summary>
    /// Holds 1 or 2 while a player team takes its turn, 0 during the creeps' phase and wave
    /// changes, and -1 before the first turn. The inner turn loop steps it through 1 then 2 in PvP,
    /// or through 1 only in PvE.
    /// </summary>
    private int _activeTeamIdx = -1;

    /// <summary>
    /// Each list has one entry per starting slot, with null for an empty slot. An entry's index
    /// therefore equals its slot in Setup, the index passed to Init, and its index in the saved
    /// state arrays.
    /// </summary>
    private List<WanJiaQiu> _team1PlayerUnits = new List<WanJiaQiu>(5);
    private List<WanJiaQiu> _team2PlayerUnits = new List<WanJiaQiu>(5);
    /// <summary>
    /// Refilled for each wave. Skipped or destroyed creeps leave null or destroyed entries in
    /// place, so indexes stay aligned with the wave data and the saved creep states.
    /// </summary>
    private List<CreepUnit> _creepUnits = new List<CreepUnit>(12);
    /// <summary>
    /// Holds the deposits created by CreateDeposit or LoadDeposits. Each GameObject is named after
    /// its prefab, so duplicate checks and save states match deposits by name.
    /// </summary>
    private List<DepositEntity> _deposits = new List<DepositEntity>(3);

    /// <summary>
    /// True when no result submission is pending. It is set false just before a submit call and
    /// back to true by that call's callback or by HandleSubmitGameComplete. LeaveGame waits on it
    /// before it allows the scene change.
    /// </summary>
    private bool _submitGameComplete = true;
    /// <summary>
    /// Set by LeaveGame; the Story save step in the turn loop skips saving once it is true.
    /// </summary>
    private bool _isLeavingGame;

    /// <summary>
    /// True while a non-host Coop or Duel client waits for the host's game state for the current
    /// turn.
    /// </summary>
    private bool _isWaitingForCoOpGameSync;

    /// <summary>
    /// Ownership of the active unit as last sampled by the turn loop. PlayerDeathCheck and the
    /// final-wave step also read it to decide whether this client sends the game state.
    /// </summary>
    private bool _isCurLoopActivePlayerUnitOwner;

    /// <summary>
    /// Seconds since the current team's turn began. It advances only inside the loop that waits for
    /// the acting unit, is compared with the 15 and 25 second limits in Coop and Duel, and is shown
    /// through SecsLeftForTurn.
    /// </summary>
    private float _timeSinceTurnStart;
    /// <summary>
    /// The team that acted last, kept after _activeTeamIdx moves on, so ClearDeposits can hand heal
    /// deposits to that team's active unit.
    /// </summary>
    private int _prevActiveTeamIdx;

    /// <summary>
    /// Makes HandleArenaVictoryRewardsAndAnimation run once per manager, even though Team2CurHP
    /// calls it on every assignment that leaves HP at zero.
    /// </summary>
    private bool _handledArenaVictory;

    #endregion
    
    #region Properties

    /// <summary>
    /// The setter compares the old stored value with the new one before storing, so revive and
    /// death effects fire only when HP crosses zero and only once a turn has begun (_turnNumber
    /// &gt;= 0). For example, old 0 and new 120 plays AnimateRevive on each unit. Old 50 and new
    /// -10 plays the slow motion and AnimateDead, then stores 0.
    /// </summary>
    public int Team1CurHP
    {
        get
        {
            return _team1CurHp;
        }
        set
        {
            //if value was <= 0 and the unit was dead, activate revives
            if (_team1CurHp <= 0 && value > 0 && _turnNumber >= 0)
            {
                for (int i = 0; i < _team1PlayerUnits.Count; i++)
                {
                    if (_team1PlayerUnits[i] != null)
                        _team1PlayerUnits[i].AnimateRevive();
                }
            }
            
            //if value was > 0 and the unit was not dead, activate deaths
            if (value <= 0 && _team1CurHp > 0 && _turnNumber >= 0)
            {
                SolvaraMonoSingleton<UIToastController>.Instance.BossDeathSlowMotion();
                for (int i = 0; i < _team1PlayerUnits.Count; i++)
                {
                    if (_team1PlayerUnits[i] != null)
                        _team1PlayerUnits[i].AnimateDead();
                }
            }
            // Clamped to the range 0 to max, so Team1MaxHP must be set first; a new value above
            // max is stored as max.
            _team1CurHp = Mathf.Clamp(value, 0, _team1MaxHp);
            
            // The bottom panel always shows the local player's team. Team 1 goes to the enemy
            // panel only when the local player is team 2 in a Duel; otherwise neither panel is
            // updated.
            if (Setup.TeamIdx == 1)
                SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.CurHp = _team1CurHp;
            else if (Setup.GameMode == GameModeEnum.Duel)
                SolvaraMonoSingleton<EnemyStatusPanel>.Instance.CurHp = _team1CurHp;
        }
    }

    /// <summary>
    /// Lowering max also lowers the stored current HP directly on the field, so no death effect or
    /// current-HP panel update happens here.
    /// </summary>
    public int Team1MaxHP
    {
        get
        {
            return _team1MaxHp;
        }
        set
        {
            _team1MaxHp = value;
            if (_team1CurHp > _team1MaxHp)
                _team1CurHp = _team1MaxHp;
            
            if (Setup.TeamIdx == 1)
                SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.MaxHp = _team1MaxHp;
            else if (Setup.GameMode == GameModeEnum.Duel)
                SolvaraMonoSingleton<EnemyStatusPanel>.Instance.MaxHp = _team1MaxHp;
        }
    }

    /// <summary>
    /// Unlike Team1CurHP, the zero check runs after storing and on every assignment that leaves HP
    /// at zero, not only when HP crosses zero. HandleArenaVictoryRewardsAndAnimation guards itself
    /// with _handledArenaVictory.
    /// </summary>
    public int Team2CurHP
    {
        get
        {
            return _team2CurHp;
        }
        set
        {
            _team2CurHp = Mathf.Clamp(value, 0, _team2MaxHp);

            // Mirrors Team1CurHP. Team 2 goes to the enemy panel when the local player is team 1,
            // and to the bottom panel only for the team 2 player in a Duel.
            if (Setup.TeamIdx == 1)
                SolvaraMonoSingleton<EnemyStatusPanel>.Instance.CurHp = _team2CurHp;
            else if (Setup.GameMode == GameModeEnum.Duel)
                SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.CurHp = _team2CurHp;

            if (_team2CurHp <= 0)
            {
                SolvaraMonoSingleton<UIToastController>.Instance.BossDeathSlowMotion();
                for (int i = 0; i < _team2PlayerUnits.Count; i++)
                {
                    if (_team2PlayerUnits[i] != null)
                        _team2PlayerUnits[i].AnimateDead();
                }
                
                HandleArenaVictoryRewardsAndAnimation();
            }

        }
    }

    /// <summary>
    /// Same clamping and panel routing as Team1MaxHP, with the two panels swapped.
    /// </summary>
    public int Team2MaxHP
    {
        get
        {
            return _team2MaxHp;
        }
        set
        {
            _team2MaxHp = value;
            if (_team2CurHp > _team2MaxHp)
                _team2CurHp = _team2MaxHp;

            if (Setup.TeamIdx == 1)
                SolvaraMonoSingleton<EnemyStatusPanel>.Instance.MaxHp = _team2MaxHp;
            else if (Setup.GameMode == GameModeEnum.Duel)
                SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.MaxHp = _team2MaxHp;
        }
    }

    /// <summary>
    /// Returns the active unit index of whichever team is taking its turn, and -1 during creep
    /// phases and before the first turn.
    /// </summary>
    public int CurActivePlayerUnitIdx
    {
        get
        {
            if (_activeTeamIdx == 1)
                return _team1ActiveUnitIdx;
            else if (_activeTeamIdx == 2)
                return _team2ActiveUnitIdx;
            else
                return -1;
        }
    }

    /// <summary>
    /// Looks up the player slot that owns the active unit in Setup's per-team owner array, indexed
    /// by the unit's slot. Returns -1 when no team is active or the team has no active unit yet.
    /// </summary>
    public int CurActivePlayerUnitOwnerIdx
    {
        get
        {
            if (_activeTeamIdx == 1 && _team1ActiveUnitIdx >= 0)
                return Setup.Team1UnitsPlayerIdx[_team1ActiveUnitIdx];
            else if (_activeTeamIdx == 2 && _team2ActiveUnitIdx >= 0)
                return Setup.Team2UnitsPlayerIdx[_team2ActiveUnitIdx];
            else
                return -1;
        }
    }

    /// <summary>
    /// True when this client should control the active unit: the active team is the local team and
    /// the local player owns the unit. A Coop host in a room with more than one player also takes
    /// over a unit of its own team whose owner is reported disconnected.
    /// </summary>
    public bool IsOwnerOfCurActivePlayerUnit
    {
        get
        {
            // If I am host and the other person quits, temporarily assume ownership of the other team
            if (Setup.GameMode == GameModeEnum.Coop && PhotonNetwork.isMasterClient && PhotonNetwork.room != null && PhotonNetwork.room.playerCount > 1)
            {
                if (Setup.TeamIdx == _activeTeamIdx && !SolvaraMonoSingleton<CoreGameNetworkController>.Instance.IsPlayerConnected(CurActivePlayerUnitOwnerIdx))
                    return true;
            }
            
            return Setup.TeamIdx == _activeTeamIdx && Setup.PlayerIdx == CurActivePlayerUnitOwnerIdx;
        }
    }

    public int CurActiveTeamIdx
    {
        get { return _activeTeamIdx; }
    }

    public int ActiveTeam1Idx
    {
        get { return _team1ActiveUnitIdx; }
    }

    public int ActiveTeam2Idx
    {
        get { return _team2ActiveUnitIdx; }
    }

    
    
    /// <summary>
    /// The setter stores one less than the value because the wave loop increments _waveNumber
    /// before it builds a wave. Assigning 3 stores 2, and the next wave built is index 3.
    /// </summary>
    public int WaveNumber
    {
        get { return _waveNumber; }
        set
        {
            _waveNumber = value - 1;
            Debug.LogWarning("Assigning wave number. This should be only done in editor mode!");
        }
    }

    public int TurnNumber
    { get { return _turnNumber; } }

    public List<WanJiaQiu> ActiveTeamPlayerUnits
    {
        get { return _activeTeamIdx == 1 ? _team1PlayerUnits : _team2PlayerUnits; }
    }

    public List<WanJiaQiu> Team1PlayerUnits
    {
        get { return _team1PlayerUnits; }
    }

    public List<WanJiaQiu> Team2PlayerUnits
    {
        get { return _team2PlayerUnits; }
    }
    
    public List<CreepUnit> CreepUnits
    {
        get { return _creepUnits; }
    }

    public List<DepositEntity> Deposits
    {
        get { return _deposits; }
    }

    public bool IsLeavingGame
    {
        get { return _isLeavingGame; }
    }

    /// <summary>
    /// Counts down from 15 in whole seconds. 3.4 s elapsed gives floor(11.6) = 11, and anything
    /// past 15 s gives 0.
    /// </summary>
    public int SecsLeftForTurn
    { get { return Mathf.Max(0, Mathf.FloorToInt(15f - _timeSinceTurnStart)); } }

    /// <summary>
    /// The getter is null whenever no player team is active; the turn loop uses this to tell a
    /// running turn from the start of the game or a wave change. The setter needs a non-null unit
    /// and makes that unit's team the active one.
    /// </summary>
    public WanJiaQiu CurActivePlayerUnit
    {
        get
        {
            if (_activeTeamIdx == 1 && _team1ActiveUnitIdx >= 0)
                return _team1PlayerUnits[CurActivePlayerUnitIdx];

            if (_activeTeamIdx == 2 && _team2ActiveUnitIdx >= 0)
                return _team2PlayerUnits[CurActivePlayerUnitIdx];
            
            return null;
        }
        set
        {
            _activeTeamIdx = value.TeamIndex;

            if (value.TeamIndex == 1)
                _team1ActiveUnitIdx = value.UnitIdx;
            else if (value.TeamIndex == 2)
                _team2ActiveUnitIdx = value.UnitIdx;
        }
    }

    /// <summary>
    /// Set elsewhere to pause a wave's start; the loop polls them after OnWaveInit and before the
    /// creeps' opening attacks.
    /// </summary>
    public bool HoldStageStart
    { get; set; }

    public bool HoldBeforeBossMove
    { get; set; }
    
    public bool SubmitGameComplete
    { get { return _submitGameComplete; } }

    public bool IsWaitingForCoOpGameSync
    { get { return _isWaitingForCoOpGameSync; } }
    #endregion

    #region Public Methods

    /// <summary>
    /// Team 0 is the creeps. Creeps always face team 1. Team 1 faces team 2 in Arena and Duel and
    /// the creeps otherwise. Any other index faces team 1.
    /// </summary>
    public int GetOpposingTeamIdx(int teamIdx)
    {
        if (teamIdx == 0)
            return 1;
        else
        {
            if (teamIdx == 1)
                return Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel ? 2 : 0;
            else
                return 1;
        }
    }

    /// <summary>
    /// Returns a copy of the list, including the null entries kept for empty or dead slots.
    /// </summary>
    public UnitEntity[] GetUnitsFromTeam(int teamIdx)
    {
        if (teamIdx == 0)
            return _creepUnits.ToArray();
        else if (teamIdx == 1)
            return _team1PlayerUnits.ToArray();
        else
            return _team2PlayerUnits.ToArray();
    }

    /// <summary>
    /// Creeps are searched before player units. Returns null when the collider belongs to neither.
    /// </summary>
    public UnitEntity GetColliderEntityUnit(Collider other)
    {
        UnitEntity unit = GetColliderCreepUnit(other);
        return unit != null ? unit : GetColliderPlayerUnit(other);
    }
    
    /// <summary>
    /// Gets player unit whose <see cref="UnitEntity.collider"/> field equals <see cref="other"/>.
    /// Returns null if none is found.
    /// </summary>
    public WanJiaQiu GetColliderPlayerUnit(Collider other)
    {
        for (int i = 0; i < _team1PlayerUnits.Count; i++)
        {
            if (_team1PlayerUnits[i] != null && other == _team1PlayerUnits[i].collider)
                return _team1PlayerUnits[i];
        }

        for (int i = 0; i < _team2PlayerUnits.Count; i++)
        {
            if (_team2PlayerUnits[i] != null && other == _team2PlayerUnits[i].collider)
                return _team2PlayerUnits[i];
        }

        return null;
    }

    /// <summary>
    /// Gets creep unit whose <see cref="UnitEntity.collider"/> field equals <see cref="other"/>.
    /// Returns null if none is found.
    /// </summary>
    public CreepUnit GetColliderCreepUnit(Collider other)
    {
        for (int i = 0; i < _creepUnits.Count; i++)
        {
            if (_creepUnits[i] != null && other == _creepUnits[i].collider)
                return _creepUnits[i];
        }

        return null;
    }

    /// <summary>
    /// Gets deposit entity whose <see cref="DepositEntity.collider"/> field equals <see cref="other"/>.
    /// Returns null if none is found.
    /// </summary>
    public DepositEntity GetColliderDepositEntity(Collider other)
    {
        // Matches either the deposit's collider or its ColliderCast, so both kinds of hit find it.
        for (int i = 0; i < _deposits.Count; i++)
        {
            if (_deposits[i] != null)
            {
                if (other == _deposits[i].collider || other == Deposits[i].ColliderCast)
                    return _deposits[i];
            }
        }

        return null;
    }
    
    /// <summary>
    /// Gets wall entity whose <see cref="WallEntity.Collider"/> field equals <see cref="other"/>.
    /// Returns null if none is found.
    /// </summary>
    public WallEntity GetColliderWallEntity(Collider other)
    {
        // Delegates to GameField.
        return SolvaraMonoSingleton<GameField>.Instance.GetColliderWallEntity(other);
    }

    /// <summary>
    /// Same order as GetColliderEntityUnit but matches ColliderCast: creeps first, then both player
    /// teams.
    /// </summary>
    public UnitEntity GetColliderCastUnit(Collider other)
    {
        UnitEntity unit = GetColliderCastCreepUnit(other);
        return unit != null ? unit : GetColliderCastPlayerUnit(other);
    }
    
    /// <summary>
    /// Gets creep unit whose <see cref="UnitEntity.ColliderCast"/> field equals <see cref="other"/>.
    /// Returns null if none is found.
    /// </summary>
    public CreepUnit GetColliderCastCreepUnit(Collider other)
    {
        for (int i = 0; i < _creepUnits.Count; i++)
        {
            if (_creepUnits[i] && other == _creepUnits[i].ColliderCast)
                return _creepUnits[i];
        }

        return null;
    }

    /// <summary>
    /// Gets player unit whose <see cref="UnitEntity.ColliderCast"/> field equals <see cref="other"/>.
    /// Returns null if none is found.
    /// </summary>
    public WanJiaQiu GetColliderCastPlayerUnit(Collider other)
    {
        for (int i = 0; i < _team1PlayerUnits.Count; i++)
        {
            if (_team1PlayerUnits[i] != null && other == _team1PlayerUnits[i].ColliderCast)
                return _team1PlayerUnits[i];
        }

        for (int i = 0; i < _team2PlayerUnits.Count; i++)
        {
            if (_team2PlayerUnits[i] != null && other == _team2PlayerUnits[i].ColliderCast)
                return _team2PlayerUnits[i];
        }

        return null;
    }

    /// <summary>
    /// Only raises OnCreepKilled. IsWaveCleared later treats destroyed creeps as gone through
    /// Unity's null check.
    /// </summary>
    public void ReportCreepDeath(CreepUnit creep)
    {
        if (OnCreepKilled != null)
            OnCreepKilled(creep);
    }

    /// <summary>
    /// Each Add method accumulates into the static Earnings and pushes the new total, not the
    /// increment, to the bottom panel.
    /// </summary>
    public void AddCoins(int coins)
    {
        Earnings.CoinsEarned += coins;
        SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.CoinsGained = Earnings.CoinsEarned;
    }
    
    public void AddOrbs(int orbs)
    {
        Earnings.OrbsEarned += orbs;
        SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.OrbsGained = Earnings.OrbsEarned;
    }
    
    public void AddGems(int gems)
    {
        Earnings.GemsEarned += gems;
        SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.GemsGained = Earnings.GemsEarned;
    }

    /// <summary>
    /// The panel is given the count of captured units after the add.
    /// </summary>
    public void AddCapturedUnit(UserUnitData unit)
    {
        Earnings.AddUnitCaptured(unit);
        SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.CapturedUnitsCount = Earnings.CapturedUnits.Count;
    }

    /// <summary>
    /// Sums TotHp over the non-null units of team 1 or team 2 and assigns it through the MaxHP
    /// setter, which clamps current HP and updates the panels. Units with 300, null and 450 give
    /// 750. Any other team index does nothing.
    /// </summary>
    public void CalculateTeamIdxMaxHp(int teamIdx)
    {
        if (teamIdx == 1)
        {
            int hp = 0;
            for (int i = 0; i < _team1PlayerUnits.Count; i++)
            {
                if (_team1PlayerUnits[i] == null)
                    continue;

                hp += _team1PlayerUnits[i].TotHp;
            }
            Team1MaxHP = hp;
        }
        else if (teamIdx == 2)
        {
            int hp = 0;
            for (int i = 0; i < _team2PlayerUnits.Count; i++)
            {
                if (_team2PlayerUnits[i] == null)
                    continue;

                hp += _team2PlayerUnits[i].TotHp;
            }
            Team2MaxHP = hp;
        }
    }
    #endregion

    #region MonoBehaviour callbacks

    protected override void Awake()
    {
        base.Awake();
        // A new battle plays its stage's cutscene; set before any Start, when the cutscene
        // manager reads it.
        if (!IsLoadingSavedGame)
            CoreGameCutscenesManager.StageId = Setup.StageId;
    }

    /// <summary>
    /// Runs as a coroutine so it can wait for persistent data and, in PvP, for the start title
    /// before the turn loop begins.
    /// </summary>
    IEnumerator Start()
    {
        while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
            yield return null;
        
        Resources.UnloadUnusedAssets();
        
        // A fresh Earnings object for this battle; LoadSavedGame replaces it again when resuming.
        Earnings = new CoreGameEarnings();
        // Paired with the removal in OnDestroy. The handler clears the pending-submission flag
        // that LeaveGame waits on.
        SolvaraMonoSingleton<UserDataService>.Instance.OnSubmitGameResultComplete += HandleSubmitGameComplete;
        
        if (IsLoadingSavedGame)
        {
            // Cleared before loading so it does not carry into the next scene; LoadSavedGame sets
            // it again while it runs.
            IsLoadingSavedGame = false;
            LoadSavedGame();
        }
        else
        {
            // The capture counter starts at zero for a new stage; the turn loop also resets it
            // after every player turn.
            CreepUnit.TotalCapturesThisStage = 0;
            InitialisePlayerUnits();

            // Set Background
            if (Setup.GameMode == GameModeEnum.Story || Setup.GameMode == GameModeEnum.Coop){
                SolvaraMonoSingleton<GameField>.Instance.SetBackground(Setup.StageData.InitBgPrefab);
            }else{
                // Modes other than Story and Coop pick a background from the seed plus a random
                // suffix of 1 to 3, because the int Range excludes its upper bound. A seed of -10
                // gives |-10| % 7 = 3, so the name is "lavaCave" followed by 1, 2 or 3.
                string[] bgLists = new string[] { "beach", "crystalCave", "darkForest", "grass", "lavaCave", "temple", "waterfall" };
                string bgName = bgLists[Mathf.Abs(Setup.RandomSeed) % bgLists.Length] + UnityEngine.Random.Range(1, 4);
                SolvaraMonoSingleton<GameField>.Instance.SetBackground(bgName);
    
            }
        }
        
       
        // The field, both panels and input are set up only after the teams or the saved state are
        // in place.
        SolvaraMonoSingleton<GameField>.Instance.Initialise();
        SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.Initialise();
        SolvaraMonoSingleton<EnemyStatusPanel>.Instance.Initialise();
        SolvaraMonoSingleton<CoreGameInputController>.Instance.Init();
        DepositEntity.OneStageMostBoostsCollected = 0;

        // In PvP the turn loop starts only after this start title has finished.
        if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel)
            yield return SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowPvpStart();
        
		// A Battle Tower run can start part-way up the tower. Storing one less than the start
		// index makes the loop's first wave build use BTStartWaveIdx.
		if (Setup.WorldType == WorldTypeEnum.BattleTower)
            _waveNumber = Setup.BTStartWaveIdx - 1;
		
        // The loop starts once here and is restarted only through RestartMainLoop.
        StartCoroutine(ManageWaveAndTurnOrderCoroutine());

        _setupForEditorView = Setup;
        _earningsForEditorView = Earnings;

        // Check whether auto-battle mode is set on
        if (Setup.GameMode == GameModeEnum.Story && SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle)
        {
            if (Setup.WorldType == WorldTypeEnum.Story || Setup.WorldType == WorldTypeEnum.Event)
            {
                // Auto Battle is refused for a Story or Event stage that has no entry in
                // StagesCleared. The preference is switched off and saved so it stays off.
                if (!SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(Setup.StageId))
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("AUTO BATTLE", "You have to clear this stage once before Auto Battle is allowed.", "Ok", null, true, false);
                    SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle = false;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
                }
            }
        }
        
        // Init anticheat for items that need validation
        CodeStage.AntiCheat.Detectors.InjectionDetector.StartDetection(() =>
        {
            // When detection fires, this callback marks Setup.Check2 and reports
            // ObscuredUnitChange.injection through UserDataService.Rainbow.
            Setup.Check2 = true;
            SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(ObscuredUnitChange.injection);
        });
    }

    protected override void OnDestroy()
    {
        // Reference is checked before Instance, so nothing is unsubscribed when no UserDataService
        // is present.
        if (SolvaraMonoSingleton<UserDataService>.Reference)
            SolvaraMonoSingleton<UserDataService>.Instance.OnSubmitGameResultComplete -= HandleSubmitGameComplete;


        // The detection started in Start is stopped here when a detector instance exists.
        if (CodeStage.AntiCheat.Detectors.InjectionDetector.Instance != null)
        {
            CodeStage.AntiCheat.Detectors.InjectionDetector.StopDetection();
        }
        
        base.OnDestroy();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Builds team 1, and team 2 in Arena and Duel, from Setup's starting units. Each team goes
    /// through three passes: clone and place every filled slot (an empty slot adds null), Init
    /// every unit, then run InitSkillAndStatus. Every unit of the team therefore exists and is
    /// Init'd before any skill or status is set up. Team HP is then summed and current HP set to
    /// full; with _turnNumber still -1, the HP setter plays no revive effect.
    /// </summary>
    private void InitialisePlayerUnits()
    {
        // Vertical positions are drawn from a UnityRandom built from Setup.RandomSeed rather than
        // from UnityEngine.Random.
        UnityRandom rand = new UnityRandom(Setup.RandomSeed);

        int numOfPlayerUnit = 0;
        
        for (int i = 0; i < Setup.Team1StartingUnits.Length; ++i)
        {
            if (Setup.Team1StartingUnits[i] != null)
                numOfPlayerUnit++;
        }

        int numOfPlayerUnitSoFar = 0;
        
        for (int i = 0; i < Setup.Team1StartingUnits.Length; ++i)
        {
            WanJiaQiu unit = null;

            if (Setup.Team1StartingUnits[i] != null)
            {
                unit = Instantiate(_playerUnitTemplatePrefab);
                unit.transform.parent = SolvaraMonoSingleton<GameField>.Instance.transform;
                // Spreads the filled units evenly across a 1080-wide field with x = 1080 / (n + 1)
                // * (k + 1); 4 units land at 216, 432, 648 and 864. Team 1's y comes from
                // rand.Range(50, 500) and team 2's from rand.Range(600, 1100).
                unit.transform.localPosition = new Vector3(1080f / (numOfPlayerUnit + 1) * (numOfPlayerUnitSoFar + 1), rand.Range(50, 500), LayerGuide.PLAYER_UNITS_Z_POS);
                unit.name = "PlayerUnit " + i;
                numOfPlayerUnitSoFar++;
            }

            // Null is added for an empty slot so the list index matches the Setup slot index
            // passed to Init.
            _team1PlayerUnits.Add(unit);
        }

        for (int i = 0; i < _team1PlayerUnits.Count; ++i)
        {
            UserUnitData userUnitData = Setup.Team1StartingUnits[i];
            
            if (userUnitData != null)
            {
                UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(userUnitData.UnitNum);
                
                _team1PlayerUnits[i].Init(1, i, unitData, userUnitData);
            }
        }

        for (int i = 0; i < _team1PlayerUnits.Count; ++i)
        {
            UserUnitData userUnitData = Setup.Team1StartingUnits[i];
            
            if (userUnitData != null)
            {
                _team1PlayerUnits[i].InitSkillAndStatus();
            }
        }

        CalculateTeamIdxMaxHp(1);
        Team1CurHP = Team1MaxHP;

        if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel)
        {
            numOfPlayerUnit = 0;

            for (int i = 0; i < Setup.Team2StartingUnits.Length; ++i)
            {
                if (Setup.Team2StartingUnits[i] != null)
                    numOfPlayerUnit++;
            }
            
            numOfPlayerUnitSoFar = 0;
            
            for (int i = 0; i < Setup.Team2StartingUnits.Length; ++i)
            {
                WanJiaQiu unit = null;

                if (Setup.Team2StartingUnits[i] != null)
                {
                    unit = Instantiate(_playerUnitTemplatePrefab);
                    unit.transform.parent = SolvaraMonoSingleton<GameField>.Instance.transform;
                    unit.transform.localPosition = new Vector3(1080f / (numOfPlayerUnit + 1) * (numOfPlayerUnitSoFar + 1), rand.Range(600, 1100), LayerGuide.PLAYER_UNITS_Z_POS);
                    unit.name = "OpponentPlayerUnit " + i;
                    numOfPlayerUnitSoFar++;
                }

                _team2PlayerUnits.Add(unit);
            }
            
            for (int i = 0; i < _team2PlayerUnits.Count; ++i)
            {
                UserUnitData userUnitData = Setup.Team2StartingUnits[i];
                
                if (userUnitData != null)
                {
                    UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(userUnitData.UnitNum);
                    
                    _team2PlayerUnits[i].Init(2, i, unitData, userUnitData);
                }
            }

            for (int i = 0; i < _team2PlayerUnits.Count; ++i)
            {
                UserUnitData userUnitData = Setup.Team2StartingUnits[i];
                
                if (userUnitData != null)
                {
                    _team2PlayerUnits[i].InitSkillAndStatus();
                }
            }
            
            for (int i = 0; i < _team1PlayerUnits.Count; ++i)
            {
                if (_team1PlayerUnits[i] == null)
                    continue;

                _team1PlayerUnits[i].SpecialSkillTurnsBeforeUsable = _team1PlayerUnits[i].SpecialSkillTurnsBeforeUsable;
            }

            for (int i = 0; i < _team2PlayerUnits.Count; ++i)
            {
                if (_team2PlayerUnits[i] == null)
                    continue;

                _team2PlayerUnits[i].SpecialSkillTurnsBeforeUsable = _team2PlayerUnits[i].SpecialSkillTurnsBeforeUsable;
            }

            // Team 2's HP pool is computed and filled only in PvP. In Story and Coop, team 2 stays
            // empty with zero HP.
            CalculateTeamIdxMaxHp(2);
            Team2CurHP = Team2MaxHP;

        }
    }
    
    /// <summary>
    /// Replaces the field's creeps with those of wave waveNumber. Existing creeps are destroyed and
    /// the list cleared first, so InstantiateCreepUnits appends into an empty list and list indexes
    /// match the wave's creep array. An out-of-range wave, or a wave with no creep array, leaves
    /// the field empty, which IsWaveCleared then reports as cleared.
    /// </summary>
    private void InitialiseCreepUnits(int waveNumber, bool animateInCreeps = true)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log($"InitialiseCreepUnits Wave {waveNumber}");
        }
        
        for (int i = 0; i < _creepUnits.Count; ++i)
        {
            if (_creepUnits[i] != null)
                Destroy(_creepUnits[i].gameObject);
        }
        _creepUnits.Clear();

        if (waveNumber >= Setup.StageData.CreepWaves.Length)
        {
            if (Debug.isDebugBuild)
                Debug.LogError("InitialiseCreepUnits array out of bounds");
            return;
        }

        StageCreepWaveData waveData = Setup.StageData.CreepWaves[waveNumber];
        if (waveData.Creeps == null)
        {
            Debug.LogError("InitialiseCreepUnits wave is empty!");
            return;            
        }
        
        // Setup.BTCreepsHpLeft carries creep HP proportions into the first wave built. It is
        // cleared right after, so later waves spawn at full HP.
        InstantiateCreepUnits(waveData.Creeps, animateInCreeps, false, null, Setup.BTCreepsHpLeft);
        Setup.BTCreepsHpLeft = null;
    }

    /// <summary>
    /// Instantiate Monsters and put them into the _creepUnits list
    /// </summary>
    /// <param name="creepUnitsData"></param>
    /// <param name="animateInCreeps"></param>
    public void InstantiateCreepUnits(CreepUnitData[] creepUnitsData, bool animateInCreeps, bool gameInProgress = false, string spawnText = null, float[] proportionOfHpLeft = null)
    {
        // Creeps are appended to _creepUnits rather than replacing it, while newCreepUnits holds
        // only this batch. A proportionOfHpLeft entry of zero or less marks a dead creep, whose
        // slot gets null in both lists so indexes stay aligned. For example, proportions [1, 0,
        // 0.5] spawn creeps 0 and 2, leave slot 1 null and set creep 2 to half its TotHp. Creeps
        // past the end of the array spawn at full HP.
        CreepUnitData[] creepUnitsDataToBeSpawnt = creepUnitsData;
        List<CreepUnit> newCreepUnits = new List<CreepUnit>(creepUnitsDataToBeSpawnt.Length);
        for (int i = 0; i < creepUnitsDataToBeSpawnt.Length; ++i)
        {
            if (proportionOfHpLeft != null
                && i < proportionOfHpLeft.Length && proportionOfHpLeft[i] <= 0f
                )
            {
                _creepUnits.Add(null);
                newCreepUnits.Add(null);
                continue;
            }

            CreepUnit newCreep = Instantiate(_creepUnitTemplatePrefab);
            if (Application.isEditor)
                newCreep.name += _creepUnits.Count;
            _creepUnits.Add(newCreep);
            newCreepUnits.Add(newCreep);
            newCreep.transform.parent = SolvaraMonoSingleton<GameField>.Instance.transform;
        }

        // The second pass places each creep at its wave coordinates, with boss and ordinary creeps
        // on different z layers, and runs Init. Skill and status setup follows in a third pass,
        // after every creep of the batch has been Init'd.
        for (int i = 0; i < newCreepUnits.Count; ++i)
        {
            if (newCreepUnits[i] == null)
                continue;

            CreepUnitData creepData = creepUnitsDataToBeSpawnt[i];
            UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(creepData.UnitNum);
            newCreepUnits[i].transform.localPosition = new Vector3(creepData.X, creepData.Y, creepData.IsBoss ? LayerGuide.BOSS_UNITS_Z_POS : LayerGuide.CREEP_UNITS_Z_POS);
            newCreepUnits[i].Init(0, i, unitData, creepData);
        }

        for (int i = 0; i < newCreepUnits.Count; ++i)
        {
            if (newCreepUnits[i] == null)
                continue;

            CreepUnitData creepData = creepUnitsDataToBeSpawnt[i];
            
            if (creepData != null)
            {
                newCreepUnits[i].InitSkillAndStatus(animateInCreeps);
            }
        }

        // HP is applied last, after skill and status setup, so it replaces whatever those passes
        // set. The value is rounded: 0.333 of 200 TotHp gives 67.
        if (proportionOfHpLeft != null)
        {
            for (int i = 0; i < newCreepUnits.Count; ++i)
            {
                if (newCreepUnits[i] == null)
                    continue;

                if (i >= proportionOfHpLeft.Length)
                    break;

                newCreepUnits[i].CurHp = Mathf.RoundToInt(proportionOfHpLeft[i] * newCreepUnits[i].TotHp);
            }
        }

        // Mid-game spawns pass the whole batch, nulls included, to listeners. When spawnText is
        // given, it floats over each new creep in that creep's element colours.
        if (gameInProgress)
        {
            if (InstantiateCreepWhileGameInProgress != null)
                InstantiateCreepWhileGameInProgress.Invoke(newCreepUnits.ToArray());

            if (spawnText != null)
            {
                for (int i = 0; i < newCreepUnits.Count; ++i)
                {
                    if (newCreepUnits[i] == null)
                        continue;

                    SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(newCreepUnits[i].transform.position, spawnText, SolvaraColor.ElementColor1[(int)newCreepUnits[i].AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)newCreepUnits[i].AssignedUnitData.Elem], .7f);
                }
            }
        }
        newCreepUnits.Clear();
    }

    /// <summary>
    /// Restarts the turn timer that the Coop and Duel timeout checks in the turn loop compare
    /// against.
    /// </summary>
    public void ResetCoOpTimers()
    {
        _timeSinceTurnStart = 0;
    }
    
    /// <summary>
    /// StopAllCoroutines stops every coroutine on this behaviour, including the turn loop and any
    /// pending PlayBgmAfterDelay. A fresh loop then starts from the top using the current indexes.
    /// </summary>
    public void RestartMainLoop()
    {
        StopAllCoroutines();
        StartCoroutine(ManageWaveAndTurnOrderCoroutine());
    }

    /// <summary>
    /// The battle's main loop, which runs until this object is destroyed (the Unity truth test on
    /// this). Each pass does three things. If a player team is active, it runs the team turns. In
    /// Story and Coop it then either builds the next wave (or wins on the last one) or runs the
    /// creeps' turn. Finally it starts the next player turn by advancing the turn number and both
    /// active unit indexes. The first pass finds no active unit and an empty creep list, so it goes
    /// straight to building the first wave.
    /// </summary>
    private IEnumerator ManageWaveAndTurnOrderCoroutine()
    {
        while (this)
        {
            // wait for turn to start
            // when turn has not ended, first player unit is selected, and we are still at the same wave
            if ((
                    ((Setup.GameMode == GameModeEnum.Story || Setup.GameMode == GameModeEnum.Coop) && CurActivePlayerUnit != null && !IsWaveCleared()) || 
                    ((Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) && CurActivePlayerUnit != null)
                )
            )
            {
                // One pass per team: only team 1 in Story and Coop, and team 1 then team 2 in
                // Arena and Duel. Each pass ends by incrementing _activeTeamIdx, which ends this
                // loop after the last team.
                while (((Setup.GameMode == GameModeEnum.Story || Setup.GameMode == GameModeEnum.Coop) && _activeTeamIdx <= 1) || (
                        (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) && _activeTeamIdx <= 2
                    ))
                {
                    // if the player team participated, players may be defeated
                    if (PlayerDeathCheck())
                    {
                        // In PvP a death ends the coroutine for good. In PvE the loop idles until
                        // something brings team 1's HP back above zero.
                        if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel)
                            yield break;

                        while (_team1CurHp <= 0)
                            yield return null;
                    }

                    // Ownership is sampled once per team turn and decides whether this client
                    // takes input for that turn.
                    _isCurLoopActivePlayerUnitOwner = IsOwnerOfCurActivePlayerUnit;
                    
                    SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = _isCurLoopActivePlayerUnitOwner;
                    
                    // The _activeTeamIdx condition in the loop means only the acting team's units
                    // get their start-of-turn update.
                    for (int i = 0; i < _team1PlayerUnits.Count && _activeTeamIdx == 1; ++i)
                    {
                        if (_team1PlayerUnits[i] != null)
                            _team1PlayerUnits[i].UpdateStartTurn();
                    }

                    for (int i = 0; i < _team2PlayerUnits.Count && _activeTeamIdx == 2; ++i)
                    {
                        if (_team2PlayerUnits[i] != null)
                            _team2PlayerUnits[i].UpdateStartTurn();
                    }
                    
                    SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UpdateForNewTurn();
                    if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel)
                        SolvaraMonoSingleton<EnemyStatusPanel>.Instance.UpdateForNewTurn();

                    SolvaraMonoSingleton<UIUnitHighlightController>.Instance.HighlightUnit(CurActivePlayerUnit);
                    
                    // Start-of-turn work by mode: Story saves locally; Coop and Duel hosts save
                    // and broadcast the state while other clients wait for it; Arena only spawns
                    // deposits.
                    if (Setup.GameMode == GameModeEnum.Story)
                    {
                        OrganiseDeposits();
						
						if (!CoreGameTutorialManager.RunDemoGame && !_isLeavingGame)
						{
							// Story saves once per turn; the TurnNum comparison stops a second
							// save of the same turn, for example after resuming from a save. A game
							// being left is not saved again, since LeaveGame has dropped its save.
							if (SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame == null ||
								SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame.TurnNum != _turnNumber)
							{
								SolvaraMonoSingleton<CoreGameStateController>.Instance.SaveGameState();
							}
						}
                    }
                    else if (Setup.GameMode == GameModeEnum.Coop || Setup.GameMode == GameModeEnum.Duel)
                    {
                        // Only the master client rolls deposits, saves and sends the game state.
                        if (PhotonNetwork.isMasterClient)
                        {
                            OrganiseDeposits();
                            SolvaraMonoSingleton<CoreGameStateController>.Instance.SaveGameState();
                            SolvaraMonoSingleton<CoreGameNetworkController>.Instance.SendGameState();
                        }
                        else
                        {
                            // A non-host waits frame by frame until the network controller reports
                            // that it is synced to this turn.
                            while (!SolvaraMonoSingleton<CoreGameNetworkController>.Instance.IsSyncedToCurrentTurn)
                            {
                                _isWaitingForCoOpGameSync = true;
                                yield return null;
                                
                                // If while waiting host timed out, we need to assume host role and fire game state stream
                                if (PhotonNetwork.isMasterClient)
                                {
                                    OrganiseDeposits();
                                    SolvaraMonoSingleton<CoreGameStateController>.Instance.SaveGameState();
                                    SolvaraMonoSingleton<CoreGameNetworkController>.Instance.SendGameState();
                                    break;
                                }
                            }
                            _isWaitingForCoOpGameSync = false;
                        }
                    }
                    else if (Setup.GameMode == GameModeEnum.Arena)
                        OrganiseDeposits();
                    
                    // The turn title depends on whether the acting team is the local one, and the
                    // loop waits for the title to finish.
                    if (Setup.TeamIdx == _activeTeamIdx)
                        yield return SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowNextTurn();
                    else
                        yield return SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowEnemyTurn();
                    
                    if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel)
                    {
                        // On the opponent's turn in PvP, a death found now ends the coroutine; in
                        // Arena the opponent's unit is then played by the AI.
                        if (_activeTeamIdx != Setup.TeamIdx)
                        {
                            if (PlayerDeathCheck())
                                yield break;

                            if (Setup.GameMode == GameModeEnum.Arena)
                                SolvaraMonoSingleton<CoreGameAIController>.Instance.ProcessCurPlayerTurnPVP();
                        }
                    }
                    
                    // A stunned unit gets no input: a STUNNED toast shows for one second, then
                    // input goes back to the ownership state sampled above.
                    if (CurActivePlayerUnit.StatusControl.Parameters.StunStack > 0)
                    {
                        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
                        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(CurActivePlayerUnit.transform.position, "STUNNED", SolvaraColor.ElementColor1[(int) CurActivePlayerUnit.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int) CurActivePlayerUnit.AssignedUnitData.Elem], .8f);
                        yield return new WaitForSeconds(1f);
                        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = _isCurLoopActivePlayerUnitOwner;
                    }
                    else if (Setup.GameMode == GameModeEnum.Story && SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle && !SolvaraMonoSingletonPanel<StageEndPanel>.Instance.IsShowing)
                    {
                        // Auto battle waits until the first panel stack is empty, lets the AI play
                        // the unit, and waits one frame before the wait loop checks for moving
                        // units.
                        while (StackablePanelStacks.Stacks[0] != null)
                            yield return null;
                        
                        // AI
                        SolvaraMonoSingleton<CoreGameAIController>.Instance.ProcessCurPlayerTurnPVE();
                        yield return null;
                    }

                    // The timer restarts here, so SecsLeftForTurn counts from when the unit can
                    // act, after titles and syncing.
                    _timeSinceTurnStart = 0;
                    // wait for the unit to finish its action before proceeding
                    while (HaveActiveUnitOnBoard())
                    {
                        _timeSinceTurnStart += Time.deltaTime;
                        
                        if (Setup.GameMode == GameModeEnum.Coop || Setup.GameMode == GameModeEnum.Duel)
                        {
                            // In Coop and Duel, ownership is re-sampled every frame, because the
                            // host can take over a disconnected player's unit mid-turn.
                            _isCurLoopActivePlayerUnitOwner = IsOwnerOfCurActivePlayerUnit;
                            
                            // If it is no longer active player's turn, host should take over.
                            if (_isCurLoopActivePlayerUnitOwner)
                            {
                                // The owner's turn is forced over after 15 s without a move, and
                                // the wait loop is left at once.
                                if (_timeSinceTurnStart > 15f && !CurActivePlayerUnit.HasMadeMoveYet)
                                {
                                    SolvaraMonoSingleton<CoreGameInputController>.Instance.ForceTurnOver();
                                    break;
                                }
                                
                                CurActivePlayerUnit.UpdateTimeLeftAndPlayerTurnText();
                            }
                            else if (PhotonNetwork.isMasterClient)
                            {
                                // The host forces a remote player's turn over after 25 s, or after
                                // 15 s if that player is no longer connected. A disconnected owner
                                // at 16 s elapsed loses the turn; a connected owner is given until
                                // 25 s.
                                if (_timeSinceTurnStart > 25f ||
                                    !SolvaraMonoSingleton<CoreGameNetworkController>.Instance.IsPlayerConnected(CurActivePlayerUnitOwnerIdx) && _timeSinceTurnStart > 15f)
                                {
                                    SolvaraMonoSingleton<CoreGameInputController>.Instance.ForceTurnOver();
                                }
                            }
                            
                        }
                        
                        // If the game or wave ended before this unit moved (team 1 dead, all
                        // creeps gone in Story or Coop, or team 2 dead in PvP), input is blocked
                        // for one second and the turn is abandoned.
                        if (!CurActivePlayerUnit.HasMadeMoveYet && (_team1CurHp <= 0 || Setup.GameMode == GameModeEnum.Story && IsWaveCleared() || Setup.GameMode == GameModeEnum.Coop && IsWaveCleared() || ((Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) && _team2CurHp <= 0)))
                        {
                            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
                            yield return new WaitForSeconds(1f);
                            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
                            break;
                        }
                        yield return null;
                    }
                    
                    // handle any phases after an active unit did an action
                    for (int i = 0; i < _team1PlayerUnits.Count && _activeTeamIdx == 1; ++i)
                    {
                        if (_team1PlayerUnits[i] != null)
                            _team1PlayerUnits[i].UpdateEndTurn();
                    }

                    for (int i = 0; i < _team2PlayerUnits.Count && _activeTeamIdx == 2; ++i)
                    {
                        if (_team2PlayerUnits[i] != null)
                            _team2PlayerUnits[i].UpdateEndTurn();
                    }

                    SolvaraMonoSingleton<UIUnitHighlightController>.Instance.OffHighlight();
                    SolvaraMonoSingleton<UIToastController>.Instance.ResetForNewTurn();
                    SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UpdateEndOfTurn();

                    // The unit that acted is kept before the index moves, so its timer text can
                    // still be refreshed after the team index advances.
                    WanJiaQiu prevActiveUnit = CurActivePlayerUnit;
                    _prevActiveTeamIdx = _activeTeamIdx;
                    ++_activeTeamIdx;

                    if (Setup.GameMode == GameModeEnum.Coop || Setup.GameMode == GameModeEnum.Duel)
                    {
                        if (_isCurLoopActivePlayerUnitOwner)
                        {
                            prevActiveUnit.UpdateTimeLeftAndPlayerTurnText();
                        }
                    }
                    
                    if (OnPlayerTurnEnd != null)
                        OnPlayerTurnEnd();
                }
                // All team turns are done. 0 marks the creeps' phase and makes CurActivePlayerUnit
                // null until the next turn starts.
                _activeTeamIdx = 0;

                // In Coop and Duel, every unit's timer text is refreshed once no team is active.
                if (Setup.GameMode == GameModeEnum.Coop || Setup.GameMode == GameModeEnum.Duel)
                {
                    for (int i = 0; i < _team1PlayerUnits.Count; i++)
                    {
                        if (_team1PlayerUnits[i])
                            _team1PlayerUnits[i].UpdateTimeLeftAndPlayerTurnText();
                    }

                    if (_team2PlayerUnits != null)
                    {
                        for (int i = 0; i < _team2PlayerUnits.Count; i++)
                        {
                            if (_team2PlayerUnits[i])
                                _team2PlayerUnits[i].UpdateTimeLeftAndPlayerTurnText();
                        }
                    }
                }

                // Same death handling as at the start of each team turn.
                if (PlayerDeathCheck())
                {
                    if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel)
                        yield break;

                    while (_team1CurHp <= 0)
                        yield return null;
                }
            }

            // At this point CurActivePlayerUnit is null, meaning it is start of the game, or wave has ended and player is about to start.
            if (Setup.GameMode == GameModeEnum.Story || Setup.GameMode == GameModeEnum.Coop)
            {
                // An empty or fully destroyed creep list counts as cleared, including at the very
                // start before any wave exists.
                if (IsWaveCleared())
                {
                    // On the last wave the game is won and the coroutine ends. A Coop client that
                    // owned the last sampled turn also sends the state.
                    if (_waveNumber == Setup.StageData.CreepWaves.Length - 1)
                    {
						tk2dUIAudioManager.Instance.FadeBgm();
						// The win title is awaited before HandleVictory starts the submission.
						yield return SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowGameWon();
						
                        HandleVictory();
                        
                        if (_isCurLoopActivePlayerUnitOwner && Setup.GameMode == GameModeEnum.Coop)
                            SolvaraMonoSingleton<CoreGameNetworkController>.Instance.SendGameState();
                        
                        yield break;
                    }
                    
                    // _waveNumber now indexes the wave being built; from -1, the first wave is 0.
                    _waveNumber++;
                    
                    SolvaraMonoSingleton<GameField>.Instance.TweenToNewBackground(Setup.StageData.CreepWaves[_waveNumber].BgPrefab);

                    // check if this is wave starting with a boss
                    bool isBossWave = false;
                    StageCreepWaveData waveData = Setup.StageData.CreepWaves[_waveNumber];
                    // A wave is a boss wave when any of its creeps has IsBoss set. That choice
                    // picks the warning title now and the boss music later.
                    if (waveData.Creeps != null)
                    {
                        foreach (CreepUnitData creepData in waveData.Creeps)
                        {
                            if (creepData.IsBoss)
                            {
                                isBossWave = true;
                            }
                        }
                    }

                    // Title choice: boss warning (with the music faded), the next-wave title for
                    // later waves, or the stage-start title for wave 0.
                    if (isBossWave)
                    {
                        SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowBossWarning();
						tk2dUIAudioManager.Instance.FadeBgm();
                    }
                    else if (_waveNumber != 0)
                    {
                        SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowNextWave();
                    }
                    else
                    {
                        SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowStageStart();
                    }

                    // The finished wave's deposits are removed before the new wave; heal deposits
                    // are spent on the last acting unit.
                    ClearDeposits();

                    // Creeps appear 70% of the way into the background tween.
                    yield return new WaitForSeconds(GameField.BgTweenDuration * 0.7f);

                    InitialiseCreepUnits(_waveNumber);
                    
                    tk2dUIAudioManager.Instance.Play(_initialiseCreepsSfx);
                    yield return new WaitForSeconds(1.5f);


                    // Music is switched only when a different clip is playing, so consecutive boss
                    // waves or consecutive normal waves keep the same track running.
                    if (isBossWave)
                    {
                        if (tk2dUIAudioManager.Instance.BgmClip != _bossBgm)
                        {
                            tk2dUIAudioManager.Instance.PlayBgm(_bossBgm);
                        }
                    }
                    else
                    {
                        if (tk2dUIAudioManager.Instance.BgmClip != _battleBgm)
                        {
                            tk2dUIAudioManager.Instance.PlayBgm(_battleBgm);
                        }
                    }

                    if (OnWaveInit != null)
                        OnWaveInit();

                    // Handlers of OnWaveInit can hold the wave start here; one more frame passes
                    // after the holds clear.
                    while (HoldStageStart || HoldBeforeBossMove)
                        yield return null;

                    yield return null;
                    

                    // wave init creep attack
                    bool isAnyCreepAtking = false;

                    // Each creep may open the wave with an attack. Creeps are triggered one at a
                    // time with just over 0.15 s of fixed-update time between them; with a 0.02 s
                    // fixed step that is 8 steps, or 0.16 s.
                    for (int i = 0; i < _creepUnits.Count; ++i)
                    {
                        if (!_creepUnits[i])
                            continue;

                        if (_creepUnits[i].ExecuteCreepAtksIfAny())
                        {
                            isAnyCreepAtking = true;
                        }

						float totalTime = 0f;
						while (totalTime <= 0.15f)
						{
							yield return new WaitForFixedUpdate();
							totalTime += Time.fixedDeltaTime;
						}
                    }

                    // If any creep attacked, the loop waits until all units stop moving or team 1
                    // dies, then asks every creep again, repeating while any creep still reports
                    // an attack. Half a second of fixed time follows before the wave counts as
                    // started.
                    if (isAnyCreepAtking)
                    {
                        yield return null;
                        while (HaveActiveUnitOnBoard() && Team1CurHP > 0)
                            yield return null;

                        while (isAnyCreepAtking)
                        {
                            isAnyCreepAtking = false;

                            for (int i = 0; i < _creepUnits.Count; ++i)
                            {
                                if (!_creepUnits[i])
                                    continue;

                                if (_creepUnits[i].ExecuteCreepAtksIfAny())
                                {
                                    isAnyCreepAtking = true;
                                }
                            }

                            while (isAnyCreepAtking && HaveActiveUnitOnBoard() && Team1CurHP > 0)
                                yield return null;
                        }

						float totalTime = 0f;
						while (totalTime <= 0.5f)
						{
							yield return new WaitForFixedUpdate();
							totalTime += Time.fixedDeltaTime;
						}
                    }

                    if (OnWaveChanged != null)
                        OnWaveChanged();
                }
                else
                {
                    // enemy turn
                    Coroutine enemyTurnTitleCoroutine = SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowEnemyTurn();
                    
                    // Enemy turn: the title plays alongside the attacks and is awaited only after
                    // them.
                    bool isAnyCreepAtking = false;

                    // Every creep gets its start-of-turn update and attack cooldown reduction
                    // before any creep attacks.
                    for (int i = 0; i < _creepUnits.Count; ++i)
                    {
                        if (!_creepUnits[i])
                            continue;

                        _creepUnits[i].UpdateStartTurn();
                        
                        _creepUnits[i].ReduceAtkCdAtStartTurn();	// put it inside UpdateStartTurn when we need it
                    }

                    // Attacks use the same staggering and settle-waiting as a wave's opening
                    // attacks.
                    for (int i = 0; i < _creepUnits.Count; ++i)
                    {
                        if (!_creepUnits[i])
                            continue;

                        if (_creepUnits[i].ExecuteCreepAtksIfAny())
                        {
                            isAnyCreepAtking = true;
                        }
						
						float totalTime = 0f;
						while (totalTime <= 0.15f)
						{
							yield return new WaitForFixedUpdate();
							totalTime += Time.fixedDeltaTime;
						}
                    }

                    if (isAnyCreepAtking)
                    {
                        yield return null;
                        while (HaveActiveUnitOnBoard() && Team1CurHP > 0)
                            yield return null;

                        while (isAnyCreepAtking)
                        {
                            isAnyCreepAtking = false;

                            for (int i = 0; i < _creepUnits.Count; ++i)
                            {
                                if (!_creepUnits[i])
                                    continue;

                                if (_creepUnits[i].ExecuteCreepAtksIfAny())
                                {
                                    isAnyCreepAtking = true;
                                }
                            }

                            while (isAnyCreepAtking && HaveActiveUnitOnBoard() && Team1CurHP > 0)
                                yield return null;
                        }

                        
						float totalTime = 0f;
						while (totalTime <= 0.5f)
						{
							yield return new WaitForFixedUpdate();
							totalTime += Time.fixedDeltaTime;
						}
                    }

                    yield return enemyTurnTitleCoroutine;

                    SolvaraMonoSingleton<UIToastController>.Instance.ResetForNewTurn();
                    
                    // End-of-turn updates run once the attacks and the title are done.
                    for (int i = 0; i < _creepUnits.Count; ++i)
                    {
                        if (_creepUnits[i] != null)
                            _creepUnits[i].UpdateEndTurn();
                    }

                    // If every creep died during its own turn, continue returns to the loop top.
                    // No team is active and the wave is cleared, so the next wave is built before
                    // any further player turn and without advancing the turn number.
                    bool allNull = true;
                    
                    for (int i = 0; i < _creepUnits.Count; ++i)
                    {
                        if (_creepUnits[i])
                            allNull = false;
                    }
                    
                    if (allNull)
                        continue;
                    
                }
            }
            else
            {
                // PvP has no creep phase; this pass only makes sure the battle music is playing.
                if (tk2dUIAudioManager.Instance.BgmClip != _battleBgm)
                {
                    tk2dUIAudioManager.Instance.PlayBgm(_battleBgm);
                }
            }

            // player turn
            if (PlayerDeathCheck())
            {
                if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel)
                    yield break;

                while (_team1CurHp <= 0)
                    yield return null;
            }

            // Start of the next player turn; the first turn becomes 0.
            ++_turnNumber;

            _activeTeamIdx = 1;

            // Each team's active index steps to the next filled slot, wrapping at the end of the
            // list. With 5 slots, index 4 and slot 0 empty, 4 becomes 5, wraps to 0, skips the
            // null and settles on 1. From the initial -1 the first filled slot is chosen. Each
            // team needs at least one non-null slot for this loop to end.
            do
            {
                ++_team1ActiveUnitIdx;
                if (_team1ActiveUnitIdx >= _team1PlayerUnits.Count)
                    _team1ActiveUnitIdx -= _team1PlayerUnits.Count;
            }
            while (_team1PlayerUnits[_team1ActiveUnitIdx] == null);

            // Team 2 is only stepped when it has units, which is in Arena and Duel.
            if (_team2PlayerUnits.Count > 0)
            {
                do
                {
                    ++_team2ActiveUnitIdx;
                    if (_team2ActiveUnitIdx >= _team2PlayerUnits.Count)
                        _team2ActiveUnitIdx -= _team2PlayerUnits.Count;
                }
                while (_team2PlayerUnits[_team2ActiveUnitIdx] == null);
            }

            // Checks the local team's stats against fixed limits, once per turn.
            Test();

            if (OnTurnChanged != null)
                OnTurnChanged();

            // wait for last unit selected to finish their action
            while (HaveActiveUnitOnBoard())
            {
                yield return null;
            }
            
            // The capture counter is reset at the end of each pass, after units stop moving.
            CreepUnit.TotalCapturesThisStage = 0;
        }
    }

    private int FindNextActivePlayerIdxCoOp()
    {
        int activeIdx = _team1ActiveUnitIdx;
        int owner = Setup.Team1UnitsPlayerIdx[activeIdx];
        int startOwner = owner;
        while (startOwner == owner)
        {
            ++activeIdx;
            if (activeIdx >= _team1PlayerUnits.Count)
                activeIdx -= _team1PlayerUnits.Count;

            owner = Setup.Team1UnitsPlayerIdx[activeIdx];
        }

        return owner;
    }

    private void HandleLeaveGameDialogOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleLeaveGameDialogOnClick;
        SolvaraMonoSingleton<CoreGameManager>.Instance.LeaveGame();
    }

    /// <returns>False if team 1 still alive, true if either player teams are dead</returns>
    private bool PlayerDeathCheck()
    {
        // When team 1 is dead, the outcome is shown from the local side: game over for team 1's
        // player and a win for team 2's. The outcome handlers run from the title's callback. The
        // method returns true on every call while the condition holds, so callers stop or wait
        // rather than call it again.
        if (Team1CurHP <= 0)
        {
            if (Setup.GameMode == GameModeEnum.Coop && _isCurLoopActivePlayerUnitOwner)
                SolvaraMonoSingleton<CoreGameNetworkController>.Instance.SendGameState();
            
            if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel)
                tk2dUIAudioManager.Instance.FadeBgm();

            if (Setup.TeamIdx == 1)
            {
				SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowGameOver(delegate {
                    HandleGameOver();
                });
            }
            else
            {
				SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowGameWon(delegate {
                    HandleVictory();
                });
            }

            return true;
        }

        // Team 2 can decide the game only in Arena and Duel; in PvE its HP stays zero and is
        // ignored.
        if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel)
        {
            if (Team2CurHP <= 0)
            {
				tk2dUIAudioManager.Instance.FadeBgm();
				
                if (Setup.TeamIdx == 2)
                {
					SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowGameOver(delegate {
                        HandleGameOver();
                    });

                }
                else
                {
					SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowGameWon(delegate {
                        HandleVictory();
                    });
                }
                    
                return true;
            }
        }
        
        
        return false;
    }

    private IEnumerator StartBGMAfterTitleAnimationCoroutine(Coroutine c, AudioClip audioClip)
    {
        yield return c;
        
        tk2dUIAudioManager.Instance.PlayBgm(audioClip);
    }
    
    /// <summary>
    /// Spawns deposits at the start of a team turn. Destroyed deposits are dropped from the list
    /// first, so the name-based duplicate checks see only live ones.
    /// </summary>
    private void OrganiseDeposits()
    {
        _deposits.RemoveAll(obj => obj == null);

        if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel)
        {
            // PvP schedule by turn number. Heal comes on team 2's turns 0 to 3 and on team 1's
            // turns 1 to 4, Speed from turn 2 and Attack from turn 8, each only if none of that
            // name is on the field. Turn 0 therefore gives team 2 a heal but not team 1.
            if ((_turnNumber < 4 && _activeTeamIdx == 2) || (_turnNumber >= 1 && _turnNumber < 5 && _activeTeamIdx == 1))
                SpawnIfNotFoundDeposit("Heal");

            if (_turnNumber >= 2)
                SpawnIfNotFoundDeposit("Speed");

            if (_turnNumber >= 8)
                SpawnIfNotFoundDeposit("Attack");
        }
        else
        {
            // PvE rolls come from the current wave's deposit table; a wave index at or past the
            // end leaves no table.
            StageCreepWaveData waveData = null;
            if (_waveNumber < Setup.StageData.CreepWaves.Length)
            {
                waveData = Setup.StageData.CreepWaves[_waveNumber];
            }

            // Do not spawn deposit for an instant victory using skip
            if (SolvaraMonoSingleton<UIToastController>.Instance.PlayerLastTurnDmg <= 0)
                return;

            if (waveData != null && waveData.Deposits != null)
            {
                for (int i = 0; i < waveData.Deposits.Length; ++i)
                {
                    // if duplicate deposit, skip
                    bool isDuplicate_flag = false;
                    for (int j = 0; j < _deposits.Count; ++j)
                    {
                        if (_deposits[j].name.Equals(waveData.Deposits[i].PrefabName))
                        {
                            isDuplicate_flag = true;
                            break;
                        }
                    }
                    if (isDuplicate_flag)
                        continue;

                    // else do a random to check if a new drop is spawned
                    float roll = UnityEngine.Random.Range(0f, 100f);
                    // The roll from Range(0f, 100f) is compared with PercentChance: a chance of 25
                    // spawns when the roll is below 25, about one roll in four.
                    if (roll < waveData.Deposits[i].PercentChance)
                    {
                        Vector2 spawnPosition = RandomDepositPosition();
                        CreateDeposit(waveData.Deposits[i].PrefabName, spawnPosition);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Creates the named deposit at a random edge position unless a deposit with that GameObject
    /// name already exists.
    /// </summary>
    void SpawnIfNotFoundDeposit(string depositPrefabName)
    {
        // if duplicate deposit exists, quit
        bool isDuplicate_flag = false;

        for (int i = 0; i < _deposits.Count; ++i)
        {
            if (_deposits[i].name.Equals(depositPrefabName))
            {
                isDuplicate_flag = true;
                break;
            }
        }
        if (isDuplicate_flag)
        {
            return;
        }
        else
        {
            Vector2 spawnPosition = RandomDepositPosition();
            CreateDeposit(depositPrefabName, spawnPosition);
        }
    }

    /// <summary>
    /// Picks one of the four edges with equal chance, inset by 50: x at 50 or 1030, or y at 50 or
    /// 1290, with the other coordinate random along the edge. The int Range excludes its upper
    /// bound, so a left-edge pick has x 50 and y from 50 to 1289.
    /// </summary>
    Vector2 RandomDepositPosition()
    {
        Vector2 pos;
        // pick horizontal or vertical edge
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            // pick left or right
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                pos = new Vector3(50, UnityEngine.Random.Range(50, 1290)); // 50 is wall size
            }
            else
            {
                pos = new Vector3(1030, UnityEngine.Random.Range(50, 1290)); // 50 is wall size
            }
            // 50 is wall size
        }
        else
        {
            // pick hight or lower
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                pos = new Vector3(UnityEngine.Random.Range(50, 1030), 50);
            }
            else
            {
                pos = new Vector3(UnityEngine.Random.Range(50, 1030), 1290);
            }
            // 50 is wall size
        }

        return pos;
    }

    /// <summary>
    /// Create deposit
    /// </summary>
    /// <param name="depositName">name for Resources script</param>
    public void CreateDeposit(string depositName, Vector2 spawnPosition)
    {
        // The prefab is loaded by name from the deposits folder under Resources. The GameObject
        // takes the same name so OrganiseDeposits and LoadDeposits can match it.
        DepositEntity depositPrefab = Resources.Load<DepositEntity>("deposits/" +
                                                                    depositName);
        DepositEntity deposit = Instantiate(depositPrefab);
        deposit.name = depositName;
        deposit.transform.parent = SolvaraMonoSingleton<GameField>.Instance.transform;
        Vector3 localPosition = new Vector3(spawnPosition.x, spawnPosition.y, LayerGuide.DEPOSITS_Z_POS);
        deposit.transform.localPosition = localPosition;
        _deposits.Add(deposit);
        deposit.Initialise();
    }

    /// <summary>
    /// clear all deposits in the end of a wave
    /// </summary>
    private void ClearDeposits()
    {
        // Heal deposits are not discarded. Each one is activated on the active unit of the team
        // that acted last (team 1 when _prevActiveTeamIdx is 1, team 2 otherwise), while every
        // other deposit is cleaned up. The list is emptied afterwards in both cases.
        for (int i = 0; i < _deposits.Count; ++i)
        {
            HealDeposit healDepo = _deposits[i] as HealDeposit;
            if (healDepo)
            {
                // Heal don't need to be anchored even at 0 stacks, since it will be screen cleared on bg tween
                healDepo.DoNotAnchorEffect = true;

                if (_prevActiveTeamIdx == 1)
                    healDepo.Activate(_team1PlayerUnits[_team1ActiveUnitIdx]);
                else
                    healDepo.Activate(_team2PlayerUnits[_team2ActiveUnitIdx]);
            }
            else
            {
                _deposits[i].CleanUp();
            }
        }
        _deposits.Clear();
    }

    /// <summary>
    /// True while any unit of either team, or any creep, reports IsActive; the turn loop polls it
    /// to wait for moves and attacks to settle.
    /// </summary>
    public bool HaveActiveUnitOnBoard()
    {
        for (int i = 0; i < _team1PlayerUnits.Count; ++i)
        {
            if (_team1PlayerUnits[i] != null && _team1PlayerUnits[i].IsActive)
                return true;
        }
        for (int i = 0; i < _team2PlayerUnits.Count; ++i)
        {
            if (_team2PlayerUnits[i] != null && _team2PlayerUnits[i].IsActive)
                return true;
        }
        for (int i = 0; i < _creepUnits.Count; ++i)
        {
            if (_creepUnits[i] != null && _creepUnits[i].IsActive)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Uses Unity's object truth test, so destroyed creeps count as gone just like null slots; an
    /// empty list counts as cleared.
    /// </summary>
    private bool IsWaveCleared()
    {
        for (int i = 0; i < _creepUnits.Count; ++i)
        {
            if (_creepUnits[i])
                return false;
        }

        return true;
    }
    
    /// <summary>
    /// Restores PersistentDataController.SaveGame onto the scene, either from Start or over a
    /// running game. Setup and Earnings are replaced first, so every later mode check uses the
    /// saved setup. Creeps are rebuilt only if the wave or the creep count differs; otherwise the
    /// existing objects stay and only their state is overwritten. HP, creep, unit and deposit
    /// states follow, then music, highlight and OnTurnChanged.
    /// </summary>
    public void LoadSavedGame()
    {
        IsLoadingSavedGame = true;

        // we must do some syncing here in case there are more than one collider / object enter collider event this frame along with setting up their velocity
        for (int i = 0; i < _team1PlayerUnits.Count; i++)
        {
            if (_team1PlayerUnits[i] != null)
                _team1PlayerUnits[i].PhysicsIgnoreFrame = SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.FrameCount + 1;
        }


		if (Debug.isDebugBuild)
		{
			Debug.Log($"Loading saved state");
		}
		SaveGameState savedState = SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame;

        Setup = savedState.Setup;
        Earnings = savedState.Earnings.Value;
        // The panels are set to the restored totals directly, since Earnings was replaced rather
        // than added to.
        SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.CoinsGained = Earnings.CoinsEarned;
        SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.OrbsGained = Earnings.OrbsEarned;
        SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.GemsGained = Earnings.GemsEarned;
        SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.CapturedUnitsCount = Earnings.CapturedUnits.Count;
		
        _turnNumber = savedState.TurnNum;
        _activeTeamIdx = savedState.ActiveTeamIdx;
        _team1ActiveUnitIdx = savedState.Team1ActiveUnitIdx;
        _team2ActiveUnitIdx = savedState.Team2ActiveUnitIdx;
        
        // In Coop and Duel, the network controller is told which turn the restored state belongs
        // to.
        if (Setup.GameMode == GameModeEnum.Coop || Setup.GameMode == GameModeEnum.Duel)
            SolvaraMonoSingleton<CoreGameNetworkController>.Instance.UpdateSyncedTurnDueToLoad();
        
        if (Setup.GameMode == GameModeEnum.Story || Setup.GameMode == GameModeEnum.Coop){
            SolvaraMonoSingleton<GameField>.Instance.SetBackground(Setup.StageData.CreepWaves[savedState.WaveNum].BgPrefab);
        }

        // Creeps are rebuilt without animation. _waveNumber is set to the saved wave only further
        // down, before LoadCreepUnitsState, which reads it to look up wave data.
        if (_waveNumber != savedState.WaveNum || _creepUnits.Count != savedState.CreepUnitsSaveState.Length)
        {
            InitialiseCreepUnits(savedState.WaveNum, false);
        }
        // A fresh Story scene (_waveNumber still -1) has no player units yet, so they are built
        // from the saved Setup before their state is restored.
        if (Setup.GameMode == GameModeEnum.Story && _waveNumber < 0)
        {
            InitialisePlayerUnits();
        }
        
        // Max HP is set before current, so the saved current is clamped against the restored max.
        Team1MaxHP = savedState.Team1MaxHp;
        Team1CurHP = savedState.Team1CurHp;

        // Team 2 HP is restored only in Duel.
        if (Setup.GameMode == GameModeEnum.Duel)
        {
            Team2MaxHP = savedState.Team2MaxHp;
            Team2CurHP = savedState.Team2CurHp;
        }

        _waveNumber = savedState.WaveNum;
        LoadCreepUnitsState(savedState.CreepUnitsSaveState);
        LoadUserUnitsState(savedState.Team1PlayerUnitsState, savedState.Team2PlayerUnitsState);
        LoadDeposits(savedState.DepositsSaveState);
        
        // Boss music is chosen if any live creep is a boss. The clip starts after 0.6 s unless the
        // same clip is already playing.
        bool isBossWave = false;
        for (int i = 0; i < _creepUnits.Count; ++i)
        {
            if (_creepUnits[i] && _creepUnits[i].IsBoss)
                isBossWave = true;
        }
        
        SolvaraMonoSingleton<UIUnitHighlightController>.Instance.HighlightUnit(CurActivePlayerUnit);
        if (isBossWave)
        {
            if (_bossBgm != null && tk2dUIAudioManager.Instance.BgmClip != _bossBgm)
                StartCoroutine(PlayBgmAfterDelay(.6f, _bossBgm));
        }
        else
        {
            if (_battleBgm != null && tk2dUIAudioManager.Instance.BgmClip != _battleBgm)
                StartCoroutine(PlayBgmAfterDelay(.6f, _battleBgm));
        }
        
        if (OnTurnChanged != null)
            OnTurnChanged();
        
        // The resume count is stored on the save object itself.
        savedState.ResumeCount++;

        IsLoadingSavedGame = false;
    }

    private IEnumerator PlayBgmAfterDelay(float delay, AudioClip clip)
    {
        yield return new WaitForSeconds(delay);
        tk2dUIAudioManager.Instance.PlayBgm(clip);
    }

    /// <summary>
    /// Applies saved player states by slot index: velocity is zeroed, then position, statuses,
    /// status parameters and special skill cooldown are set, and RefreshFromLoadState follows. A
    /// null array skips that team, empty slots are skipped, and the saved array needs an entry for
    /// every filled slot.
    /// </summary>
    private void LoadUserUnitsState(UserUnitSaveState[] team1Units, UserUnitSaveState[] team2Units)
    {
        for (int i = 0; team1Units != null && i < _team1PlayerUnits.Count; i++)
        {
            WanJiaQiu unit = _team1PlayerUnits[i];
            if (unit == null)
                continue;

            UserUnitSaveState savedUnit = team1Units[i];
            unit.MovementControl.velocity = Vector3.zero;
            unit.transform.localPosition = savedUnit.Position;
            unit.StatusControl.Statuses = savedUnit.StatusControl.Statuses;
            unit.StatusControl.Parameters = savedUnit.StatusControl.Parameters;
            unit.SpecialSkillTurnsBeforeUsable = savedUnit.SSCd;
            unit.RefreshFromLoadState();
        }

        for (int i = 0; team2Units != null && i < _team2PlayerUnits.Count; i++)
        {
            WanJiaQiu unit = _team2PlayerUnits[i];
            if (unit == null)
                continue;

            UserUnitSaveState savedUnit = team2Units[i];
            unit.MovementControl.velocity = Vector3.zero;
            unit.transform.localPosition = savedUnit.Position;
            unit.StatusControl.Statuses = savedUnit.StatusControl.Statuses;
            unit.StatusControl.Parameters = savedUnit.StatusControl.Parameters;
            unit.SpecialSkillTurnsBeforeUsable = savedUnit.SSCd;
            unit.RefreshFromLoadState();
        }
    }

    /// <summary>
    /// Reconciles _creepUnits with the saved creep array slot by slot, padding the list with nulls
    /// first. A saved null over a live creep destroys it. A saved creep over an empty slot is
    /// rebuilt from its saved CreepData, or else from the current wave's data at the same index.
    /// When both exist, only the state is overwritten. Saved cooldowns, position, statuses and HP
    /// are applied after Init and InitSkillAndStatus, so they replace the values those set.
    /// </summary>
    private void LoadCreepUnitsState(CreepUnitSaveState[] savedCreepUnits)
    {
        for (int i = 0; savedCreepUnits != null && i < savedCreepUnits.Length; i++)
        {
            while (i >= _creepUnits.Count)
            {
                _creepUnits.Add(null);
            }

            if (savedCreepUnits[i] == null && _creepUnits[i] != null)
            {
                Destroy(_creepUnits[i].gameObject);
                _creepUnits[i] = null;
            }
            else if (savedCreepUnits[i] != null && _creepUnits[i] == null)
            {
                CreepUnit creepUnit = Instantiate(_creepUnitTemplatePrefab);
                creepUnit.transform.parent = SolvaraMonoSingleton<GameField>.Instance.transform;
                _creepUnits[i] = creepUnit;
                CreepUnitData creepData = null;
                
                if (savedCreepUnits[i].CreepData != null)
                    creepData = savedCreepUnits[i].CreepData;
                else if (i < Setup.StageData.CreepWaves[_waveNumber].Creeps.Length)
                {
                    StageCreepWaveData waveData = Setup.StageData.CreepWaves[_waveNumber];
                    CreepUnitData[] creepDatas = waveData.Creeps;
                    creepData = creepDatas[i];
                }
                else
                    continue;

                UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(creepData.UnitNum);
                _creepUnits[i].transform.localPosition = new Vector3(creepData.X, creepData.Y, creepData.IsBoss ? LayerGuide.BOSS_UNITS_Z_POS : LayerGuide.CREEP_UNITS_Z_POS);
                _creepUnits[i].Init(0, i, unitData, creepData);
                _creepUnits[i].InitSkillAndStatus(false);
                
                CreepUnit unit = _creepUnits[i];
                CreepUnitSaveState savedCreep = savedCreepUnits[i];

                unit.AttackSkillsCooldown = savedCreep.AttackCds;
                // The saved record holds only x and y; z stays at the layer chosen for boss or
                // ordinary creeps.
                Vector3 position = new Vector3(savedCreep.PosX, savedCreep.PosY, unit.transform.localPosition.z);
                unit.transform.localPosition = position;
                unit.StatusControl.Statuses = savedCreep.StatusControl.Statuses;
                unit.StatusControl.Parameters = savedCreep.StatusControl.Parameters;
                unit.StatusControl.ReInitialiseStatuses();
                unit.CurHp = savedCreep.CurHp;
                unit.UpdateAtkCdDisplay();
            }
            else if (savedCreepUnits[i] != null && _creepUnits[i] != null)
            {
                CreepUnit unit = _creepUnits[i];
                CreepUnitSaveState savedCreep = savedCreepUnits[i];

                unit.AttackSkillsCooldown = savedCreep.AttackCds;
                Vector3 position = new Vector3(savedCreep.PosX, savedCreep.PosY, unit.transform.localPosition.z);
                unit.transform.localPosition = position;
                unit.StatusControl.Statuses = savedCreep.StatusControl.Statuses;
                unit.StatusControl.Parameters = savedCreep.StatusControl.Parameters;
                unit.StatusControl.ReInitialiseStatuses();
                unit.CurHp = savedCreep.CurHp;
                unit.UpdateAtkCdDisplay();
            }
        }
    }

    /// <summary>
    /// instantiate deposits from save game state
    /// similar code as in CoreGameManager.CreateDeposit(), except stuff is assigned rather than generated
    /// </summary>
    /// <param name="savedDeposits">deposit save game state(s)</param>
    public void LoadDeposits(DepositsSaveState[] savedDeposits)
    {
        // Dropping destroyed entries first means every slot below Count holds a live deposit, so
        // the keep branch below can move it directly.
        _deposits.RemoveAll(obj => obj == null);

        for (int i = 0; savedDeposits != null && i < savedDeposits.Length; i++)
        {
            // For each slot, the loop grows the list and instantiates, replaces a deposit whose
            // name differs, or keeps a matching one and just moves it. New deposits get their
            // saved remaining duration after Initialise, so the saved value is the one kept.
            bool needInstantiate = false;
            if (i >= _deposits.Count)
            {
                _deposits.Add(null);
                needInstantiate = true; // instantiate if current list is not long enough
            }
            else if (_deposits[i] != null && !_deposits[i].name.Equals(savedDeposits[i].DepositName))
            {
                Destroy(_deposits[i].gameObject); // delete prefabs in list that should not be there
                needInstantiate = true;
            }
            else
            {
                _deposits[i].transform.localPosition = savedDeposits[i].Position; // otherwise, update the position only
            }

            if (needInstantiate)
            {
                DepositEntity depositPrefab = Resources.Load<DepositEntity>("deposits/" +savedDeposits[i].DepositName);
                DepositEntity deposit = Instantiate(depositPrefab);
                deposit.name = savedDeposits[i].DepositName;
                deposit.transform.parent = SolvaraMonoSingleton<GameField>.Instance.transform;
                deposit.transform.localPosition = savedDeposits[i].Position;
                _deposits[i] = deposit;
                deposit.Initialise();
                deposit.Remaining = savedDeposits[i].RemainingDuration;
            }
           
        }

        // trim the _deposits list if it is larger than savedDeposits
        // this is done in the second loop in case the prefabs are deleted from the list and reloaded again
        for (int i = savedDeposits == null ? 0 : savedDeposits.Length; i < _deposits.Count;)
        {
            // The index is not advanced because RemoveAt shifts the next entry down into slot i.
            if (_deposits[i] != null)
                Destroy(_deposits[i].gameObject);
            _deposits.RemoveAt(i);
        }
    }

    /// <summary>
    /// Check if game isn't different than last save game state
    /// Warning in console if something is different
    /// </summary>
    public bool CheckDataIntegrityWithSaveGame(SaveGameState saveGameState)
    {
        // Checks run in a fixed order (HP, then wave and turn, then creeps, then player units),
        // and the first mismatch returns false.
        if (Team1CurHP != saveGameState.Team1CurHp)
        {
            if (Debug.isDebugBuild)
                Debug.LogWarning($"Team1 Cur HP State Error: {Team1CurHP} vs {saveGameState.Team1CurHp}");
            return false;
        }
        if (Team1MaxHP != saveGameState.Team1MaxHp)
        {
            if (Debug.isDebugBuild)
                Debug.LogWarning($"Team1 Max HP State Error: {Team1MaxHP} vs {saveGameState.Team1MaxHp}");

            return false;
        }
        if (Setup.GameMode == GameModeEnum.Duel)
        {
            if (Team2CurHP != saveGameState.Team2CurHp)
            {
                if (Debug.isDebugBuild)
                    Debug.LogWarning($"Team2 Cur HP State Error: {Team2CurHP} vs {saveGameState.Team2CurHp}");
                return false;
            }
            if (Team2MaxHP != saveGameState.Team2MaxHp)
            {
                if (Debug.isDebugBuild)
                    Debug.LogWarning($"Team2 Max HP State Error: {Team2MaxHP} vs {saveGameState.Team2MaxHp}");
                
                return false;
            }
        }
        
        if (_waveNumber != saveGameState.WaveNum)
        {
            if (Debug.isDebugBuild)
                Debug.LogWarning("WaveNumber Number State Error");
            return false;
        }
        if (_turnNumber != saveGameState.TurnNum)
        {
            if (Debug.isDebugBuild)
                Debug.LogWarning("TurnNumber Number State Error");

            return false;
        }
        if (!CheckIfCreepDataCoherent(saveGameState.CreepUnitsSaveState))
        {
            if (Debug.isDebugBuild)
                Debug.LogWarning("Creep Data State Error");

            return false;
        }
        if(!CheckIfUserUnitsCoherent(saveGameState.Team1PlayerUnitsState, saveGameState.Team2PlayerUnitsState))
        {
            if (Debug.isDebugBuild)
                Debug.LogWarning("User Unit Data State Error");

            return false;
        }
        return true;
    }

    /// <summary>
    /// Compares slot by slot: the lengths must match, nulls must pair up, and each live creep must
    /// match the saved HP and every attack cooldown.
    /// </summary>
    private bool CheckIfCreepDataCoherent(CreepUnitSaveState[] savedCreepUnits)
    {
        if (savedCreepUnits.Length != _creepUnits.Count)
            return false;

        for (int i = 0; i < savedCreepUnits.Length; ++i)
        {
            if (savedCreepUnits[i] == null && _creepUnits[i] == null)
                continue;
            if (savedCreepUnits[i] == null && _creepUnits[i] != null || savedCreepUnits[i] != null && _creepUnits[i] == null)
            {
                Debug.LogWarning("Creep Data Null State Error");
                return false;
            }
            
            if (_creepUnits[i].CurHp != savedCreepUnits[i].CurHp)
            {
                Debug.LogWarning($"Creep Data HP Error {{{_creepUnits[i].name}}}: {_creepUnits[i].CurHp} vs {savedCreepUnits[i].CurHp}");
                return false;
            }
            if (savedCreepUnits[i].AttackCds.Length != _creepUnits[i].NumOfAttackSkills)
            {
                Debug.LogWarning("Creep Data Attack CD Error");
                return false;
            }
            for (int j = 0; j < _creepUnits[i].NumOfAttackSkills; ++j)
            {
                if (_creepUnits[i].AttackSkillsCooldown[j] != savedCreepUnits[i].AttackCds[j])
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A position may differ by up to 2 units, since the squared distance must not exceed 4. An
    /// offset of (1, 1) gives 2 and passes; (1.5, 1.5) gives 4.5 and fails. Each unit that passes
    /// is also moved to its saved position through its rigidbody, so this check changes state as
    /// well as reading it.
    /// </summary>
    private bool CheckIfUserUnitsCoherent(UserUnitSaveState[] team1State, UserUnitSaveState[] team2State)
    {
        if (team1State != null)
        {
            if (team1State.Length != _team1PlayerUnits.Count)
                return false;

            for (int i = 0; i < team1State.Length; ++i)
            {
                if (team1State[i] == null && _team1PlayerUnits[i] == null)
                    continue;
                if (team1State[i] == null && _team1PlayerUnits[i] != null || team1State[i] != null && _team1PlayerUnits[i] == null)
                {
                    if (Debug.isDebugBuild)
                        Debug.LogWarning("Unit Data Null State Error");
                    return false;
                }
                if (team1State[i].SSCd != _team1PlayerUnits[i].SpecialSkillTurnsBeforeUsable)
                {
                    if (Debug.isDebugBuild)
                        Debug.LogWarning("Unit Data CD Error");
                    return false;
                }
                if ((team1State[i].Position - _team1PlayerUnits[i].transform.localPosition).sqrMagnitude > 4f)
                {
                    if (Debug.isDebugBuild)
                        Debug.LogWarning($"Unit Data {i} Pos Error: {team1State[i].Position} vs {_team1PlayerUnits[i].transform.localPosition}");
                    return false;
                }
                _team1PlayerUnits[i].rigidbody.MovePosition(team1State[i].Position);
            }
        }
        if (team2State != null)
        {
            for (int i = 0; i < team2State.Length; ++i)
            {
                if (team2State[i] == null && _team2PlayerUnits[i] == null)
                    continue;
                if (team2State[i] == null && _team2PlayerUnits[i] != null || team2State[i] != null && _team2PlayerUnits[i] == null)
                {
                    if (Debug.isDebugBuild)
                        Debug.LogWarning("Team 2 Unit Data Null State Error");
                    return false;
                }
                if (team2State[i].SSCd != _team2PlayerUnits[i].SpecialSkillTurnsBeforeUsable)
                {
                    if (Debug.isDebugBuild)
                        Debug.LogWarning("Team 2 Unit Data CD Error");
                    return false;
                }
                if ((team2State[i].Position - _team2PlayerUnits[i].transform.localPosition).sqrMagnitude > 4f)
                {
                    if (Debug.isDebugBuild)
                        Debug.LogWarning($"Team 2 Unit Data {i} Pos Error: {team2State[i].Position} vs {_team2PlayerUnits[i].transform.localPosition}");
                    return false;
                }
                _team2PlayerUnits[i].rigidbody.MovePosition(team2State[i].Position);
            }
        }
        return true;
    }

    /// <summary>
    /// Closes a lost game by mode. Story and Coop drop the local save, show the stage end panel and
    /// send an analytics event; Battle Tower also submits the loss with each creep's remaining HP
    /// fraction. Arena submits the result and shows the PvP end panel. Duel reports the duel and
    /// leaves after 1.5 s.
    /// </summary>
    private void HandleGameOver()
    {
        
        if (Setup.GameMode == GameModeEnum.Story || Setup.GameMode == GameModeEnum.Coop)
        {
            // With the save dropped, a lost Story or Coop stage cannot be resumed.
            SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = null;
            SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
            
            SolvaraMonoSingletonPanel<StageEndPanel>.Instance.AnimateIn();

            if (Setup.WorldType == WorldTypeEnum.Story || Setup.WorldType == WorldTypeEnum.Event)
            {
				
            }
            else if (Setup.WorldType == WorldTypeEnum.BattleTower)
            {
                _submitGameComplete = false;

                float[] hpProportionLeft = new float[_creepUnits.Count];
                for (int i = 0; i < hpProportionLeft.Length; ++i)
                {
                    if (_creepUnits[i] == null)
                        continue;

                    // A creep at 150 of 600 HP is recorded as 0.25; empty slots stay 0.
                    hpProportionLeft[i] = (float)_creepUnits[i].CurHp / _creepUnits[i].TotHp;
                }
                _submitGameComplete = false;
                // _submitGameComplete stays false until the service's callback runs, and LeaveGame
                // waits for that.
                SolvaraMonoSingleton<BattleTowerService>.Instance.SubmitGameResult(Setup, false, Earnings, _waveNumber, _turnNumber + 1, hpProportionLeft, (bool a) => { _submitGameComplete = true; });
            }
            // create analytics
            if(GameGlobals.ActivateAnalytics){
                Analytics.CustomEvent("Single Player: Game Over", new Dictionary<string, object>{
                    { "Type", Setup.WorldType.ToString() },
                    { "Stage", Setup.StageId }});
            } else {
                Analytics.CustomEvent("CoOp: Game Over", new Dictionary<string, object>{
                    { "Type", Setup.WorldType.ToString() },
                    { "Stage", Setup.StageId }});
            }
			
        }
        else if (Setup.GameMode == GameModeEnum.Arena)
        {
            _submitGameComplete = false;
			// The win flag passed is whether team 1 still has HP.
			SolvaraMonoSingleton<ArenaService>.Instance.SubmitGameResult(Setup, Earnings, _team1CurHp > 0, delegate {
                _submitGameComplete = true;
            });
            if (GameGlobals.ActivateAnalytics)
                Analytics.CustomEvent("Arena: Game Over");
            
            SolvaraMonoSingletonPanel<PvpEndPanel>.Instance.AnimateIn();
        }
        else if (Setup.GameMode == GameModeEnum.Duel)
        {
            // Duel reports a loss, then leaves the game 1.5 s later.
            SolvaraMonoSingleton<UserDataService>.Instance.CompleteDuel(Setup, false, false);

            ContinuationManager.Add(1.5f, LeaveGame);
        }
    }

    /// <summary>
    /// While true, HandleVictory defers the post-victory panels: it is read when HandleVictory runs
    /// and then waited on.
    /// </summary>
    public bool HoldStageEndPanel { get; set; }

    /// <summary>
    /// Closes a won game. Input is turned off, OnStageClear is raised, and a first-clear gem reward
    /// is granted if the stage has one. Unless a demo game is running, the result is then submitted
    /// by mode. Finally the end panels are shown, deferred while HoldStageEndPanel is set.
    /// </summary>
    private void HandleVictory()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
        
        if (OnStageClear != null)
            OnStageClear();
		
		if (Setup.StageData != null)
		{
			if (Setup.StageData.GemReward > 0)
			{
				int clearedAtTimestamp = -1;
				// TryGetValue leaves clearedAtTimestamp at 0 when the stage has no entry, so an
				// uncleared stage passes the timestamp test whenever ChapterCreationTimestamp is
				// above 0. The gems are granted only if the prerequisite check also passes.
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.TryGetValue(Setup.StageData.Id, out clearedAtTimestamp);
				
				// Local only fix - if stage was not cleared due to HP difference / time and local server changes the order of stages on next sync
				// StageOrderChanged will occur which in result will cause the earlier stage to have key for the gem reward.
				// This is a local data breach per se but it can be dealt by this check
				bool isPreReqStageCleared = Setup.StageData.HasPreReqForStage();
				
				if (isPreReqStageCleared)
				{
					if (clearedAtTimestamp < 0 || clearedAtTimestamp < Setup.ChapterCreationTimestamp)
					{
						AddGems(Setup.StageData.GemReward);
					}
				}
			}
		}

        if (CoreGameTutorialManager.RunDemoGame == false)
        {

            if (Setup.GameMode == GameModeEnum.Story || Setup.GameMode == GameModeEnum.Coop)
            {
                // Story and Coop mark a submission as pending. For Story and Event worlds it is
                // cleared by HandleSubmitGameComplete when UserDataService raises
                // OnSubmitGameResultComplete; for Battle Tower it is cleared by the submit
                // callback.
                _submitGameComplete = false;
                if (Setup.WorldType == WorldTypeEnum.Story || Setup.WorldType == WorldTypeEnum.Event)
                {
                    SolvaraMonoSingleton<UserDataService>.Instance.CompleteGame(Setup, Earnings);	// tutorial has world type of 0, so exception still dealt
                }
                else if (Setup.WorldType == WorldTypeEnum.BattleTower)
                {
                    SolvaraMonoSingleton<BattleTowerService>.Instance.SubmitGameResult(Setup, true, Earnings, _waveNumber, _turnNumber + 1
                        , null, (bool a) => { _submitGameComplete = true; });
                }

            }
            else if (Setup.GameMode == GameModeEnum.Arena)
            {
                _submitGameComplete = false;
                SolvaraMonoSingleton<ArenaService>.Instance.SubmitGameResult(Setup, Earnings, _team1CurHp > 0, delegate
                {
                    _submitGameComplete = true;
                });
            }
            else if (Setup.GameMode == GameModeEnum.Duel)
                SolvaraMonoSingleton<UserDataService>.Instance.CompleteDuel(Setup, true, false);

        }
        
        // If the stage end panel is held, the player's Exp is recorded now and put back in place
        // only while PostVictorySequence runs, then restored. With Exp 1200 now and 1500 when the
        // hold lifts, the panels see 1200, then 1500 is set back.
        int playerExpBuffer = 0;
        
        // For the Stage bounce completion to allow showing another modal to open
        if (HoldStageEndPanel)
        {
            playerExpBuffer = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.Exp;
        }
            
        // The post-victory panels are queued until HoldStageEndPanel becomes false.
        ContinuationManager.Add(() => !HoldStageEndPanel, () =>
        {
			if (playerExpBuffer > 0)
			{
				int oldExp = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.Exp;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.Exp = playerExpBuffer;
				PostVictorySequence();
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.Exp = oldExp;
			}
            else
			{
				PostVictorySequence();
			}

        });
    }

    /// <summary>
    /// Grants Arena win rewards once. Coins and gems go through AddCoins and AddGems so the panel
    /// updates; valor, stamina and event tokens go straight into Earnings. A drop effect then plays
    /// from one team 2 unit per currency. Amounts stay 0 when ArenaService has no current game.
    /// </summary>
    private void HandleArenaVictoryRewardsAndAnimation()
    {
        if (_handledArenaVictory)
            return;
        
        _handledArenaVictory = true;
        
        if (Setup.GameMode == GameModeEnum.Arena && _team1CurHp > 0 && _team2CurHp <= 0)
        {
            
            int coin = 0;
            int gem = 0;
            int eventToken = 0;
            
            if (SolvaraMonoSingleton<ArenaService>.Instance.CurArenaGame != null)
            {
                coin = SolvaraMonoSingleton<ArenaService>.Instance.CurArenaGame.CoinsIfWin;
                AddCoins(coin);

                gem = SolvaraMonoSingleton<ArenaService>.Instance.CurArenaGame.GemsIfWin;
                AddGems(gem);

                eventToken = SolvaraMonoSingleton<ArenaService>.Instance.CurArenaGame.EventTokensIfWin;
                Earnings.ValorEarned += SolvaraMonoSingleton<ArenaService>.Instance.CurArenaGame.ValorIfWin;
                Earnings.StaminaEarned += SolvaraMonoSingleton<ArenaService>.Instance.CurArenaGame.StamIfWin;
                Earnings.EventTokensEarned += SolvaraMonoSingleton<ArenaService>.Instance.CurArenaGame.EventTokensIfWin;
            }

            // The dropping unit is the first non-null slot found from a random start, wrapping
            // around: with 5 slots and start 3, the order is 3, 4, 0, 1, 2. The coin drop always
            // plays; gem and token drops play only for positive amounts.
            int randStartIdx = UnityEngine.Random.Range(0, _team2PlayerUnits.Count);
            for (int i = 0; i < _team2PlayerUnits.Count; i++)
            {
                int idx = (i + randStartIdx) % _team2PlayerUnits.Count;
                if (_team2PlayerUnits[idx] != null)
                {
                    _team2PlayerUnits[idx].DropCurrencyEffect(coin, CurrencyDropEffect.CurrencyType.Coin);
                    break;
                }
            }
            if (gem > 0)
            {
                randStartIdx = UnityEngine.Random.Range(0, _team2PlayerUnits.Count);
                for (int i = 0; i < _team2PlayerUnits.Count; i++)
                {
                    int idx = (i + randStartIdx) % _team2PlayerUnits.Count;
                    if (_team2PlayerUnits[idx] != null)
                    {
                        _team2PlayerUnits[idx].DropCurrencyEffect(gem, CurrencyDropEffect.CurrencyType.Gem);
                        break;
                    }
                }
            }
            if (eventToken > 0)
            {
                randStartIdx = UnityEngine.Random.Range(0, _team2PlayerUnits.Count);
                for (int i = 0; i < _team2PlayerUnits.Count; i++)
                {
                    int idx = (i + randStartIdx) % _team2PlayerUnits.Count;
                    if (_team2PlayerUnits[idx] != null)
                    {
                        _team2PlayerUnits[idx].DropCurrencyEffect(eventToken, CurrencyDropEffect.CurrencyType.EventToken);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows the end screen for the mode; Duel has none and leaves the game after 1.5 s.
    /// </summary>
    private void PostVictorySequence()
    {
        if (Setup.GameMode == GameModeEnum.Story || Setup.GameMode == GameModeEnum.Coop)
        {
            SolvaraMonoSingletonPanel<StageEndPanel>.Instance.AnimateIn();
        }
        else if (Setup.GameMode == GameModeEnum.Arena)
        {
            SolvaraMonoSingletonPanel<PvpEndPanel>.Instance.AnimateIn();
        }
        else if (Setup.GameMode == GameModeEnum.Duel)
        {
            ContinuationManager.Add(1.5f, LeaveGame);
        }
    }

    private void HandleSubmitGameComplete()
    {
        _submitGameComplete = true;
    }

    /// <summary>
    /// Ends the battle and leaves the scene. The local save is dropped first, and Coop and Duel
    /// flush outgoing Photon commands before disconnecting. A demo game loads the preload scene
    /// behind a fade. Otherwise the tips overlay starts with the scene change held, a game left
    /// before its end panel showed is submitted as incomplete, and once no submission is pending
    /// the overlay is released or an auto-replay is started.
    /// </summary>
    public void LeaveGame()
    {
        _isLeavingGame = true;
        // With the save dropped, a left game is not offered for resume, and the turn loop's Story
        // save step also stops through _isLeavingGame.
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = null;
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

        if (Setup.GameMode == GameModeEnum.Coop || Setup.GameMode == GameModeEnum.Duel)
        {
            // Make sure last one or two game setup stream flushes out
            PhotonNetwork.SendOutgoingCommands();
            PhotonNetwork.Disconnect();
        }

        Resources.UnloadUnusedAssets();

        if (CoreGameTutorialManager.RunDemoGame)
        {
            // Scene activation is held until the fade-out completes.
            AsyncOperation loadSceneOpseration = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("PreLoadScene");
            loadSceneOpseration.allowSceneActivation = false;
            FadeCamera.FadeOut(0.75f, () =>
            {
                loadSceneOpseration.allowSceneActivation = true;
            });
        }
        else
        {
            SolvaraMonoSingletonPanel < SceneTransitionTipsOverlay>.Instance.AllowSceneChange = false;
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "MainMenuScene";
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateIn();

            // An end panel that is already showing means HandleVictory or HandleGameOver has
            // already submitted the result. Otherwise the left game is reported here, with Arena
            // reported as a loss.
            if (Setup.GameMode == GameModeEnum.Arena && !SolvaraMonoSingletonPanel<PvpEndPanel>.Instance.IsShowing)
            {
                _submitGameComplete = false;
                SolvaraMonoSingleton<ArenaService>.Instance.SubmitGameResult(Setup, Earnings, false, delegate
                {
                    _submitGameComplete = true;
                });
            }
            else if ((Setup.GameMode == GameModeEnum.Story || Setup.GameMode == GameModeEnum.Coop) && !SolvaraMonoSingletonPanel<StageEndPanel>.Instance.IsShowing)
            {
                if (Setup.WorldType == WorldTypeEnum.Story || Setup.WorldType == WorldTypeEnum.Event)
                {
                    SolvaraMonoSingleton<UserDataService>.Instance.IncompleteGame(Setup, Earnings);
                }
                else if (Setup.WorldType == WorldTypeEnum.BattleTower)
                {
                    // Last turn count incomplete - will be lost
                    // Also, hp values written on revive from saved game (which will write the hp at stage start after leaving) and not hp at left
                    float[] hpProportionLeft = new float[_creepUnits.Count];
                    for (int i = 0; i < hpProportionLeft.Length; ++i)
                    {
                        if (_creepUnits[i] == null)
                            continue;

                        hpProportionLeft[i] = (float)_creepUnits[i].CurHp / _creepUnits[i].TotHp;
                        
                    }
                    _submitGameComplete = false;
                    SolvaraMonoSingleton<BattleTowerService>.Instance.SubmitGameResult(Setup, false, Earnings, _waveNumber, _turnNumber + 1, hpProportionLeft, (bool a) => { _submitGameComplete = true; });
                }
            }

            else if (Setup.GameMode == GameModeEnum.Duel)
            {
                SolvaraMonoSingleton<UserDataService>.Instance.CompleteDuel(Setup, false, false);
            }

            // Runs once no submission is pending. Auto-replay applies only to a won Story stage
            // whose end panel is showing, with both Auto Battle and Auto Replay on.
            ContinuationManager.Add(() => _submitGameComplete, () =>
            {
                if (Setup.GameMode == GameModeEnum.Story && SolvaraMonoSingletonPanel<StageEndPanel>.Instance.IsShowing && SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP > 0 && SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle && SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoReplay)
                {
                    // A limited-time Event chapter whose reward can be claimed, and any Battle
                    // Tower stage, release the overlay instead of replaying.
                    if (Setup.WorldType == WorldTypeEnum.Event)
                    {
                        if (SolvaraMonoSingleton<WorldDataService>.Instance.GetLocalChapterData(Setup.WorldId, Setup.ChapterId).IsLimitedTime)
                        {
                            bool isOpen, canClaim;
                            int chapterEndTimestamp;
                            StageDataUtility.ProcessTimeLimitedEvent(SolvaraMonoSingleton<WorldDataService>.Instance.GetLocalWorldData(Setup.WorldId), SolvaraMonoSingleton<WorldDataService>.Instance.GetLocalChapterData(Setup.WorldId, Setup.ChapterId), out isOpen, out canClaim, out chapterEndTimestamp);
                            if (canClaim)
                            {
                                SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = true;
                                SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowPause = false;
                                return;
                            }
                        }
                    }
                    else if (Setup.WorldType == WorldTypeEnum.BattleTower)
                    {
                        SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = true;
                        SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowPause = false;
                        return;
                    }

                    // When stamina is short, a refill dialog is offered instead, and the scene
                    // change stays held until a button is handled.
                    if (Setup.StageData != null && Setup.StageData.StaminaReq > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina)
                    {
                        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Auto Battle", "You do not have enough stamina. Use 10 gem to restore stamina?", "Ok", "Cancel", true, true);
                        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleRestoreStaminaOkBtnOnClick;
                        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleRestoreStaminaCancelBtnOnClick;
                    }
                    else
                    {
                        // Starts the next run with the top ally from SortFriendList; the scene
                        // change is released in HandleOnStartSinglePlayerGameComplete.
                        SortFriendList();	// friend callback could take some time - it will come back till game restarted
                        SolvaraMonoSingleton<UserDataService>.Instance.StartSinglePlayerGame(SolvaraMonoSingleton<WorldDataService>.Instance.GetLocalWorldData(Setup.WorldId), SolvaraMonoSingleton<WorldDataService>.Instance.GetLocalChapterData(Setup.WorldId, Setup.ChapterId), Setup.StageData, _sortedAllyList.Count > 0 ? _sortedAllyList[0] : null, HandleOnStartSinglePlayerGameComplete);
                        SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "CoreGameScene";
                    }
                }
                else
                {
                    SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = true;
                }
            });
        }
    }
    /// <summary>
    /// Both dialog handlers are removed first, since the dialog is shared and reused for the next
    /// prompt.
    /// </summary>
    private void HandleRestoreStaminaOkBtnOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleRestoreStaminaOkBtnOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleRestoreStaminaCancelBtnOnClick;
        
        // With enough gems, the refill is bought and, on success, the same stage is started again
        // as the auto-replay does. Without enough gems, the gem shop is offered instead.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems >= GameGlobals.StaminaRefillCost)
        {
            SolvaraMonoSingleton<ShopService>.Instance.PurchaseStaminaRestore(delegate (bool arg1, string arg2) {
                if (arg1)
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Stamina Refilled!", "Your stamina is refilled!", "Ok", null, true, true);

                    SolvaraMonoSingleton<UserDataService>.Instance.StartSinglePlayerGame(SolvaraMonoSingleton<WorldDataService>.Instance.GetLocalWorldData(Setup.WorldId), SolvaraMonoSingleton<WorldDataService>.Instance.GetLocalChapterData(Setup.WorldId, Setup.ChapterId), Setup.StageData, _sortedAllyList.Count > 0 ? _sortedAllyList[0] : null, HandleOnStartSinglePlayerGameComplete);
                    SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "CoreGameScene";
                }
            });
        }
        else
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle", "Not enough gems...\nDo you wish to purchase some?", "Ok", "Cancel", true, true);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandlePurchaseGemOnClick;
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandlePurchaseGemCancelOnClick;
        }
    }

    /// <summary>
    /// Cancelling releases the held scene change, so the overlay goes on to the MainMenuScene set
    /// in LeaveGame.
    /// </summary>
    private void HandleRestoreStaminaCancelBtnOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleRestoreStaminaOkBtnOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleRestoreStaminaCancelBtnOnClick;

        SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = true;
    }

    /// <summary>
    /// Opens the shop on its gems tab after removing the dialog handlers.
    /// </summary>
    private void HandlePurchaseGemOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandlePurchaseGemOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandlePurchaseGemCancelOnClick;

        SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Gems);
    }

    private void HandlePurchaseGemCancelOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandlePurchaseGemOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandlePurchaseGemCancelOnClick;
    }

    /// <summary>
    /// Candidate allies for an auto-replay, filled by SortFriendList; the first entry is the one
    /// brought.
    /// </summary>
    private List<FriendData> _sortedAllyList = new List<FriendData>();
    /// <summary>
    /// Merges active friends and strangers into one list and sorts it. Allies still within
    /// BringFriendToBattleInterval of their last use go last, since false sorts before true, and
    /// within each group the highest leader Exp comes first. A on cooldown with Exp 900, B free
    /// with 500 and C free with 700 sort as C, B, A.
    /// </summary>
    private void SortFriendList()
    {
        _sortedAllyList.Clear();
        _sortedAllyList.Capacity = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Strangers.Count;
        _sortedAllyList.AddRange(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active);
        _sortedAllyList.AddRange(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Strangers);

        _sortedAllyList.Sort((x, y) =>
            {
                bool xUsedGreaterT = x.LastUsedTime + GameGlobals.BringFriendToBattleInterval - SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > 0;
                bool yUsedGreaterT = y.LastUsedTime + GameGlobals.BringFriendToBattleInterval - SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > 0;

                int compare = xUsedGreaterT.CompareTo(yUsedGreaterT);
                if (compare != 0)
                    return compare;
                
                return y.LeaderUnit.Exp.CompareTo(x.LeaderUnit.Exp);
            }
        );


    }

    /// <summary>
    /// On failure, the overlay is sent to the main menu. On success, the static Setup is rewritten
    /// for the new run before the scene loads: a new seed and instance id, the active team plus the
    /// ally's leader as the last unit, every unit owned by player 0 of team 1, no team 2, and zero
    /// bonus multipliers.
    /// </summary>
    private void HandleOnStartSinglePlayerGameComplete(bool success, UserDataService.StartGameReturnData returnData)
    {
        if (success == false)
        {
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "MainMenuScene";
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = true;
        }
        else
        {
            Setup.RandomSeed = returnData.RandomSeed;

            List<UserUnitData> team = new List<UserUnitData>(5);
            team.AddRange(SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex));
            if (_sortedAllyList.Count > 0)
            {
                team.Add(_sortedAllyList[0].LeaderUnit);
                
                Setup.FriendBrought = _sortedAllyList[0];
                // The ally counts as a stranger unless, while looping over a non-empty active
                // friend list, its LastLoginTime is negative or its MongoId equals an active
                // friend's.
                Setup.IsFriendBroughtStranger = true;

                for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count; i++)
                {
                    if (_sortedAllyList[0].LastLoginTime < 0 || SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active[i].MongoId.Equals(_sortedAllyList[0].MongoId, StringComparison.Ordinal))
                    {
                        Setup.IsFriendBroughtStranger = false;
                        break;
                    }
                }
            }

            Setup.Team1StartingUnits = team.ToArray();
            Setup.TeamIdx = 1;
            Setup.PlayerIdx = 0;
            // A new int array is all zeros, so player 0 owns every slot.
            Setup.Team1UnitsPlayerIdx = new int[Setup.Team1StartingUnits.Length];
            Setup.Team2StartingUnits = null;
            Setup.GameInstanceId = returnData.GameInstanceId;
            Setup.AtkBonusMultiplier = 0f;
            Setup.HpBonusMultiplier = 0f;
            // Cleared so the next scene's Start builds fresh teams instead of loading a save.
            IsLoadingSavedGame = false;
            tk2dUIAudioManager.Instance.FadeBgm(1f);

            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = true;
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowPause = false;
        }
    }

    /// <summary>
    /// Checks the local player's team for stats above fixed limits: attack, speed or recovery (base
    /// or total) above 1000, or UHp above 10000. The local team is team 1 in Story, Coop and Arena
    /// and in a Duel played as team 1, and team 2 in a Duel played as team 2. The first unit over a
    /// limit sets Setup.Check, calls UserDataService.Rainbow and ends the check.
    /// </summary>
    private void Test()
    {
        if (Setup.GameMode == GameModeEnum.Story || Setup.GameMode == GameModeEnum.Coop || Setup.GameMode == GameModeEnum.Arena || (Setup.GameMode == GameModeEnum.Duel && Setup.TeamIdx == 1))
        {
            if (_team1PlayerUnits != null)
            {
                for (int i = 0; i < _team1PlayerUnits.Count; i++)
                {
                    if (_team1PlayerUnits[i] == null)
                        continue;

                    if (_team1PlayerUnits[i].UAtk > 1000 || _team1PlayerUnits[i].TotAtk > 1000)
                    {
                        Setup.Check = true;
                        SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(ObscuredUnitChange.atk);
                        return;
                    }
                    if (_team1PlayerUnits[i].UHp > 10000)
                    {
                        Setup.Check = true;
                        SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(ObscuredUnitChange.atk);
                        return;
                    }
                    if (_team1PlayerUnits[i].USpd > 1000 || _team1PlayerUnits[i].TotSpd > 1000)
                    {
                        Setup.Check = true;
                        SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(ObscuredUnitChange.atk);
                        return;
                    }
                    if (_team1PlayerUnits[i].URec > 1000 || _team1PlayerUnits[i].TotRec > 1000)
                    {
                        Setup.Check = true;
                        SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(ObscuredUnitChange.atk);
                        return;
                    }
                }
            }
        }
        else if (Setup.GameMode == GameModeEnum.Duel && Setup.TeamIdx == 2)
        {
            if (_team2PlayerUnits != null)
            {
                for (int i = 0; i < _team2PlayerUnits.Count; i++)
                {
                    if (_team2PlayerUnits[i] == null)
                        continue;

                    if (_team2PlayerUnits[i].UAtk > 1000 || _team2PlayerUnits[i].TotAtk > 1000)
                    {
                        Setup.Check = true;
                        SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(ObscuredUnitChange.atk);
                        return;
                    }
                    if (_team2PlayerUnits[i].UHp > 10000)
                    {
                        Setup.Check = true;
                        SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(ObscuredUnitChange.atk);
                        return;
                    }
                    if (_team2PlayerUnits[i].USpd > 1000 || _team2PlayerUnits[i].TotSpd > 1000)
                    {
                        Setup.Check = true;
                        SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(ObscuredUnitChange.atk);
                        return;
                    }
                    if (_team2PlayerUnits[i].URec > 1000 || _team2PlayerUnits[i].TotRec > 1000)
                    {
                        Setup.Check = true;
                        SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(ObscuredUnitChange.atk);
                        return;
                    }
                }
            }
        }
    }

    private void CheckArenaResult()
    {
        if (_team1CurHp <= 0)
        {
            return;
        }

        int team1MetaScore = 0;
        for (int i = 0; i < _team1PlayerUnits.Count; i++)
        {
            if (_team1PlayerUnits[i] == null)
                continue;

            var userUnitData = _team1PlayerUnits[i].AssignedUserUnitData;
            var unitData = _team1PlayerUnits[i].AssignedUnitData;
            int curLvl = userUnitData.CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
            team1MetaScore += Mathf.RoundToInt(curLvl * unitData.Rarity / 2f) + unitData.Rarity * 10;
        }

        int team2MetaScore = 0;
        for (int i = 0; i < _team2PlayerUnits.Count; i++)
        {
            if (_team2PlayerUnits[i] == null)
                continue;

            var userUnitData = _team2PlayerUnits[i].AssignedUserUnitData;
            var unitData = _team2PlayerUnits[i].AssignedUnitData;
            int curLvl = userUnitData.CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
            team2MetaScore += Mathf.RoundToInt(curLvl * unitData.Rarity / 2f) + unitData.Rarity * 10;
        }

        if (team1MetaScore / (float)team2MetaScore < 0.75f)
        {
            Hashtable hashtable = new Hashtable();
            hashtable["Type"] = "Arena Meta Diff";
            hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
            hashtable["Name"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name;
            hashtable["GameId"] = Setup.GameInstanceId;
            hashtable["Turns"] = _turnNumber;
            for (int i = 0; i < _team1PlayerUnits.Count; i++)
            {
                if (_team1PlayerUnits[i] == null)
                    continue;

                string unit = "Unit" + i;
                hashtable.Add(unit + "Atk", _team1PlayerUnits[i].UAtk);
                hashtable.Add(unit + "TAtk", _team1PlayerUnits[i].TotAtk);
                hashtable.Add(unit + "Spd", _team1PlayerUnits[i].USpd);
                hashtable.Add(unit + "TSpd", _team1PlayerUnits[i].TotSpd);
                hashtable.Add(unit + "Rec", _team1PlayerUnits[i].URec);
                hashtable.Add(unit + "TRec", _team1PlayerUnits[i].TotRec);
                
                hashtable.Add(unit + "Hp", _team1PlayerUnits[i].UHp);
                hashtable.Add(unit + "THp", _team1PlayerUnits[i].TotHp);
            }
            SolvaraMonoSingleton<GeneralService>.Instance.SendLogMisc(hashtable);
        }
    }
    #endregion
}
