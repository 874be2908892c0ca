/*
 * Sends out a healing wave from the caster and boosts ATK and SPD at once, with input blocked
 * until the wave reports its end. Activate applies the stat boost and subscribes
 * HandleWaveHitsUnit to the wave. The boost goes to the current active player unit for a WanJiaQiu
 * caster, otherwise to the caster. Each teammate the wave reports is healed and gets a
 * HealingWaveEntity visual, enemies are ignored, and a null unit ends the skill. waveGO holds the
 * wave so Deactivate and the handler can unsubscribe, which means Activate must run before
 * Deactivate.
 */
using UnityEngine;

public class CheerSS : SpecialSkillBase {
  public float BaseHealPercent;
  public float HealPercentGainPerLvl = 10f;
  public float PercentStatBoost;
  public int Duration = 2;
  public WaveProjectileEntity WaveProjectilePrefab;
  public HealingWaveEntity HealingWavePrefab;
  GameObject waveGO;

  public override string GetDescription(int skillLvl, bool creepVersion = false) {
    if (creepVersion) {
      return "Heal all teammates for " + (BaseHealPercent + HealPercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC, and increases this unit's ATK and SPD by " + PercentStatBoost.ToString("#0.#%") + " for " + Duration + " " + ((Duration > 1) ? "turns." : "turn.");
    } else {
      return "Heal all teammates for " + (BaseHealPercent + HealPercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC, and increases active unit's ATK and SPD by " + PercentStatBoost.ToString("#0.#%") + " for " + Duration + " " + ((Duration > 1) ? "turns." : "turn.");
    }
  } // end GetDescription()

  public override void Init(UnitEntity unitEntity, int skillLvl) {
    base.Init(unitEntity, skillLvl);
  } // end Init()

  public override void Activate() {
    base.Activate();
    CoreGameInputController.Instance.EnableUserInput = false;
    waveGO = ObjectPoolManager.InstantiateGO(WaveProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
    WaveProjectileEntity waveSprite = waveGO.GetComponent<WaveProjectileEntity>();
    waveSprite.WaveHitsUnit += HandleWaveHitsUnit;
    // This wave gets 0 where BlitzSS passes its damage fraction, and null where BlitzSS passes an
    // element colour.
    waveSprite.Init(_unitEntity, 28f, 1.5f, true, null, 0f, false);

    // increase stat
    WanJiaQiu shieldUser = _unitEntity as WanJiaQiu;
    if (shieldUser) {
      // PercentStatBoost does not scale with skill level, unlike the heal.
      ModifierTypeHelper.SetStatusOnTarget(CoreGameManager.Instance.CurActivePlayerUnit, ModifierTypeEnum.ATK, _unitEntity, name, PercentStatBoost, Duration);
      ModifierTypeHelper.SetStatusOnTarget(CoreGameManager.Instance.CurActivePlayerUnit, ModifierTypeEnum.SPD, _unitEntity, name, PercentStatBoost, Duration);
    } else {
      ModifierTypeHelper.SetStatusOnTarget(_unitEntity, ModifierTypeEnum.ATK, _unitEntity, name, PercentStatBoost, Duration);
      ModifierTypeHelper.SetStatusOnTarget(_unitEntity, ModifierTypeEnum.SPD, _unitEntity, name, PercentStatBoost, Duration);
    }
  } // end Activate()

  public override void Deactivate() {
    base.Deactivate();
    waveGO.GetComponent<WaveProjectileEntity>().WaveHitsUnit -= HandleWaveHitsUnit;
  } // end Deactivate()

  void HandleWaveHitsUnit(UnitEntity unitAffected) {
    if (unitAffected == null) {
      CoreGameInputController.Instance.EnableUserInput = true;
      // Deactivate unsubscribes again, but removing a handler that is no longer attached leaves a
      // C# event unchanged.
      waveGO.GetComponent<WaveProjectileEntity>().WaveHitsUnit -= HandleWaveHitsUnit;
      Deactivate();
      return;
    }

    if (unitAffected.TeamIndex != _unitEntity.TeamIndex) {
      return;
    }

    GameObject healingWaveGO = ObjectPoolManager.InstantiateGO(HealingWavePrefab.gameObject, unitAffected.transform.position, Quaternion.identity);
    // The healing visual is parented to the healed unit so it follows that unit.
    healingWaveGO.transform.parent = unitAffected.transform;
    HealingWaveEntity healingWave = healingWaveGO.GetComponent<HealingWaveEntity>();

    // The heal is the caster's TotRec times the level-scaled percent, converted by
    // Utility.FloatToInt. TotRec 200 with a base of 0.5 and a gain of 0.1 at level 3 gives 0.7, so
    // 140 HP.
    int healAmt = Utility.FloatToInt(_unitEntity.TotRec * (BaseHealPercent + HealPercentGainPerLvl * (_skillLvl - 1)));
    unitAffected.RecoverHealth(_unitEntity, this, healAmt);
    healingWave.Init(unitAffected, UIToastController.Instance.GetElementColor(_unitEntity.AssignedUnitData.Elem));
  } // end HandleWaveHitsUnit()

} // end CheerSS
