/*
 * Activates the active player unit's FS skill directly, with no base activation or deactivation of
 * its own.
 */
using UnityEngine;

public class JoltSS : SpecialSkillBase {

    public override string GetDescription(int skillLvl, bool creepVersion = false) {
        return "Trigger active unit's support skill.";
    }

    public override void Activate() {
        SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.FSSkill.Activate();
    }
}
