/*
 * Grants a stat bonus that grows with how much HP the target has lost, run as a coroutine on the
 * fixed-update controller. A player-side caster targets the current active unit and blocks input,
 * while a creep caster picks one teammate and prefers bosses. The aura then moves to the target if
 * the target is not the caster. The clamped percent is applied through ModifierTypeHelper for
 * Duration turns and a PowerBoostEffect plays. After the effect's particle duration the skill
 * deactivates, and input is re-enabled for player casters only.
 */
using UnityEngine;
using System.Collections;

public class BoostBasedOnHpLossSS : SpecialSkillBase {
  [BitMaskAttribute(typeof(ModifierTypeEnum))]
  public ModifierTypeEnum Modifiers;
  public float BasePercentBonusPerUnit = 0.01f;
  public float PercentGainPerUnitPerLvl = 0.002f;
  public float MaxBonus = 0.05f;
  public float HpLossUnit = 0.05f;
  public int Duration = 1;
  public PowerBoostEffect PowerBoostPrefab;

  public override string GetDescription(int skillLvl, bool creepVersion = false) {
    if (creepVersion) {
      return "An ally's " + ModifierTypeHelper.ToString(Modifiers) + " is increased by " + (BasePercentBonusPerUnit + PercentGainPerUnitPerLvl * (skillLvl - 1)).ToString("#0.#%") + " for every " + HpLossUnit.ToString("#0.#%") + " HP it had lost, for " + Duration + ((Duration > 1) ? " turns." : " turn.") + " Capped at " + MaxBonus.ToString("#0.#%") + ".";
    } else {
      return "Active unit's " + ModifierTypeHelper.ToString(Modifiers) + " is increased by " + (BasePercentBonusPerUnit + PercentGainPerUnitPerLvl * (skillLvl - 1)).ToString("#0.#%") + " for every " + HpLossUnit.ToString("#0.#%") + " HP lost, for " + Duration + ((Duration > 1) ? " turns." : " turn.") + " Capped at " + MaxBonus.ToString("#0.#%") + ".";
    }
  } // end GetDescription()

  public override void Activate() {
    base.Activate();
    CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivationCoroutine());
  } // end Activate()

  IEnumerator ActivationCoroutine() {
    float t = 0f;

    UnitEntity target = null;
    WanJiaQiu userUnit = _unitEntity as WanJiaQiu;
    if (userUnit != null) {
      // is a user unit
      target = CoreGameManager.Instance.CurActivePlayerUnit;
      CoreGameInputController.Instance.EnableUserInput = false;
    } else {
      // is a creep unit
      UnitEntity[] unitArray = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
      System.Collections.Generic.List<UnitEntity> possibleTargets = new System.Collections.Generic.List<UnitEntity>();

      // The list is cleared when the first boss is seen, and after that only bosses are added.
      // With no boss, every non-null creep stays a candidate.
      bool foundBoss = false;
      for (int i = 0; i < unitArray.Length; i++) {
        if (unitArray[i] == null) {
          continue;
        }

        CreepUnit creepUnit = unitArray[i] as CreepUnit;
        if (creepUnit.IsBoss) {
          if (!foundBoss) {
            possibleTargets.Clear();
          }
          foundBoss = true;
          possibleTargets.Add(creepUnit);
        } else if (!foundBoss) {
          possibleTargets.Add(creepUnit);
        }
      }

      // Prefer the creep with higher total hp,
      // then the one whose hp is closest to 2/3
      possibleTargets.Sort((UnitEntity x, UnitEntity y) => {
        int totHpComp = y.TotHp.CompareTo(x.TotHp);
        if (totHpComp != 0) {
          return totHpComp;
        }
        return Mathf.Abs((float)x.CurHp / (float)x.TotHp - 0.67f).CompareTo(Mathf.Abs((float)y.CurHp / (float)y.TotHp - 0.67f));
      });
      if (possibleTargets.Count > 0) {
        target = possibleTargets[0];
      }
    }

    // apply the aura
    if (target == null) {
      // With no candidate the coroutine simply ends here.
      yield break;
    }

    if (target != _unitEntity) {
      _auraEffect.TransferToUnitTween(target);
      t = 0f;
      // The wait is counted in fixedDeltaTime steps, up to 1.5 times the aura tween duration, so
      // the bonus lands after the aura reaches the target.
      while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f) {
        yield return null;
        t += Time.fixedDeltaTime;
      }
    }

    if (target == null) {
      Deactivate();
      if (userUnit != null) {
        CoreGameInputController.Instance.EnableUserInput = true;
      }
      yield break;
    }

    // calculate the modifier percent value
    int totalHp = target.TotHp;
    if (userUnit != null) {
      // active player is a wanjiaqiu
      if (userUnit.TeamIndex == 1) {
        totalHp = CoreGameManager.Instance.Team1MaxHP;
      } else {
        totalHp = CoreGameManager.Instance.Team2MaxHP;
      }
    }

    // The per-step rate is multiplied by the whole number of HpLossUnit steps lost, because the
    // (int) cast drops the fraction. With rate 0.01, HpLossUnit 0.25 and 500 of 1000 HP, the loss
    // of 0.5 gives 2 steps and a bonus of 0.02.
    float percent = (BasePercentBonusPerUnit + PercentGainPerUnitPerLvl * (_skillLvl - 1)) * (int)((1f - (float)target.CurHp / (float)totalHp) / HpLossUnit);
    // The result is held between one step's rate and MaxBonus. An unhurt target still gets the
    // rate, and a badly hurt one is capped: 8 steps at 0.01 would be 0.08, which is cut to the
    // default cap of 0.05.
    percent = Mathf.Clamp(percent, BasePercentBonusPerUnit + PercentGainPerUnitPerLvl * (_skillLvl - 1), MaxBonus);
    ModifierTypeHelper.SetStatusOnTarget(target, Modifiers, _unitEntity, name, percent, Duration);

    // play the particle
    GameObject effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, target.transform.position,
        Quaternion.identity);
    PowerBoostEffect effect = effectGO.GetComponent<PowerBoostEffect>();
    // Parenting the effect to the target keeps it on the unit while it plays.
    effectGO.transform.parent = target.transform;
    effect.Play(target, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
    float effectDuration = effect.AuraParticleSys.duration;

    t = 0f;
    // Deactivate and the input restore are held back until the aura particle system's duration has
    // passed in fixed steps.
    while (t <= effectDuration) {
      yield return null;
      t += Time.fixedDeltaTime;
    }

    Deactivate();
    if (userUnit != null) {
      CoreGameInputController.Instance.EnableUserInput = true;
    }
  } // end ActivationCoroutine()
} // end class BoostBasedOnHpLossSS
