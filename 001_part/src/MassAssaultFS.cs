/*
 * Makes every other unit on the caster's team fire one attack, and works only when the caster is a
 * creep. Activate sets the active flag that IsActive reports and schedules an enumerator on the
 * fixed-update controller. That enumerator disables user input and waits about a second. It then
 * waits until no other teammate reports IsActive and triggers each other teammate's attack skill
 * that has the lowest cooldown value. Last, it shows a toast over the caster, restores input and
 * clears the flag.
 */
using System.Collections;
using UnityEngine;

public class MassAssaultFS : FriendshipSkillBase
{
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "All teammates (excluding self) will activate their next attack.";
    }

    bool _isActive;

    public override bool IsActive { get { return _isActive; } }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
    }

    public override void Activate()
    {
        // A non-creep caster logs an error and returns before the flag is set, so IsActive stays
        // false and nothing is scheduled.
        CreepUnit creepUnit = _unitEntity as CreepUnit;
        if (!creepUnit)
        {
            Debug.LogError("Mass Assault is a creep only skill");
            return;
        }
        creepUnit.OverrideSpeechBubbleSpriteName = "SpeechBubbleSword";
        _isActive = true;
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    IEnumerator ActivateEnumerator()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        UnitEntity[] teamUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);

        float t = 0f;
        // Adds Time.fixedDeltaTime on each resumption, so with one resumption per fixed step this
        // waits just over one second.
        while (t <= 1f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        //Wait for other teammates to finish their turn
        bool active = true;
        // Re-scans every frame until a full pass finds no other teammate active. The caster is
        // excluded because it is the unit running this skill.
        while (active)
        {
            active = false;
            for (int i = 0; i < teamUnits.Length; i++)
            {
                if (teamUnits[i] != null && teamUnits[i] != _unitEntity && teamUnits[i].IsActive)
                {
                    active = true;
                    break;
                }
            }
            yield return null;
        }

        for (int i = 0; i < teamUnits.Length; i++)
        {
            if (teamUnits[i] != null && teamUnits[i] != _unitEntity)
            {
                CreepUnit creepUnit = teamUnits[i] as CreepUnit;
                // Picks the lowest cooldown value. Ties keep the earlier index because the
                // comparison is strict, e.g. cooldowns [3, 1, 1] give index 1.
                int bestAtkSkillIndx = 0;
                int bestAtkSkillCooldown = creepUnit.AttackSkillsCooldown[bestAtkSkillIndx];
                
                for (int j = 1; j < creepUnit.AttackSkillsCooldown.Length; j++)
                {
                    if (creepUnit.AttackSkillsCooldown[j] < bestAtkSkillCooldown)
                    {
                        bestAtkSkillIndx = j;
                        bestAtkSkillCooldown = creepUnit.AttackSkillsCooldown[j];
                    }
                }
                
                creepUnit.ExecuteCreepAtksIfAny(true, bestAtkSkillIndx);
            }
        }

        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, "MASS ASSAULT", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
        _isActive = false;
    }
}
