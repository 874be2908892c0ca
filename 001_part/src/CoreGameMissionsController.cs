using UnityEngine;

/// <summary>
/// Collects what the battle's players do toward missions while the battle runs.
/// </summary>
public class CoreGameMissionsController : SolvaraMonoSingleton<CoreGameMissionsController>
{
    private int _ssActivations;

    /// <summary>
    /// Counts the special skills the local player's team fires in this battle.
    /// </summary>
    public void ReportActivateSS(WanJiaQiu unit)
    {
        if (unit.TeamIndex != CoreGameManager.Setup.TeamIdx)
            return;

        _ssActivations++;
        if (Debug.isDebugBuild)
            Debug.Log("Special skill " + unit.AssignedUnitData.SS + " activated, " + _ssActivations + " this battle");
    }
}
