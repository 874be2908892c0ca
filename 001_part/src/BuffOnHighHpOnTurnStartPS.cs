/*
 * Keeps a stat-boost status on the owner while its HP fraction is above a threshold, checked once
 * per turn. Init applies the boost immediately. After that, an AfterUpdateNewTurn handler compares
 * CurHp/TotHp to the level-scaled threshold and either reapplies or removes the status under this
 * skill's name.
 */
using UnityEngine;

public class BuffOnHighHpOnTurnStartPS : PassiveSkillBase
{
    [BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;
    public float PercentHpToActivate; 
    public float PercentToActivateGain;
    public float BasePercentBonus;
    public float PercentGainPerLvl;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return ModifierTypeHelper.ToString(Modifiers) + " is increased by " +
            (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE) + 
            " while its HP is above " + (PercentHpToActivate + PercentToActivateGain * (skillLvl - 1)).ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE) + ".";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        // Add boost right away, since at start HP is 100%
        ModifierTypeHelper.SetStatusOnTarget(unitEntity, Modifiers, unitEntity, this.name, (BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)), -1);
        
        unitEntity.AfterUpdateNewTurn += () =>
        {
            if (unitEntity == null)
                return;
            // Both values are cast to float so the ratio is fractional. With PercentHpToActivate
            // 0.5 and gain 0.05 at level 3, the threshold is 0.6: 700/1000 keeps the boost, while
            // exactly 600/1000 removes it, since the test is strictly greater.
            if (((float)unitEntity.CurHp / (float)unitEntity.TotHp) > PercentHpToActivate + PercentToActivateGain * (skillLvl - 1))
            {
                ModifierTypeHelper.SetStatusOnTarget(unitEntity, Modifiers, unitEntity, this.name, (BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)), -1);
            }
            else
            {
                // Removal keys on the same name used when setting, so the boost comes back on a
                // later turn if HP climbs over the threshold again.
                ModifierTypeHelper.RemoveStatusOnTarget(unitEntity, Modifiers, unitEntity, this.name);
            }
        };
        
    }
}
