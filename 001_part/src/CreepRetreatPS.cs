/*
 * Makes a creep escape once its HP fraction falls below a level-scaled threshold. Init hooks
 * BeforeTakingDamage for creeps only. When the check passes, the incoming damage object is zeroed,
 * the active flag is set and Escape is called. The coroutine waits until no other FS skill of the
 * creep reports active before calling Escape.
 */
using System.Collections;
using UnityEngine;

public class CreepRetreatPS : PassiveSkillBase
{
    /// <summary>
    /// Set when a retreat triggers; nothing in this class sets it back to false.
    /// </summary>
    bool _active;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Retreats when HP is low.";
    }

    public override bool IsActive { get { return _active; } }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        var creep = unitEntity as CreepUnit;
        if (creep == null)
            return;

        // Level 1 gives 0.5 and each level lowers it by 0.05, so level 4 retreats below 35% HP and
        // level 11 reaches 0.
        float percentToRetreat = 0.5f - ((float)_skillLvl - 1) * 0.05f;
        unitEntity.BeforeTakingDamage += (DamageObject obj) =>
        {
            // when received damage would activate a retreat
            if ((float)unitEntity.CurHp / (float)unitEntity.TotHp < percentToRetreat)
            {
                obj.OriginalDmg = 0;
                obj.AdditionalDmg = 0;
                _active = true;
                CreepUnit creep2 = unitEntity as CreepUnit;
                if (creep2)
                    creep2.Escape();
            }
        };
    }

    IEnumerator WaitForEscapeFixedCoroutine()
    {
        var creep = _unitEntity as CreepUnit;
        bool isReady = false;
        while (!isReady)
        {
            yield return null;
            //Add a false end condition in case of logic bugs
            if (creep == null)
                break;
            // The first active skill other than this one ends the scan and leaves isReady false,
            // so the loop waits another frame.
            for (int i = 0; i < creep.FSSkills.Length; i++)
            {
                if (creep.FSSkills[i] == this)
                    continue;
                if (creep.FSSkills[i].IsActive)
                    break;
                if (i == creep.FSSkills.Length - 1)
                {
                   isReady = true;
                }
            }
        }

        if(creep != null)
        {
            creep.Escape();
        }
    }
}
