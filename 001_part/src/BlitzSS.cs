/*
 * Fires one wave projectile from the caster and reacts to each unit the wave reports hitting, with
 * user input blocked from activation until the wave signals its end. Activate subscribes
 * HandleWaveHitsUnit to the wave's WaveHitsUnit event. The handler shakes enemy units and plays a
 * hit effect on them, ignores allies, and treats a null unit as the end of the wave, at which
 * point it unsubscribes, deactivates and re-enables input. The wave instance is kept in _waveGO so
 * the handler can unsubscribe from it later.
 */
using UnityEngine;

public class BlitzSS : SpecialSkillBase {
  public float BasePercent;
  public float PercentGainPerLvl;
  public WaveProjectileEntity BlitzEffect;

  GameObject _waveGO;

  public override string GetDescription(int skillLvl, bool creepVersion = false) {
    // The percent is BasePercent plus PercentGainPerLvl for each level above 1. With 1.0 and 0.1
    // at level 3 it is 1.2, which the "#0.#%" format shows as "120%".
    return "Unleashes an all-out attack on the battlefield, dealing " + (BasePercent + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK in damage to all enemies.";
  } // end GetDescription()

  public override void Init(UnitEntity unitEntity, int skillLvl) {
    base.Init(unitEntity, skillLvl);
    // Pre-creates one pooled instance of the wave, so the InstantiateGO call in Activate has one
    // ready.
    ObjectPoolManager.CreatePool(BlitzEffect.gameObject, 1, false);
  } // end Init()

  public override void Activate() {
    base.Activate();
    CoreGameInputController.Instance.EnableUserInput = false;
    _waveGO = ObjectPoolManager.InstantiateGO(BlitzEffect.gameObject, _unitEntity.transform.position, Quaternion.identity);
    WaveProjectileEntity waveSprite = _waveGO.GetComponent<WaveProjectileEntity>();
    waveSprite.WaveHitsUnit += HandleWaveHitsUnit;
    // The particle system is detached from the wave and set to unit scale, then put back under the
    // wave half a second later through the fixed-update enumerator. For that first half second it
    // does not follow the wave's transform.
    waveSprite.ParticleSys.transform.parent = null;
    waveSprite.ParticleSys.transform.localScale = Vector3.one;
    // The damage fraction passed here uses the same formula that GetDescription shows.
    waveSprite.Init(_unitEntity, 28f, 1.2f, false, UIToastController.Instance.GetElementColor(_unitEntity.AssignedUnitData.Elem), BasePercent + PercentGainPerLvl * (_skillLvl - 1),true);
    CoreGameFixedUpdateController.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(0.5f,()=>{
      waveSprite.ParticleSys.transform.parent = waveSprite.transform;
    }));
  } // end Activate()

  void HandleWaveHitsUnit(UnitEntity unitAffected) {
    // A null unit is the wave's end signal, not a hit.
    if (unitAffected == null) {
      _waveGO.GetComponent<WaveProjectileEntity>().WaveHitsUnit -= HandleWaveHitsUnit;
      Deactivate();
      CoreGameInputController.Instance.EnableUserInput = true;
      return;
    }

    if (unitAffected.TeamIndex == _unitEntity.TeamIndex) {
      return;
    }

    ShakeTarget(unitAffected);

    // The hit effect is optional and is skipped when the caster has no HitPrefab set.
    if ((_unitEntity as WanJiaQiu).HitPrefab == null) return;
    GameObject hitGO = ObjectPoolManager.InstantiateGO((_unitEntity as WanJiaQiu).HitPrefab, new Vector3(unitAffected.transform.position.x, unitAffected.transform.position.y, unitAffected.transform.position.z), Quaternion.identity);
    PooledAnimationEffect effect = hitGO.GetComponent<PooledAnimationEffect>();
    effect.Activate();
  } // end HandleWaveHitsUnit()

  private void ShakeTarget(UnitEntity target) {
    Go.to(target.SpriteParentTransform, 0.25f, new TweenConfig().shake(new Vector3(30f, 30f, 0f), ShakeType.Position, 0, true));
  }

} // end BlitzSS
