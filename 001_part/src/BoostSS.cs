/*
 * Applies a timed percent buff and, optionally, a debuff that is either the negated buff percent
 * or a fixed amount, each through ModifierTypeHelper.SetStatusOnTarget. Activate queues
 * ActivationCoroutine on the fixed-update controller. The coroutine blocks input and picks the
 * buff target: the caster if CastBuffOnSelf is set, else the current active player unit. It waits
 * for the aura transfer when the caster is not the active unit, applies the buff and then the
 * debuff, and plays a PowerBoostEffect on the buff target. Deactivate runs right after the effect
 * starts, while input stays blocked until the effect's particle duration has passed.
 */
using UnityEngine;
using System.Collections;

public class BoostSS : SpecialSkillBase {
  [BitMaskAttribute(typeof(ModifierTypeEnum))]
  public ModifierTypeEnum BuffModifiers;
  public float BasePercentBonus = 0.1f;
  public float PercentGainPerLvl = 0.1f;
  public int BuffDuration = 1;
  public PowerBoostEffect PowerBoostPrefab;
  public bool CastBuffOnSelf;
  /// <summary>
  /// When false, the debuff fields below are ignored both in the description and in the coroutine.
  /// </summary>
  public bool Debuff;
  [BitMaskAttribute(typeof(ModifierTypeEnum))]
  public ModifierTypeEnum DebuffModifiers;
  /// <summary>
  /// When set, the debuff uses the buff's level-scaled percent, negated, instead of
  /// BasePercentDebuff.
  /// </summary>
  public bool MatchBuffNDebuffPercent;
  public float BasePercentDebuff;
  public int DebuffDuration;
  public bool CastDebuffOnSelf;

  /// <summary>
  /// Seeded in Init and used only to pick a creep teammate for the debuff.
  /// </summary>
  private UnityRandom _random;

