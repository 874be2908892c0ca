using System;

/// <summary>
/// A battle as saved at the start of each player turn: kept in the local save file to resume
/// the battle later, and sent from the host to the other players in co-op and duel.
/// </summary>
[Serializable]
public class SaveGameState {
    public CoreGameSetup Setup;
    public CoreGameEarnings? Earnings;

    public int WaveNum;
    public int TurnNum;
    public int ActiveTeamIdx;
    public int Team1ActiveUnitIdx;
    public int Team2ActiveUnitIdx;

    public int Team1CurHp;
    public int Team1MaxHp;
    public int Team2CurHp;
    public int Team2MaxHp;

    /// <summary>
    /// One entry per slot of each list; an empty slot is null.
    /// </summary>
    public CreepUnitSaveState[] CreepUnitsSaveState;
    public UserUnitSaveState[] Team1PlayerUnitsState;
    public UserUnitSaveState[] Team2PlayerUnitsState;
    public DepositsSaveState[] DepositsSaveState;

    /// <summary>
    /// How often this battle has been resumed; a battle is offered for resuming only once.
    /// </summary>
    public int ResumeCount;
}
