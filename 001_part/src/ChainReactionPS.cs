/*
 * Boosts this unit's outgoing damage once the global hit counter passes a threshold during its own
 * active turn. A BeforeDamageTarget handler adds a level-scaled share of each hit's original
 * damage and shows a toast only the first time in a turn. An AfterTurnEnds handler resets that
 * toast flag.
 */
using UnityEngine;

public class ChainReactionPS : PassiveSkillBase
{
    public float BasePercentBonus = 30;
    public float PercentGainPerLvl = 1;
    public int HitCountNeededForActivation = 10;

    /// <summary>
    /// Limits the toast to once per turn; set on the first boosted hit and cleared when the turn
    /// ends.
    /// </summary>
    bool _toastShown;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "When the combo counter reaches " + HitCountNeededForActivation + " during its turn, all damage from this unit is boosted by "
            + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE)
            + " for the rest of the turn.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _toastShown = false;
        unitEntity.BeforeDamageTarget += (DamageObject obj) => {
            // Because the test is <=, the boost starts only when HitCount is above the threshold:
            // with the default 10, it applies from a count of 11 on.
            if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnitIdx != unitEntity.UnitIdx 
                || SolvaraMonoSingleton<UIToastController>.Instance.HitCount <= HitCountNeededForActivation)
            {
                return;
            }
            if (!_toastShown)
            {
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "CHAIN REACTION",
                SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem],
                SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
                _toastShown = true;
            }
            // The factor multiplies OriginalDmg directly. With the defaults 30 and 1 at level 2
            // the factor is 31, so OriginalDmg 100 adds 3100 after FloatToInt.
            obj.AdditionalDmg += Utility.FloatToInt(obj.OriginalDmg * (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)));
        };
        unitEntity.AfterTurnEnds += (UnitEntity a) =>
        {
            _toastShown = false;
        };
    }
}
