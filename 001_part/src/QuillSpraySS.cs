/*
 * Special skill that fires the caster's support skill several times in a row. It adds bonus damage
 * to those shots based on how many blessings of one attribute the unit has. The coroutine hooks
 * the support skill's projectile-spawn event and activates it a level-dependent number of times,
 * spread over ActivationInterval. It then waits until both its own tracked projectiles and the
 * support skill are idle before unhooking and restoring input. Each spawned projectile is kept in
 * _curEntities and gets a damage hook, which is removed again when that projectile cleans up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
/// <summary>
/// Special Skill for unit "Walter".
/// </summary>
public class QuillSpraySS : SpecialSkillBase
{
    public AttributeEnum AttributeType;    
    /// <summary>
    /// This holds one activation count per skill level, indexed by level minus one.
    /// </summary>
    public int[] ActivateTotalNumOfTimes;
    public float ActivationInterval = 0.5f;
    public int DamagePerBlessing = 10;

    private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();
    
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // Levels beyond the array reuse its last entry, and level 0 or below uses the first entry.
        return "Triggers this unit's support skill " + ActivateTotalNumOfTimes[Mathf.Clamp(skillLvl - 1, 0, ActivateTotalNumOfTimes.Length - 1)] + " times. +" + DamagePerBlessing + " damage per " + AttributeType.ToString().ToUpper() + " blessing.";
    }

    public override bool IsActive
    {
        get
        {
            // Reading this property has a side effect. Once no tracked projectile is active the
            // list is emptied, so finished entries never keep the skill busy.
            for (int i = 0; i < _curEntities.Count; ++i)
            {
                if (_curEntities[i].gameObject.activeSelf)
                    return true;
            }

            _curEntities.Clear();
            return false;
        }
    }   
    
    public override void Activate()
    {
        base.Activate();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateBumpSkillCoroutine());
    }

    private IEnumerator ActivateBumpSkillCoroutine()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        // Only this unit type has the support skill. For any other unit the skill ends at once and
        // input comes back.
        WanJiaQiu unit = _unitEntity as WanJiaQiu;
        if (unit == null)
        {
            Deactivate();
            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
            yield break;
        }

        // This spreads the activations evenly over ActivationInterval: 5 activations over 0.5 s
        // give 0.125 s between them. A count of 1 gives an infinite interval, which is never used
        // because the wait only runs for i > 0.
        float skillInterval = ActivationInterval / (ActivateTotalNumOfTimes[Mathf.Clamp(_skillLvl - 1, 0, ActivateTotalNumOfTimes.Length - 1)] - 1);
        // The hook is attached before the first activation so that no projectile it spawns is
        // missed.
        unit.FSSkill.OnInitialiseFSProjectile += HandleOnInitialiseFSProjectile;

        for (int i = 0; i < ActivateTotalNumOfTimes[Mathf.Clamp(_skillLvl - 1, 0, ActivateTotalNumOfTimes.Length - 1)]; ++i)
        {
            if (i > 0)
            {
                float t = 0;
                while (t <= skillInterval)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }

            unit.FSSkill.Activate();            
        }

        // The support skill spawns its projectiles in its own later fixed steps, so its own busy
        // time is waited on too before unhooking and restoring input.
        yield return null;

        // Both checks are needed. _curEntities fills only as the support skill spawns projectiles,
        // so this skill alone could look idle too early.
        while (this.IsActive || unit.FSSkill.IsActive)
        {
            yield return null;
        }

        unit.FSSkill.OnInitialiseFSProjectile -= HandleOnInitialiseFSProjectile;
        Deactivate();
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }

    private void HandleOnInitialiseFSProjectile(FriendshipSkillEntity fsEntity)
    {
        _curEntities.Add(fsEntity);
        
        fsEntity.BeforeFSDamageTarget += HandleBeforeFSDamageTarget;
        fsEntity.OnCleanUp += HandleEntityCleanUp;
    }

    private void HandleBeforeFSDamageTarget(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
    {
        // Three ATK blessings with a DamagePerBlessing of 10 add 30 damage to each hit.
        dmgObj.AdditionalDmg += CalculateNumOfBlessing() * DamagePerBlessing;
    }

    private void HandleEntityCleanUp(FriendshipSkillEntity fsEntity)
    {
        // The entity stays in _curEntities until IsActive finds every entry inactive and clears
        // the list.
        fsEntity.BeforeFSDamageTarget -= HandleBeforeFSDamageTarget;
        fsEntity.OnCleanUp -= HandleEntityCleanUp;
    }

    /// <summary>
    /// This is only reached through hooks attached after the coroutine's type check passed.
    /// Attribute types without a case add no damage.
    /// </summary>
    private int CalculateNumOfBlessing()
    {
        switch (AttributeType)
        {
            case AttributeEnum.ATK:
                return (_unitEntity as WanJiaQiu).AssignedUserUnitData.AtkBless;            
            case AttributeEnum.HP:
                return (_unitEntity as WanJiaQiu).AssignedUserUnitData.HpBless;            
            case AttributeEnum.REC:
                return (_unitEntity as WanJiaQiu).AssignedUserUnitData.RecBless;            
            case AttributeEnum.SPD:
                return (_unitEntity as WanJiaQiu).AssignedUserUnitData.SpdBless;            
        }

        return 0;
    }
}
