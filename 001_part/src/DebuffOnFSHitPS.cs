/*
 * Gives the owner's support-skill projectiles a seeded chance to put a timed stat reduction on the
 * target of their last hit. Init hooks each projectile as it is created, either from a player's
 * single FS skill or from every FS skill of a creep. Each projectile is recorded in _curEntities
 * and gets the damage and cleanup handlers, and cleanup unsubscribes both. IsActive reports true
 * while any recorded projectile object is still active, and empties the list once none are.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebuffOnFSHitPS : PassiveSkillBase
{
    [BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;

    public float PercentChance = 10;
    public float PercentGainPerLvl = 1;
    /// <summary>
    /// Passed negated to the status, e.g. -0.10 for NumTurns turns; it does not scale with level.
    /// </summary>
    public float ModifierPercent = 0.10f;
    public int NumTurns = 2;
    public bool IsDragonFS;

    /// <summary>
    /// Projectiles created by this unit's FS skills. The list is emptied by the IsActive getter,
    /// not by the cleanup handler.
    /// </summary>
    List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();

    UnityRandom _random;

    Job _removeDelegates;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // The dragon and regular versions differ only in this wording and in the SMOG toast below.
        if (IsDragonFS)
        {
            return "Breath attacks have a " + (PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE) + " chance to reduce enemies' " +
            ModifierTypeHelper.ToString(Modifiers) + " by " + ModifierPercent.ToString("0.0#%") + " for " + NumTurns + (NumTurns > 1 ? " turns." : " turn.");
        }
        return "Support skill attacks have a " + (PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE) + " chance to reduce enemies' " +
            ModifierTypeHelper.ToString(Modifiers) + " by " + ModifierPercent.ToString("0.0#%") + " for " + NumTurns + (NumTurns > 1 ? " turns." : " turn.");

    }

    public override bool IsActive
    {
        get
        {
            for (int i = 0; i < _curEntities.Count; i++)
            {
                if (_curEntities[i].gameObject.activeSelf)
                    return true;
            }
            // The list is cleared only when every recorded projectile is inactive, so reading
            // IsActive has this side effect.
            _curEntities.Clear();
            return false;
        }
    }
    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        var user = unitEntity as WanJiaQiu;
        // Player units return right after hooking their one FS skill, so the creep loop below runs
        // only for other units.
        if (user)
        {
            user.FSSkill.OnInitialiseFSProjectile += (FriendshipSkillEntity obj) =>
            {
                _curEntities.Add(obj);
                obj.AfterFSDamageTarget += ChanceToWeakenAtk;
                obj.OnCleanUp += EntityCleanUp;
            };
            return;
        }
        var creep = unitEntity as CreepUnit;
        for (int i = 0; i < creep.FSSkills.Length; i++)
        {
            creep.FSSkills[i].OnInitialiseFSProjectile += (FriendshipSkillEntity obj) =>
            {
                _curEntities.Add(obj);
                obj.AfterFSDamageTarget += ChanceToWeakenAtk;
                obj.OnCleanUp += EntityCleanUp;
            };
        }
    }
    
    void ChanceToWeakenAtk(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
    {

        // Only a projectile's last hit rolls, so a multi-hit projectile gets one roll per last hit
        // rather than one per hit.
        if (!lastHit)
            return;

        if (dmgObj.Target == null)
            return;

        // Returns when the roll exceeds the chance, so the debuff lands when roll <= chance. With
        // 0.1 plus 0.01 at level 2, that is 11%.
        if (PercentChance + PercentGainPerLvl * (_skillLvl - 1) < _random.Range(0f, 1f))
            return;

        ModifierTypeHelper.SetStatusOnTarget(dmgObj.Target, Modifiers, _unitEntity, this.name, -ModifierPercent, NumTurns);
        if(IsDragonFS)
        {
            SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "SMOG",
                    SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem],
                    SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
        }
    }

    void EntityCleanUp(FriendshipSkillEntity fsEntity)
    {
        // Removes both subscriptions added when the projectile was created, so the entity no
        // longer calls into this skill.
        fsEntity.AfterFSDamageTarget -= ChanceToWeakenAtk;
        fsEntity.OnCleanUp -= EntityCleanUp;
    }
}
