/*
 * Gives a creep a chance to escape the fight. Activate rolls against the level-scaled chance. On
 * success it queues WaitForEscapeFixedCoroutine and keeps _active true; on failure it clears
 * _active at once. Whatever the roll, it sets this skill's own cooldown slot to 1. The escape
 * coroutine waits until none of the creep's other skills is active, then a further 0.7 seconds,
 * and then shows a toast and calls Escape. The caster is expected to be a CreepUnit.
 */
using System.Collections;
using UnityEngine;

public class ElusiveFS : FriendshipSkillBase
{
    /// <summary>
    /// Chance at skillLvl 3 with a ChanceGain of 0.1 is 0.5 + 0.1 * 2 = 0.7, shown as "70%".
    /// </summary>
    public float PercentChance = 0.5f;
    public float ChanceGain = 0.1f;
    
    private bool _active;
    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return (PercentChance + ChanceGain*(skillLvl-1)).ToString("#0.#%")+ " chance to run away. Cooldown reduces to 1 after first activation.";
    }

    #region Implementation of FriendshipSkillBase
    public override bool IsActive
    {
        get
        {
            return _active;
        }
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    }

    public override void Activate()
    {
        // A dead unit neither rolls nor changes its cooldown.
        if (_unitEntity.CurHp <= 0) return;
        _active = true;
        if (_random.Range(0f, 1f) < (PercentChance + ChanceGain*(_skillLvl-1)))
        {
            SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(WaitForEscapeFixedCoroutine());
        }
        else
        {
            _active = false;
        }
        var creep = _unitEntity as CreepUnit;
        // Finds this skill's index by reference in FSSkills and writes 1 to the matching
        // AttackSkillsCooldown slot.
        for (int i = 0; i < creep.FSSkills.Length; i++)
        {
            if (creep.FSSkills[i] == this)
            {
                creep.AttackSkillsCooldown[i] = 1;
                break;
            }
        }
    }

    private IEnumerator WaitForFixedTimeInactiveCoroutine(float time)
    {
        if (_unitEntity == null)
        {
            _active = false;
            yield break;
        }
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, _unitEntity.AssignedUnitData.Name.ToUpper(), SolvaraColor.GetElementColor1(_unitEntity.AssignedUnitData.Elem), SolvaraColor.GetElementColor2(_unitEntity.AssignedUnitData.Elem), 0.8f);
        var timer = 0f; 
        while (timer < time)
        {
            yield return null;
            timer += Time.fixedDeltaTime;
        }
        _active = false;
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, "STAY", SolvaraColor.GetElementColor1(_unitEntity.AssignedUnitData.Elem), SolvaraColor.GetElementColor2(_unitEntity.AssignedUnitData.Elem), 0.8f);
    }
    private IEnumerator WaitForEscapeFixedCoroutine()
    {
        if (_unitEntity == null)
        {
            _active = false;
            yield break;
        }
        var creep = _unitEntity as CreepUnit;
        var isReady = false;
        // Re-checks on every fixed step. The last index is reached only when no other skill broke
        // the loop. For example, with skills [A, this] and A active, the loop breaks at index 0
        // and tries again on the next step.
        while (!isReady)
        {
            yield return null;
            for (int i = 0; i < creep.FSSkills.Length; i++)
            {
                if (creep.FSSkills[i] != this && creep.FSSkills[i].IsActive) break;
                if (i == creep.FSSkills.Length - 1)
                {
                    isReady = true;
                }
            }
        }
        var timer = 0f;
        // After the other skills finish, a further 0.7 seconds of fixed time passes before the
        // escape.
        while (timer < 0.7f)
        {
            yield return null;
            timer += Time.fixedDeltaTime;
        }
        // The unit is checked again because it may have been removed during the waits.
        if (_unitEntity == null)
        {
            _active = false;
            yield break;
        }
        if (ActivateSkillSfx != null) tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
        // The toast shows this skill's own object name in upper case.
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, name.ToUpper(), SolvaraColor.GetElementColor1(_unitEntity.AssignedUnitData.Elem), SolvaraColor.GetElementColor2(_unitEntity.AssignedUnitData.Elem), 0.8f);
        creep.Escape();
    }
    #endregion
}
