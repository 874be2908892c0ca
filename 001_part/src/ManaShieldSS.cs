/*
 * Gives every living teammate a damage-absorbing shield sized from the caster's REC and lasting 3
 * turns. A fixed-step coroutine blocks input, moves the aura to all allies and waits for that
 * tween, then adds or refreshes each teammate's shield status. It plays a power-boost effect on
 * player units, deactivates the skill, and re-enables input only after the boost effect's
 * duration.
 */
using UnityEngine;

public class ManaShieldSS : SpecialSkillBase {

    public float BasePercent;
    public float PercentGainPerLvl = 10;
    public PowerBoostEffect PowerBoostPrefab;

    /// <summary>
    /// One amount shared by all teammates, computed once per activation after the tween wait, e.g.
    /// TotRec 400 at 0.25 gives 100.
    /// </summary>
    private int _shieldAmt;

    public override string GetDescription(int skillLvl, bool creepVersion = false) {
        return "Creates a shield around each teammate which absorbs " + (BasePercent + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC in damage. Lasts 3 turns.";
    }

    public override void Activate() {
        base.Activate();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivationCoroutine());
    }

    private System.Collections.IEnumerator ActivationCoroutine() {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        _auraEffect.TransferToAllAllyTween();

        float t = 0;
        while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f) {
            yield return null;

            t += Time.fixedDeltaTime;
        }

        var units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);

        _shieldAmt = Utility.FloatToInt(_unitEntity.TotRec * (BasePercent + PercentGainPerLvl * (_skillLvl - 1)));

        float effectDuration = 0;
        for (int i = 0; i < units.Length; i++) {
            if (units[i] != null) {
                var status = units[i].StatusControl.Find<ManaShieldStatus>(this.name, _unitEntity);
                // A shield from this caster is refilled to the new amount and reset to the full 3
                // turns rather than stacked.
                if (status != null) { //already on status, reset
                    status.ResetAmt(_shieldAmt);
                    status.Name = this.name;
                    status.OriginatorElement = _unitEntity.AssignedUnitData.Elem;
                    status.Remaining = 3;
                    status.Duration = 3;
                } else { //add new status
                     var manaShield = new ManaShieldStatus();
                    manaShield.Name = this.name;
                    manaShield.ShieldAmt = this._shieldAmt;
                    manaShield.OriginatorElement = _unitEntity.AssignedUnitData.Elem;
                    manaShield.Duration = 3;
                    units[i].StatusControl.Add(manaShield, _unitEntity);
                }

                //create power boost effect
                var wanJiQiu = units[i] as WanJiaQiu;
                if (wanJiQiu != null) {
                    var go = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, units[i].transform.position, Quaternion.identity);
                    var effect = go.GetComponent<PowerBoostEffect>();
                    go.transform.parent = units[i].transform;
                    effect.Play(units[i], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);

                    // The wait length comes from the last boost effect played; with no player
                    // units it stays 0 and the wait below lasts a single fixed step.
                    effectDuration = effect.AuraParticleSys.duration;
                }
            }
        }

        // The skill is deactivated before the visual wait, but input stays blocked until that wait
        // ends.
        Deactivate();

        t = 0;
        while (t <= effectDuration) {
            yield return null;
            
            t += Time.fixedDeltaTime;
        }

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }
}
