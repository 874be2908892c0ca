/*
 * At the end of each of the owner's turns, while it is alive, picks a teammate starting from a
 * random index, strips its negative statuses with a floating toast for each, and heals it. The
 * heal is a level-scaled fraction of the owner's total HP or REC, depending on which single
 * modifier Modifiers equals; any other value yields a heal of zero.
 */
using UnityEngine;

public class CleansePS : PassiveSkillBase
{
    [BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;
    public float PercentToHeal;
    public float PercentGain; 

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Removes all negative status from a random ally and heals it for " +
            (PercentToHeal + PercentGain * (skillLvl - 1)).ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE) +
            " of this unit's " + ModifierTypeHelper.ToString(Modifiers) + " every turn.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        unitEntity.AfterTurnEnds += (UnitEntity a) =>
        {
            // A dead owner neither cleanses nor heals.
            if (_unitEntity.CurHp <= 0)
                return;

            int healAmount = 0;
            // This is an exact equality test, so a mask combining HP and REC matches neither
            // branch and heals 0.
            if (Modifiers == ModifierTypeEnum.HP)
            {
                // Example: TotHp 2000 with PercentToHeal 0.1 and gain 0.02 at level 3 gives 2000 *
                // 0.14 = 280 after flooring.
                healAmount = Mathf.FloorToInt(unitEntity.TotHp * (PercentToHeal + PercentGain * (skillLvl - 1)));
            }
            else if (Modifiers == ModifierTypeEnum.REC)
            {
                healAmount = Mathf.FloorToInt(unitEntity.TotRec * (PercentToHeal + PercentGain * (skillLvl - 1)));
            }
            UnitEntity[] teammates = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);
            UnitEntity randomTeammate = null;
            // The random start plus a wraparound scan lets any index come first while still
            // finding a live teammate if one exists. For length 4 and idx 2 the order is 2, 3, 0,
            // 1. An empty team skips the loop and leaves no target.
            int idx = UnityRandom.Instance.Range(0, teammates.Length);
            for (int i = 0; i < teammates.Length; i++)
            {
                int checkedIdx = (idx + i) % teammates.Length;
                if (teammates[checkedIdx] != null && teammates[checkedIdx].transform != null)
                {
                    randomTeammate = teammates[checkedIdx];
                    break;
                }
            }
            if (randomTeammate != null)
            // Cleanse random team mate
            {
                // Iterates backwards because Remove shrinks the list; a forward loop would skip
                // the entry after each removal.
                for (int i = randomTeammate.StatusControl.Statuses.Count - 1; i >= 0; i--)
                {
                    if (randomTeammate.StatusControl.Statuses[i] != null
                      && randomTeammate.StatusControl.Statuses[i].Name != null
                      && randomTeammate.StatusControl.Statuses[i].BuffType == StatusData.BuffTypeEnum.Negative)
                    {
                        var pos = randomTeammate.transform.position;
                        // Offsets each toast by up to 60 units in x and y so several removals do
                        // not overlap. This uses UnityEngine.Random, not the UnityRandom instance
                        // used for the teammate pick.
                        pos.x += Random.Range(-60f, 60f);
                        pos.y += Random.Range(-60f, 60f);
                        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(pos, "-" + randomTeammate.StatusControl.Statuses[i].ShortForm, SolvaraColor.Green, SolvaraColor.Green, 0.8f);
                        randomTeammate.StatusControl.Remove(randomTeammate.StatusControl.Statuses[i]);
                    }
                }
                // Heals even when no negative status was found, as long as a teammate was picked.
                randomTeammate.RecoverHealth(unitEntity, this, healAmount);
            }
        };
    }
}
