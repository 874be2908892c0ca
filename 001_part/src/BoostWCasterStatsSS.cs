/*
 * Gives the current active player unit a timed bonus that SetStatusOnTargetUsingCasterStats works
 * out from the caster's own stats rather than the target's. The coroutine blocks input and waits
 * for the aura transfer when the caster is not the active unit. It then applies the bonus, plays a
 * PowerBoostEffect on the active unit, deactivates, and re-enables input after the effect's
 * particle duration.
 */
using UnityEngine;
using System.Collections;

public class BoostWCasterStatsSS : SpecialSkillBase {
  [BitMaskAttribute(typeof(ModifierTypeEnum))]
  public ModifierTypeEnum Modifiers;
  public float BasePercentBonus = 0.1f;
  public float PercentGainPerLvl = 0.1f;
  public int Duration = 1;
  public PowerBoostEffect PowerBoostPrefab;

  public override string GetDescription(int skillLvl, bool creepVersion = false) {
    // For example, a base of 0.1 and 0.1 per level at level 2 gives "20%" of the caster's stat.
    return "Active unit gains " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's " + ModifierTypeHelper.ToString(Modifiers) + " for " + Duration + ((Duration > 1) ? " turns." : " turn.");
  } // end GetDescription()

  public override void Activate() {
    base.Activate();
    CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivationCoroutine());
  } // end Activate()

  IEnumerator ActivationCoroutine() {
    CoreGameInputController.Instance.EnableUserInput = false;

    if (_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit) {
      _auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);
      // Waits 1.5 times the aura tween duration so the bonus lands after the aura reaches the
      // active unit.
      yield return new WaitForSeconds(UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f);
    }
    float effectDuration = 0f;
    ModifierTypeHelper.SetStatusOnTargetUsingCasterStats(CoreGameManager.Instance.CurActivePlayerUnit, Modifiers, _unitEntity,
        name, BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1), Duration);

    GameObject effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject,
        CoreGameManager.Instance.CurActivePlayerUnit.transform.position, Quaternion.identity);
    PowerBoostEffect effect = effectGO.GetComponent<PowerBoostEffect>();
    effectGO.transform.parent = CoreGameManager.Instance.CurActivePlayerUnit.transform;
    effect.Play(CoreGameManager.Instance.CurActivePlayerUnit, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
    effectDuration = effect.AuraParticleSys.duration;

    Deactivate();

    // Deactivate has already run, so only the input block lasts through this wait.
    yield return new WaitForSeconds(effectDuration);

    CoreGameInputController.Instance.EnableUserInput = true;
  } // end ActivationCoroutine()
} // end class BoostWCasterStatsSS