  /// <summary>
  /// creepVersion and CastBuffOnSelf choose the wording. The buff amount is BasePercentBonus plus
  /// PercentGainPerLvl for each level above 1, so the defaults of 0.1 and 0.1 at level 3 read
  /// "30%".
  /// </summary>
  public override string GetDescription(int skillLvl, bool creepVersion = false) {
    if (creepVersion) {
      if (CastBuffOnSelf) {
        return "This unit's " + ModifierTypeHelper.ToString(BuffModifiers) + " is increased by " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " for " + BuffDuration + ((BuffDuration > 1) ? " turns." : " turn.") + (Debuff ? (((CastDebuffOnSelf) ? " This" : " An ally") + " unit's " + ModifierTypeHelper.ToString(BuffModifiers) + " is reduced by " + (MatchBuffNDebuffPercent ? (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") : BasePercentDebuff.ToString("#0.#%")) + " for " + DebuffDuration + ((DebuffDuration > 1) ? " turns." : " turn.")) : "");
      } else {
        return "An ally's " + ModifierTypeHelper.ToString(BuffModifiers) + " is increased by " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " for " + BuffDuration + ((BuffDuration > 1) ? " turns." : " turn.") + (Debuff ? (((CastDebuffOnSelf) ? " This unit's" : " An ally's") + " " + ModifierTypeHelper.ToString(BuffModifiers) + " is reduced by " + (MatchBuffNDebuffPercent ? (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") : BasePercentDebuff.ToString("#0.#%")) + " for " + DebuffDuration + ((DebuffDuration > 1) ? " turns." : " turn.")) : "");
      }
    }

    if (CastBuffOnSelf) {
      return "This unit's " + ModifierTypeHelper.ToString(BuffModifiers) + " is increased by " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " for " + BuffDuration + ((BuffDuration > 1) ? " turns." : " turn.") + (Debuff ? (((CastDebuffOnSelf) ? " This" : " Active") + " unit's " + ModifierTypeHelper.ToString(BuffModifiers) + " is reduced by " + (MatchBuffNDebuffPercent ? (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") : BasePercentDebuff.ToString("#0.#%")) + " for " + DebuffDuration + ((DebuffDuration > 1) ? " turns." : " turn.")) : "");
    } else {
      return "Active unit's " + ModifierTypeHelper.ToString(BuffModifiers) + " is increased by " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " for " + BuffDuration + ((BuffDuration > 1) ? " turns." : " turn.") + (Debuff ? (((CastDebuffOnSelf) ? " This" : " Active") + " unit's " + ModifierTypeHelper.ToString(BuffModifiers) + " is reduced by " + (MatchBuffNDebuffPercent ? (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") : BasePercentDebuff.ToString("#0.#%")) + " for " + DebuffDuration + ((DebuffDuration > 1) ? " turns." : " turn.")) : "");
    }
  } // end GetDescription()

  public override void Init(UnitEntity unitEntity, int skillLvl) {
    base.Init(unitEntity, skillLvl);
    // The seed combines the unit's index with the match setup's RandomSeed, so each unit gets a
    // seed of its own.
    _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
  } // end Init()

  public override void Activate() {
    base.Activate();
    CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivationCoroutine());
  } // end Activate()

  IEnumerator ActivationCoroutine() {
    CoreGameInputController.Instance.EnableUserInput = false;

    // set the buff
    UnitEntity target;
    if (CastBuffOnSelf) {
      target = _unitEntity;
    } else {
      target = CoreGameManager.Instance.CurActivePlayerUnit;
    }

    float t = 0f;
    // The aura tween and its wait run whenever the caster is not the active unit, whichever target
    // was picked above. The wait is counted in fixed steps up to 1.5 times the tween duration.
    if (_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit) {
      _auraEffect.TransferToUnitTween(target);
      t = 0f;
      while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f) {
        yield return null;
        t += Time.fixedDeltaTime;
      }
    }

    // apply the buff & debuff	
    if (CastBuffOnSelf) {
      ModifierTypeHelper.SetStatusOnTarget(_unitEntity, BuffModifiers, _unitEntity, name, BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1), BuffDuration);
    } else {
      ModifierTypeHelper.SetStatusOnTarget(CoreGameManager.Instance.CurActivePlayerUnit, BuffModifiers, _unitEntity, name, BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1), BuffDuration);
    }

    if (Debuff) {
      // Debuff amounts are passed negated, so the same SetStatusOnTarget call lowers the stats.
      if (CastDebuffOnSelf) {
        ModifierTypeHelper.SetStatusOnTarget(_unitEntity, DebuffModifiers, _unitEntity, name, (MatchBuffNDebuffPercent ? -(BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)) : -BasePercentDebuff), DebuffDuration);
      } else {
        WanJiaQiu wanjiaQiu = _unitEntity as WanJiaQiu;
        // A player caster debuffs the current active unit, while a creep caster debuffs one
        // teammate chosen below.
        if (wanjiaQiu) {
          ModifierTypeHelper.SetStatusOnTarget(CoreGameManager.Instance.CurActivePlayerUnit, DebuffModifiers, _unitEntity, name, (MatchBuffNDebuffPercent ? -(BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)) : -BasePercentDebuff), DebuffDuration);
        } else {
          UnitEntity[] unitArray = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
          // The scan starts at a random index, wraps around, and takes the first non-null slot.
          // With 4 slots and a start of 2 it checks 2, 3, 0, 1.
          int randomIdx = _random.Range(0, unitArray.Length);
          for (int i = 0; i < unitArray.Length; i++) {
            int unitIdx = (i + randomIdx) % unitArray.Length;
            if (unitArray[unitIdx] != null) {
              ModifierTypeHelper.SetStatusOnTarget(unitArray[unitIdx], DebuffModifiers, _unitEntity, name, (MatchBuffNDebuffPercent ? -(BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)) : -BasePercentDebuff), DebuffDuration);
              break;
            }
          }
        }
      }
    }

    // spawn the effect
    GameObject effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, target.transform.position,
        Quaternion.identity);
    PowerBoostEffect effect = effectGO.GetComponent<PowerBoostEffect>();
    // The effect is spawned at the buff target, parented to it and coloured by the caster's
    // element.
    effectGO.transform.parent = target.transform;
    effect.Play(target, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
    float effectDuration = effect.AuraParticleSys.duration;

    // Deactivate comes before the wait, so the skill is already inactive while input is still
    // blocked. Input comes back only after effectDuration has passed in fixed steps.
    Deactivate();
    t = 0;
    while (t <= effectDuration) {
      yield return null;
      t += Time.fixedDeltaTime;
    }

    CoreGameInputController.Instance.EnableUserInput = true;
  } // end ActivationCoroutine()
} // end class BoostSS
