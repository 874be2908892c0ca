/*
 * Wraps the special skill named in the unit's data so that it can run as an FS skill. Init loads
 * and instantiates that skill, initialises it with the same unit and level, and copies its name.
 * GetDescription forwards to it, and Activate triggers its aura and then its activation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreepSkillFS : FriendshipSkillBase
{
    SpecialSkillBase _creepSS;
    bool _isActive = false;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return _creepSS.GetDescription(skillLvl, creepVersion);
    }

    public override bool IsActive
    {
        get
        {
            return _isActive;
        }
    }

    public override void Activate()
    {
        _isActive = true;
        base.Activate();
        _creepSS.ActivateAura();
        _creepSS.Activate();

        // For safety always deactivate
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(WaitAndDeactivateCoroutine());
    }

    IEnumerator WaitAndDeactivateCoroutine()
    {
        float timePassed = 0f;
        // Waits until the wrapped skill reports inactive or 10 s of fixed steps pass, then calls
        // Deactivate if the skill is still active. This keeps IsActive from staying true beyond
        // that limit.
        while(_creepSS.IsActive && timePassed < 10f)
        {
            yield return null;
            timePassed += Time.fixedDeltaTime;
        }

        if(_creepSS.IsActive) 
            _creepSS.Deactivate();
        _isActive = false;
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        Object newSkill = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.ss, _unitEntity.AssignedUnitData.SS);

        if (newSkill != null)
        {
            _creepSS = Instantiate(newSkill) as SpecialSkillBase;

            if (ActivateSkillSfx != null)
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);

            _creepSS.Init(_unitEntity, _skillLvl);

            _creepSS.name = newSkill.name;

            name = _creepSS.name;
        }
    }
}
