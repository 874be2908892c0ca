/*
 * Heals every living teammate at once by a level-scaled share of the caster's REC and attaches a
 * healing-wave animation to each. Input stays blocked, and the skill stays active, until the wave
 * animation duration has passed.
 */
using UnityEngine;

public class HealingWaveSS : SpecialSkillBase {

    public float BasePercentage;
    public float PercentGainPerLvl = 10;
    public HealingWaveEntity HealingWavePrefab;

    public override string GetDescription(int skillLvl, bool creepVersion = false) {
        return "Heal each teammate for " + (BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC.";
    }

    public override void Activate() {
        base.Activate();

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        var units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
        for (int i = 0; i < units.Length; i++) {
            if (units[i] != null) {
                var go = ObjectPoolManager.InstantiateGO(HealingWavePrefab.gameObject, units[i].transform.position, Quaternion.identity);
                go.transform.parent = units[i].transform;
                var healingWaveEntity = go.GetComponent<HealingWaveEntity>();

                // Amount is the caster's TotRec times the level percentage, e.g. 400 at 0.25 gives
                // 100, converted with Utility.FloatToInt.
                int hpRestored = Utility.FloatToInt(_unitEntity.TotRec * (BasePercentage + PercentGainPerLvl * (_skillLvl - 1)));
                units[i].RecoverHealth(_unitEntity, this, hpRestored);

                // The heal is applied immediately; the wave entity plays the visual on a unit that
                // is already healed.
                healingWaveEntity.Init(units[i]);
            }
        }

        // Input is re-enabled and the skill deactivated only after the wave animation length, so
        // the whole team heal reads as one action.
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(HealingWaveEntity.AnimationDuration, () => {
            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
            Deactivate();
        }));
    }
}
