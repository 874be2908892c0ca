/*
 * Gives one ally a skill-named immunity status and a healing-over-time status that scales with the
 * caster's REC. A fixed-step coroutine blocks input, picks the target, moves the aura effect onto
 * it and waits for that tween. It then plays a hit effect tinted by the caster's element and
 * either adds both statuses or refreshes the caster's existing copies. It ends by deactivating the
 * skill and re-enabling input.
 */
using UnityEngine;

public class FungalArmorSS : SpecialSkillBase {

    public int TurnsOfImmunity = 2;
    public float BasePercentageHeal;
    public float PercentGainPerLvl = 10;
    public int TurnsOfHealing = 2;
    public PooledAnimationEffect GrassHitEffectPrefab;

    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false) {
        if (creepVersion)
            return "An ally gains Fungal Armor, becoming" +
                   " immune to all negative status effects for " + TurnsOfImmunity + " turns" +
                   " and healing for " + (BasePercentageHeal + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC each turn, for " + TurnsOfHealing + " turns.";

        return "Active unit gains Fungal Armor, becoming" +
               " immune to all negative status effects for " + TurnsOfImmunity + " turns" +
               " and healing for " + (BasePercentageHeal + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC each turn, for " + TurnsOfHealing + " turns.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl) {
        base.Init(unitEntity, skillLvl);

        // Seeded from the unit index plus the setup seed; it is used only to choose where a creep
        // caster starts its ally scan.
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    }

    public override void Activate() {
        base.Activate();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivationCoroutine());
    }

    private System.Collections.IEnumerator ActivationCoroutine() {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        //choose target: If this is CreepUnit then the healing unit would either be boss or random
        UnitEntity targetUnit = null;
        // A player-side caster always targets the current active player unit. A creep caster
        // targets a boss on its own team if there is one, and otherwise a random living teammate.
        if (_unitEntity as WanJiaQiu != null) {
            targetUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
        } else if (_unitEntity as CreepUnit != null) {
            var units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);

            //attempt to return boss unit first
            for (int i = 0; i < units.Length; i++) {
                if (units[i] == null) continue;
                if ((units[i] as CreepUnit).IsBoss) {
                    targetUnit = units[i];
                    break;
                }
            }

            // The scan starts at a random index and wraps around, e.g. 4 slots and offset 2 check
            // slots 2, 3, 0 and then 1, and the first non-null unit is taken.
            int offset = _random.Range(0, units.Length);
            //return any unit
            for (int i = 0; i < units.Length; i++) {
                int idx = (i + offset) % units.Length;
                if (targetUnit == null && units[idx] != null) {
                    targetUnit = units[idx];
                    break;
                }
            }
        }

        // With no valid target the coroutine stops here, before the aura tween starts.
        if (targetUnit == null) yield break;

        _auraEffect.TransferToUnitTween(targetUnit);

        // Waits 1.5 times the aura transfer tween duration so the statuses are applied after the
        // aura has visibly reached the target.
        float t = 0;
        while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f) {
            yield return null;

            t += Time.fixedDeltaTime;
        }

        if (targetUnit == null) {
            Deactivate();
            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
            yield break;
        }

        //hit effect
        var hitFxGO = ObjectPoolManager.InstantiateGO(GrassHitEffectPrefab.gameObject, targetUnit.transform.position, Quaternion.identity);
        var hitFx = hitFxGO.GetComponent<PooledAnimationEffect>();
        hitFx.GetComponent<ParticleSystem>().startColor = SolvaraColor.GetElementColor1(_unitEntity.AssignedUnitData.Elem);
        hitFx.Activate();

        //Immunity status
        var immuneStatus = targetUnit.StatusControl.Find<ImmunityStatus>(this.name, _unitEntity);
        if (immuneStatus == null) {
            immuneStatus = new ImmunityStatus();
            immuneStatus.Name = this.name;
            immuneStatus.Duration = TurnsOfImmunity;
            targetUnit.StatusControl.Add(immuneStatus, _unitEntity);
        } else {
            immuneStatus.Duration = TurnsOfImmunity;
            immuneStatus.Remaining = immuneStatus.Duration;
        }

        //Healing status
        var status = targetUnit.StatusControl.Find<RejuvenationStatus>(this.name, _unitEntity);
        if (status == null) {
            status = new RejuvenationStatus();
            status.Name = this.name;
            // Percentage grows linearly with level, e.g. base 0.2 and gain 0.05 at level 3 gives
            // 0.3, which the '#0.#%' description format shows as '30%'.
            status.RejuvenationPercent = BasePercentageHeal + PercentGainPerLvl * (_skillLvl - 1);
            status.Duration = TurnsOfHealing;
            status.StatModifier = ModifierTypeEnum.REC;
            // The heal is computed from the caster's REC, which is why the caster is passed along
            // when the status is added.
            status.useOriginatorStats = true;
            targetUnit.StatusControl.Add(status, _unitEntity);
        } else {
            status.RejuvenationPercent = BasePercentageHeal + PercentGainPerLvl * (_skillLvl - 1);
            status.Duration = TurnsOfHealing;
            status.Remaining = status.Duration;
        }

        Deactivate();

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }
}
