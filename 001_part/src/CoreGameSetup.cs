/*
 * Serializable description of one match: the mode, room and seed, the stage and difficulty, both
 * teams' starting units, the local team and player, stat multipliers, opponent details and co-op
 * names.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class CoreGameSetup {
    public GameModeEnum GameMode;
    public string RoomName;
    public int RandomSeed;

    public int WorldId;
    public int ChapterId;
    public string StageId;
    public string ChapterName;
    public int ChapterCreationTimestamp;
    public StageData StageData;
    public WorldTypeEnum WorldType;
    public int Difficulty;
    public FriendData FriendBrought;
    public bool IsFriendBroughtStranger;

    public UserUnitData[] Team1StartingUnits;
    public UserUnitData[] Team2StartingUnits;
    public int[] Team1UnitsPlayerIdx;
    public int[] Team2UnitsPlayerIdx;

    public string GameInstanceId;

    public int TeamIdx; //0 or 1
    public int PlayerIdx; //0, 1, 2 or 3

    public float HpBonusMultiplier;
    public float AtkBonusMultiplier;

    public string OpponentName;
    public int OpponentLevel;
    public int OpponentLeague;
    public int OpponentRating;

    /// <summary>
    /// Stored as an ObscuredInt, like the earnings counters.
    /// </summary>
    public ObscuredInt ReviveCount;

    public int BTStartWaveIdx;
    /// <summary>
    /// Null until values are assigned.
    /// </summary>
    public float[] BTCreepsHpLeft = null;

    /// <summary>
    /// Created with the instance, so a new setup never holds a null list.
    /// </summary>
    public List<string> CoopPlayerNames = new List<string>();

    public ObscuredBool Check;
    public ObscuredBool Check2;
}
