/*
 * Gives a player unit a seeded chance to fire its support skill again after each strike hit. Init
 * builds a per-unit generator from the unit index plus the game seed, so the rolls repeat for the
 * same setup. Only WanJiaQiu owners get the AfterStrikeHit handler.
 */
using UnityEngine;

public class CriticalMassPS : PassiveSkillBase
{
    public float PercentageChance;
    public float ChanceGain;

    UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "This unit's support skill has a " + (PercentageChance + ChanceGain * (skillLvl - 1)).ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE) +
            " chance of activating after a strike attack.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
        WanJiaQiu userUnit = unitEntity as WanJiaQiu;
        if (userUnit == null)
        {
            return;
        }
        userUnit.AfterStrikeHit += (DamageObject a) => {
            // The roll is in [0,1) and is compared with the level-scaled chance. For example, 0.1
            // plus 0.02 at level 3 gives a 14% chance.
            if (_random.Range(0f, 1f) < PercentageChance + ChanceGain * (skillLvl - 1))
            {
                userUnit.IsFriendshipSkillActivated = false;
                userUnit.ActivateFriendSkill(_unitEntity);
                // The toast appears at the owner's position, not at the hit.
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(unitEntity.transform.position, "CRITICAL MASS",
                SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem],
                SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
            }
        };

    }
}
