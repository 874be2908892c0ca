/*
 * Gives this unit's support-skill projectiles a chance to put a damage-reduction debuff on the
 * enemies they hit. The debuff lowers reduction by DamageReductionPercent for NumTurns turns. Init
 * finds the unit's support skills, one on a WanJiaQiu and otherwise all FSSkills of a CreepUnit.
 * It hooks each new projectile so ChanceToWeakenDef runs before the projectile deals damage.
 * EntityCleanUp unhooks a projectile when it is cleaned up. IsActive reports whether any tracked
 * projectile is still live.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Prefix: PS => Passive Skill
public class StingingSmogPS : PassiveSkillBase
{
    public float PercentChance = 10.0f;
    public float PercentGainPerLvl = 1.0f;
    public float DamageReductionPercent = 0.25f;
    public int NumTurns = 2;

    private UnityRandom _random;
    private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();
    private Job _removeDelegates;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Support skill hits have a " + (PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " chance to increase damage inflicted on struck enemies by " + DamageReductionPercent.ToString("#0.#%") + " for " + NumTurns + (NumTurns > 1 ? " turns." : " turn.");
    }

    public override bool IsActive
    {
        get
        {
            // The skill counts as active while any tracked projectile's GameObject is active. Once
            // none are, the list is cleared, so this getter also prunes finished projectiles.
            for (int i = 0; i < _curEntities.Count; ++i)
            {
                if (_curEntities[i].gameObject.activeSelf)
                {
                    return true;
                }
            }

            _curEntities.Clear();
            return false;
        }
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        WanJiaQiu wanjiaqiu = unitEntity as WanJiaQiu;
        if (wanjiaqiu != null)
        {
            // Each new projectile is tracked and hooked before it can deal damage.
            wanjiaqiu.FSSkill.OnInitialiseFSProjectile +=
                (FriendshipSkillEntity obj) =>
                {
                    _curEntities.Add(obj);
                    obj.BeforeFSDamageTarget += ChanceToWeakenDef;
                    obj.OnCleanUp += EntityCleanUp;
                };
        }
        else
        {
            CreepUnit creepUnit = unitEntity as CreepUnit;
            for (int i = 0; i < creepUnit.FSSkills.Length; ++i)
            {
                creepUnit.FSSkills[i].OnInitialiseFSProjectile +=
                    (FriendshipSkillEntity obj) =>
                    {
                        _curEntities.Add(obj);
                        obj.BeforeFSDamageTarget += ChanceToWeakenDef;
                        obj.OnCleanUp += EntityCleanUp;
                    };
            }
        }
    }

    private void ChanceToWeakenDef(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
    {
        if (dmgObj.Target == null)
        {
            return;
        }

        // The check returns when the chance is below the roll. For example, a 0.12 chance and a
        // roll of 0.3 does nothing, while a roll of 0.1 applies the debuff.
        if (PercentChance + PercentGainPerLvl * (_skillLvl - 1) < _random.Range(0.0f, 1.0f))
        {
            return;
        }

        // The lookup matches both this skill's name and this caster. Each caster's debuff is
        // refreshed in place rather than stacked.
        DefenseBoostStatus status = dmgObj.Target.StatusControl.Find<DefenseBoostStatus>(name, _unitEntity);
        if (status == null)
        {
            status = new DefenseBoostStatus();
            status.Name = name;
            // A negative added value lowers the target's damage reduction, so the target takes
            // more damage.
            status.AddedDmgReductionMult = -DamageReductionPercent;
            status.Duration = NumTurns;
            dmgObj.Target.StatusControl.Add(status, _unitEntity);

            // The "SMOG" toast appears only when the debuff is first applied, not when it is
            // refreshed.
            UIToastController.Instance.CreateTextToast(dmgObj.WorldPos, "SMOG", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
        }
        else
        {
            // A refresh resets the value and restarts the full NumTurns duration.
            status.ResetValue(-DamageReductionPercent);
            status.Duration = NumTurns;
            status.Remaining = status.Duration;
        }
    }

    private void EntityCleanUp(FriendshipSkillEntity fsEntity)
    {
        // Only the handlers are removed here. The IsActive getter prunes the list.
        fsEntity.BeforeFSDamageTarget -= ChanceToWeakenDef;
        fsEntity.OnCleanUp -= EntityCleanUp;
    }
}
