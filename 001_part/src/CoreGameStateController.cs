using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Writes the running battle into the save file, so it can be resumed after the app closes and
/// sent to the other players of an online battle.
/// </summary>
public class CoreGameStateController : SolvaraMonoSingleton<CoreGameStateController>
{
    /// <summary>
    /// Takes a snapshot of the manager's state and stores it as the save game. The resume count
    /// carries over from the save it replaces, so a resumed battle is not offered again.
    /// </summary>
    public void SaveGameState()
    {
        CoreGameManager manager = SolvaraMonoSingleton<CoreGameManager>.Instance;
        SaveGameState previousState = SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame;

        SaveGameState state = new SaveGameState();
        state.Setup = CoreGameManager.Setup;
        state.Earnings = CoreGameManager.Earnings;
        state.WaveNum = manager.WaveNumber;
        state.TurnNum = manager.TurnNumber;
        state.ActiveTeamIdx = manager.CurActiveTeamIdx;
        state.Team1ActiveUnitIdx = manager.ActiveTeam1Idx;
        state.Team2ActiveUnitIdx = manager.ActiveTeam2Idx;
        state.Team1CurHp = manager.Team1CurHP;
        state.Team1MaxHp = manager.Team1MaxHP;
        state.Team2CurHp = manager.Team2CurHP;
        state.Team2MaxHp = manager.Team2MaxHP;
        state.ResumeCount = previousState != null ? previousState.ResumeCount : 0;

        // Creeps that are not part of the wave data (summoned mid-wave) keep their own data.
        CreepUnitData[] waveCreeps = manager.WaveNumber >= 0 && state.Setup.StageData != null && manager.WaveNumber < state.Setup.StageData.CreepWaves.Length ? state.Setup.StageData.CreepWaves[manager.WaveNumber].Creeps : null;
        state.CreepUnitsSaveState = new CreepUnitSaveState[manager.CreepUnits.Count];
        for (int i = 0; i < manager.CreepUnits.Count; i++)
        {
            CreepUnit creep = manager.CreepUnits[i];
            if (creep == null)
                continue;

            CreepUnitSaveState creepState = new CreepUnitSaveState();
            creepState.PosX = creep.transform.localPosition.x;
            creepState.PosY = creep.transform.localPosition.y;
            creepState.CurHp = creep.CurHp;
            creepState.AttackCds = (int[])creep.AttackSkillsCooldown.Clone();
            creepState.StatusControl = CopyStatusControl(creep.StatusControl);
            if (waveCreeps == null || i >= waveCreeps.Length || waveCreeps[i] != creep.AssignedCreepUnitData)
                creepState.CreepData = creep.AssignedCreepUnitData;
            state.CreepUnitsSaveState[i] = creepState;
        }

        state.Team1PlayerUnitsState = SaveUserUnits(manager.Team1PlayerUnits);
        state.Team2PlayerUnitsState = manager.Team2PlayerUnits.Count > 0 ? SaveUserUnits(manager.Team2PlayerUnits) : null;

        List<DepositsSaveState> deposits = new List<DepositsSaveState>(manager.Deposits.Count);
        for (int i = 0; i < manager.Deposits.Count; i++)
        {
            if (manager.Deposits[i] == null)
                continue;

            DepositsSaveState depositState = new DepositsSaveState();
            depositState.DepositName = manager.Deposits[i].name;
            depositState.RemainingDuration = manager.Deposits[i].Remaining;
            depositState.Position = manager.Deposits[i].transform.localPosition;
            deposits.Add(depositState);
        }
        state.DepositsSaveState = deposits.ToArray();

        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = state;
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
    }

    private UserUnitSaveState[] SaveUserUnits(List<WanJiaQiu> units)
    {
        UserUnitSaveState[] states = new UserUnitSaveState[units.Count];
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i] == null)
                continue;

            states[i] = new UserUnitSaveState();
            states[i].Position = units[i].transform.localPosition;
            states[i].SSCd = units[i].SpecialSkillTurnsBeforeUsable;
            states[i].StatusControl = CopyStatusControl(units[i].StatusControl);
        }
        return states;
    }

    /// <summary>
    /// The snapshot holds copies, not the live statuses: a status belongs to one unit, and a load
    /// puts the saved ones back on the units.
    /// </summary>
    private static StatusController CopyStatusControl(StatusController statusControl)
    {
        JsonSerializerSettings settings = new JsonSerializerSettings();
        settings.TypeNameHandling = TypeNameHandling.Auto;
        return JsonConvert.DeserializeObject<StatusController>(JsonConvert.SerializeObject(statusControl, settings), settings);
    }
}
