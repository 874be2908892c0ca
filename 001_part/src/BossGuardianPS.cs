/*
 * Grants its owner a single damage-reduction status at Init, with no later updates. The amount is
 * BasePercentBonus plus PercentGainPerLvl per level above one, so the defaults 10 and 1 at level 4
 * give 13.
 */
using UnityEngine;

public class BossGuardianPS : PassiveSkillBase
{
    public float BasePercentBonus = 10;
    public float PercentGainPerLvl = 1;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Creates a status on self that reduces " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE) + " of damage taken.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        DefenseBoostStatus status = new DefenseBoostStatus();
        status.Name = this.name;
        status.AddedDmgReductionMult = BasePercentBonus + PercentGainPerLvl * (skillLvl - 1);
        status.Duration = -1;
        unitEntity.StatusControl.Add(status, _unitEntity);
    }
}
