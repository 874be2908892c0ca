/*
 * Gives a non-player unit a growing stat bonus each time a unit on its team leaves the game. Init
 * subscribes one HandleOnDeath handler to each current teammate, and through the
 * creep-instantiation event to creeps spawned later. Each call bumps a shared counter, unhooks
 * itself from that unit and reapplies one status whose value is the counter times the per-level
 * percent. When the owner itself is removed, the spawn subscription is dropped instead of updating
 * stats.
 */
using UnityEngine;

public class BoostPercentStatsOnTeammateKilledPS : PassiveSkillBase
{
    [BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;
    public float BasePercentBonus = 0.1f;
    public float PercentGainPerLvl = 0.1f;

    /// <summary>
    /// Counts every removal seen, including the owner's own; reset to zero in Init.
    /// </summary>
    int _numOfTeammatesKilled;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Strengthen unit's " + ModifierTypeHelper.ToString(Modifiers) + " by " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE) + " for each teammate killed.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _numOfTeammatesKilled = 0;
        // Player units only get an error log and no subscriptions, so the passive has no effect
        // for them.
        WanJiaQiu userUnit = unitEntity as WanJiaQiu;
        if (userUnit != null)
        {
            Debug.LogError("BoostPercentStatsOnTeammateKilledPS is creep only passive");
            return;
        }

        UnitEntity[] teammates = CoreGameManager.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);
        for (int i = 0; i < teammates.Length; i++)
        {
            if (teammates[i] == null)
                continue;
            // If the owner is in this list, its own removal reaches HandleOnDeath and ends the
            // spawn subscription there.
            teammates[i].OnRemoveFromGame += HandleOnDeath;
        }
        CoreGameManager.Instance.InstantiateCreepWhileGameInProgress += HandleNewCreepsInstantiated;
    }
    private void HandleNewCreepsInstantiated(CreepUnit[] creepUnits)
    {
        for (int i = 0; i < creepUnits.Length; i++)
        {
            if (creepUnits[i] == null)
                continue;
            creepUnits[i].OnRemoveFromGame += HandleOnDeath;
        }
    }

    private void HandleOnDeath(UnitEntity unit)
    {
        _numOfTeammatesKilled++;
        // Unhooking here means a unit that raises the event again is not counted twice.
        unit.OnRemoveFromGame -= HandleOnDeath;
        if (unit == _unitEntity)
        {
            CoreGameManager.Instance.InstantiateCreepWhileGameInProgress -= HandleNewCreepsInstantiated;
            return;
        }
        // Update Stat
        if (_unitEntity != null)
        {
            // Example with the defaults 0.1 and 0.1 at level 3: each kill is worth 0.1 + 0.1 * 2 =
            // 0.3, so after two kills the value passed is 0.6, with duration -1.
            ModifierTypeHelper.SetStatusOnTarget(_unitEntity, Modifiers, _unitEntity, this.name, _numOfTeammatesKilled * (BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)), -1);
            if (_unitEntity.transform != null)
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, "VENGEFUL",
                    SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem],
                    SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
        }

    }
}
