/*
 * Spawns a damaging explosion at the owner's position when it dies, and reports itself active
 * until that explosion object is deactivated. HandleOnDeath widens the base radius by the creep's
 * capsule size, picks the large or normal pooled prefab by that radius and sets the damage from
 * the owner's ATK. It then starts a fixed-update coroutine that polls the explosion and clears the
 * active flag.
 */
using System.Collections;
using UnityEngine;

public class BrittlePS : PassiveSkillBase
{
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public float Radius = 150;
    public LayerMask SphereCastLayer;

    public ExplosionEntity ExplosionEntityPrefab;
    public ExplosionEntity ExplosionEntityLargePrefab;
    
    /// <summary>
    /// True from the owner's death until the spawned explosion object goes inactive; exposed
    /// through IsActive.
    /// </summary>
    bool _isActive = false;
    public override bool IsActive { get { return _isActive; } }

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "When unit is knocked out, it shatters and deals " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE) + " of its ATK in damage to all enemies around it.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        unitEntity.OnDeath += HandleOnDeath;
    }

    private void HandleOnDeath(UnitEntity unit)
    {
        _isActive = true;
        float radius = Radius;
        
        // Factor in the capsule size
        CreepUnit userUnit = _unitEntity as CreepUnit;
        if (userUnit != null)
        {
            // Adds the distance from the capsule centre to its rim at half height, sqrt(r^2 +
            // h^2). For example, Radius 30 and HalfHeight 40 add 50, so the default 150 becomes
            // 200.
            radius += Mathf.Sqrt(userUnit.Radius * userUnit.Radius + userUnit.HalfHeight * userUnit.HalfHeight);
        }

        GameObject explosionGo = null;
        // Only a radius strictly above 180 uses the large prefab, so the 200 from the example
        // above takes the large explosion.
        if (radius > 180)
        {
            explosionGo = ObjectPoolManager.InstantiateGO(ExplosionEntityLargePrefab.gameObject,
            _unitEntity.transform.position, Quaternion.identity);
        }
        else
        {
            explosionGo = ObjectPoolManager.InstantiateGO(ExplosionEntityPrefab.gameObject,
            _unitEntity.transform.position, Quaternion.identity);
        }

        ExplosionEntity explosionEntity = explosionGo.GetComponent<ExplosionEntity>();
        // The fraction of ATK is the base percentage plus the per-level gain, and the helper turns
        // it into damage using the owner's stats.
        explosionEntity.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity);
        explosionEntity.NumberOfHits = 1;
        explosionEntity.DelayBetwHits = 0;
        explosionEntity.Init(_unitEntity, radius, SphereCastLayer);
        // Polled in fixed-update steps, so _isActive stays true for as long as the explosion
        // object remains active.
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(WaitForExplosionCompleteFixCoroutine(explosionEntity));
    }

    IEnumerator WaitForExplosionCompleteFixCoroutine(ExplosionEntity entity)
    {
        while (entity.gameObject.activeSelf)
        {
            yield return null;
        }
        _isActive = false;
    }
}
