/// <summary>
/// The healing wave that also restores Machine units, which ordinary healing cannot (UnitEntity lets a
/// RepairSS heal a Machine).
/// </summary>
public class RepairSS : HealingWaveSS {

    public override string GetDescription(int skillLvl, bool creepVersion = false) {
        return "Repair each teammate, Machines included, for " + (BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC.";
    }
}
