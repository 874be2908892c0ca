/*
 * While the team's health ratio is below a level-scaled threshold, damage from each teammate is
 * increased. Init adds a BeforeDamageTarget handler to every non-null unit on the team at that
 * moment. A unit that joins later gets no handler.
 */
using UnityEngine;

// Prefix: PS => Passive Skill
public class ThroesOfPainPS : PassiveSkillBase
{
    public float PercentageToActivate;
    public float PercentGain;
    public float PercentAtkIncrease;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "When the team's health is under " + (PercentageToActivate + PercentGain * (skillLvl - 1)).ToString("#0.#%") +
            ", the damage of all teammates is increased by " + PercentAtkIncrease.ToString("#0.#%") + ".";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        // Units are read once at Init. Null slots are skipped.
        UnitEntity[] teams = CoreGameManager.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);
        for (int i = 0; i < teams.Length; ++i)
        {
            if (teams[i] == null)
            {
                continue;
            }

            // Team 1 and team 2 each check their own HP totals. Any other TeamIndex adds no
            // handlers.
            if (unitEntity.TeamIndex == 1)
            {
                teams[i].BeforeDamageTarget +=
                    (DamageObject obj) =>
                    {
                        // The threshold is PercentageToActivate + PercentGain*(skillLvl-1). For
                        // example, 0.3 + 0.05*2 gives 0.4 at level 3, and 350/1000 HP = 0.35
                        // triggers it. The 1.0f multiplier turns the check into float division.
                        if (CoreGameManager.Instance.Team1CurHP * 1.0f / CoreGameManager.Instance.Team1MaxHP < PercentageToActivate + PercentGain * (skillLvl - 1))
                        {
                            // The bonus is based on OriginalDmg and is added to AdditionalDmg, so
                            // it adds to other AdditionalDmg bonuses. With a 0.2 increase, 100
                            // base damage adds FloatToInt(20).
                            obj.AdditionalDmg += Utility.FloatToInt(obj.OriginalDmg * PercentAtkIncrease);
                            UIToastController.Instance.CreateTextToast(obj.WorldPos, "PANIC ATTACK", SolvaraColor.ElementColor1[(int)obj.Originator.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)obj.Originator.AssignedUnitData.Elem], 0.7f);
                        }
                    };
            }
            else if (unitEntity.TeamIndex == 2)
            {
                teams[i].BeforeDamageTarget +=
                    (DamageObject obj) =>
                    {
                        if (CoreGameManager.Instance.Team2CurHP * 1.0f / CoreGameManager.Instance.Team2MaxHP < PercentageToActivate + PercentGain * (skillLvl - 1))
                        {
                            obj.AdditionalDmg += Utility.FloatToInt(obj.OriginalDmg * PercentAtkIncrease);
                            UIToastController.Instance.CreateTextToast(obj.WorldPos, "PANIC ATTACK", SolvaraColor.ElementColor1[(int)obj.Originator.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)obj.Originator.AssignedUnitData.Elem], 0.7f);
                        }
                    };
            }
        }
    }
}
