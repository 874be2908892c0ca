/*
 * On each outgoing hit, rolls a seeded chance to add a fixed share of the hit's original damage
 * and shows a toast. Init seeds the generator from the unit index plus the game seed, and the
 * BeforeDamageTarget handler does the roll and adds the bonus.
 */
using UnityEngine;

public class DeadlyPS : PassiveSkillBase {
    public float PercentChance = 0.2f;
    public float ChanceGain = 0.03f;
    public float AdditionalDamagePercent = 0.2f;

    UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return (PercentChance + ChanceGain * (skillLvl - 1)).ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE) +
            " chance for unit to deal " + AdditionalDamagePercent.ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE) + " more damage when attacking.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        unitEntity.BeforeDamageTarget += (DamageObject obj) => {
            // Compares a 0 to 1 roll with the chance, so the value is a fraction.
            if (_random.Range(0f, 1f) < PercentChance + ChanceGain * (skillLvl - 1))
            {
                 // With the default 0.2 bonus, OriginalDmg 150 adds 30. Only the chance grows with
                 // level; the bonus share stays fixed.
                 obj.AdditionalDmg += Utility.FloatToInt(AdditionalDamagePercent * obj.OriginalDmg);
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, "DEADLY",
                    SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem],
                    SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
            }
        };
    }
}
