/*
 * After each strike hit, rolls a seeded chance to deal a second strike on the same target. The
 * owner builds the extra damage object with multiplier 1 and strike type at the original hit
 * position. It is then applied directly with TakeDamage, and a toast marks it.
 */
using UnityEngine;

public class DoubleStrikePS : PassiveSkillBase 
{
    public float PercentChance = 20;
    public float ChanceGain = 3;

    UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return (PercentChance + (ChanceGain) * (skillLvl - 1)).ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE)
           + " chance of landing a successive hit when striking an enemy.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
        unitEntity.AfterStrikeHit += (DamageObject obj) => {
            // The roll is in [0,1), so a chance of 0.2 plus 0.03 per level above one gives 26% at
            // level 3.
            if (_random.Range(0f, 1f) < PercentChance + ChanceGain * (skillLvl - 1))
            {
                DamageObject dmgObj = unitEntity.CreateDamageObj(obj.Target, obj.WorldPos, 1f, DamageType.Strike);
                obj.Target.TakeDamage(dmgObj);
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "DOUBLE STRIKE",
                    SolvaraColor.Red, SolvaraColor.Red, 0.75f);
            }
        
        };
    }
}
