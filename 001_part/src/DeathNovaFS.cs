/*
 * Deals wave damage around the caster. Activate spawns a pooled WaveProjectileEntity at the
 * caster's position, subscribes HandleWaveHitsUnit to its WaveHitsUnit event and passes the ATK
 * fraction to the wave. The handler shakes and marks each hit unit that is not on the caster's
 * team. A null hit acts as the end signal: it unsubscribes the handler and clears _isActive.
 */
using UnityEngine;

/// <summary>
/// Releases an expanding wave of energy which damages all enemies it reaches.
/// </summary>
public class DeathNovaFS : FriendshipSkillBase
{
    public float BasePercent;
    public float PercentGainPerLvl;
    public WaveProjectileEntity DeathNovaEffect;
    private GameObject waveGO;
    private bool _isActive = false;
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Releases an expanding wave of energy which deals " + (BasePercent + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK in damage to all enemies.";
    }

    #region Implementation of FriendshipSkillBase

    public override bool IsActive
    {
        get
        {
            return _isActive;
        }
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        // Only one wave is pooled, matching the one wave spawned per activation.
        ObjectPoolManager.CreatePool(DeathNovaEffect.gameObject, 1);
    }

    public override void Activate()
    {
        _isActive = true;
        waveGO = ObjectPoolManager.InstantiateGO(DeathNovaEffect.gameObject, _unitEntity.transform.position, Quaternion.identity);
        WaveProjectileEntity wp = waveGO.GetComponent<WaveProjectileEntity>();
        wp.WaveHitsUnit += HandleWaveHitsUnit;
        // Damage fraction at skillLvl 3 with BasePercent 1.0 and PercentGainPerLvl 0.2 is 1.0 +
        // 0.2 * 2 = 1.4 of ATK; the wave is tinted with the caster's element colour.
        wp.Init(_unitEntity, 28f, 1.2f, false, SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_unitEntity.AssignedUnitData.Elem), BasePercent + PercentGainPerLvl * (_skillLvl - 1));
    }

    private void HandleWaveHitsUnit(UnitEntity unitAffected)
    {
        // A null unit is the wave's end signal; the handler detaches from the same waveGO it
        // subscribed to, so IsActive turns false only here.
        if (unitAffected == null)
        {
            waveGO.GetComponent<WaveProjectileEntity>().WaveHitsUnit -= HandleWaveHitsUnit;
            _isActive = false;
            return;
        }
        if (unitAffected.TeamIndex == _unitEntity.TeamIndex) return;
        ShakeTarget(unitAffected);
        // The caster is expected to be a WanJiaQiu, since its HitPrefab supplies the hit
        // animation. Without that prefab, the shake still happens but no hit effect is spawned.
        if ((_unitEntity as WanJiaQiu).HitPrefab == null) return;
        GameObject go = ObjectPoolManager.InstantiateGO((_unitEntity as WanJiaQiu).HitPrefab, new Vector3(unitAffected.transform.position.x, unitAffected.transform.position.y, unitAffected.transform.position.z), Quaternion.identity);
        PooledAnimationEffect paef = go.GetComponent<PooledAnimationEffect>();
        paef.Activate();
    }

    void ShakeTarget(UnitEntity target)
    {
        // Shakes the sprite parent by up to 30 units on x and y for 0.25 seconds.
        Go.to(target.SpriteParentTransform, 0.25f, new TweenConfig().shake(new Vector3(30, 30, 0), ShakeType.Position));
    }
    #endregion
}
