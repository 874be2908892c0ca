/*
 * Makes a creep escape once none of its other FS skills is active. Activate does nothing for a
 * unit with no HP left; otherwise it marks the skill active and queues a fixed-step coroutine that
 * checks every step, then plays the sound and calls Escape.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreepEscapeFS : FriendshipSkillBase
{
    bool _active = false;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Escapes when turn reaches 0!";
    }

    public override bool IsActive
    {
        get
        {
            return _active;
        }
    }

    public override void Activate()
    {
        if (_unitEntity.CurHp <= 0)
            return;

        _active = true;
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(WaitForEscapeFixedCoroutine());
    }

    IEnumerator WaitForEscapeFixedCoroutine()
    {
        CreepUnit creep = _unitEntity as CreepUnit;
        bool isReady = false;
        while (!isReady)
        {
            // Become not ready when any of the other FS is Active
            yield return null;
            // The scan breaks at the first other skill that is active, and isReady is set only
            // when it reaches the last index, so an empty FSSkills array never becomes ready.
            for (int i = 0; i < creep.FSSkills.Length; i++)
            {
                if (creep.FSSkills[i] != this && creep.FSSkills[i].IsActive)
                    break;

                if (i == creep.FSSkills.Length - 1)
                {
                    isReady = true;
                }
            }
        }

        if (ActivateSkillSfx != null)
            tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);

        creep.Escape();
    }
}
