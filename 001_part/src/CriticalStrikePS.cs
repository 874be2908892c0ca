/*
 * Adds the level-scaled chance to CriticalPctChance once at Init, on top of any value already
 * there. For example, 0.05 plus 0.01 at level 3 adds 0.07.
 */
using UnityEngine;

public class CriticalStrikePS : PassiveSkillBase
{
    public float PercentageChance;
    public float ChanceGain;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "This unit's attacks have a " + (PercentageChance + ChanceGain * (skillLvl - 1)).ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE) +
            " chance to deal a critical hit, increasing that attack's damage by 50%.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        unitEntity.StatusControl.Parameters.CriticalPctChance += PercentageChance + ChanceGain * (skillLvl - 1);
    }
}
