/*
 * Fires a series of rolling projectiles at random live enemies, and each enemy hit spawns a
 * damaging explosion. Activate opens a time window of NumberOfShots * DelayBetweenShots and queues
 * ActivateEnumerator, which fires one shot per delay. For each projectile, a looping spin tween is
 * stored in _rotationTweens and a DelayedExplosionProjectile watcher is queued. The watcher
 * subscribes to collisions and cleans up once the projectile goes inactive. HandleCollideWithUnit
 * builds each explosion and adds it to _curEntities. IsActive stays true while the window is open
 * or any tracked projectile or explosion is still active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rolls eggs at random enemies which explode and damage all targets around them.
/// </summary>
public class EggBombFS : FriendshipSkillBase
{
    /// <summary>
    /// Used both as the projectile radius and, plus the caster's radius, as the explosion radius
    /// passed to ExplosionEntity.Init.
    /// </summary>
    public float Radius = 1f;
    /// <summary>
    /// Here this only chooses between the large and the normal explosion prefab, with 180 as the
    /// threshold.
    /// </summary>
    public float ExplosionRadius = 300f;
    public int NumberOfShots = 8;
    public float DelayBetweenShots = 0.7f;
    public float Speed;
    public bool RotateToFacing;
    public float ExplosionPercentageOfAttack;
    public float ExplosionPercentGainPerLvl;
    public int ExplosionNumberOfHitsPerShot;
    public float ExplosionDelayBetweenHits;
    public LayerMask SphereCastLayer;
    public ProjectileEntity ProjectilePrefab;
    public ExplosionEntity ExplosionPrefab;
    public ExplosionEntity ExplosionLargePrefab;
    private UnityRandom _rand;

    /// <summary>
    /// Holds both projectiles and explosions; IsActive polls their activeSelf and clears the list
    /// once none remain active.
    /// </summary>
    private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();

    private float _activeTillTime;
    Dictionary<ProjectileEntity, Tween> _rotationTweens = new Dictionary<ProjectileEntity, Tween>();

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Roll " + NumberOfShots + (NumberOfShots>1? " eggs" : " egg") + " at foes, dealing "+(ExplosionPercentageOfAttack+ ExplosionPercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")+ " of this unit's ATK in damage to all targets around it.";
    }

    #region Implementation of FriendshipSkillBase
    public override bool IsActive
    {
        get
        {
            if (Time.time < _activeTillTime) return true;

            for (int i = 0; i < _curEntities.Count; i++)
            {
                // Pooled objects are treated as finished once they are deactivated.
                if (_curEntities[i].gameObject.activeSelf) return true;
            }
            _curEntities.Clear();
            _rotationTweens.Clear();
            return false;
        }
    }

    public override void Activate()
    {
        base.Activate();
        // With 8 shots and a 0.7 second delay, the skill counts as active for at least 5.6
        // seconds.
        _activeTillTime = Time.time + NumberOfShots * DelayBetweenShots;
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(ProjectilePrefab.gameObject, NumberOfShots);
        // The pooled prefab is chosen with the same threshold as in HandleCollideWithUnit, so the
        // spawned explosions come from this pool.
        if (ExplosionRadius > 180f)
        {
            ObjectPoolManager.CreatePool(ExplosionLargePrefab.gameObject, NumberOfShots);
        }
        else
        {
            ObjectPoolManager.CreatePool(ExplosionPrefab.gameObject, NumberOfShots);
        }
        // The seed also includes the wave number, so target choices differ between waves for the
        // same unit.
        _rand = new UnityRandom(CoreGameManager.Setup.RandomSeed + SolvaraMonoSingleton<CoreGameManager>.Instance.WaveNumber + unitEntity.UnitIdx);
    }

    private IEnumerator ActivateEnumerator()
    {
        int opposingTeam = SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
        var targets = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(opposingTeam);
        for (int bulletNum = 0; bulletNum < NumberOfShots; ++bulletNum)
        {
            UnitEntity target = null;
            // Picks a random start index and scans with wraparound until a live target is found.
            // With 5 slots and rand 3, the order checked is 3, 4, 0, 1, 2.
            int rand = _rand.Range(0, targets.Length);
            for (int i = 0; i < targets.Length; ++i)
            {
                int j = (i + rand) % targets.Length;
                if (targets[j] == null) continue;
                target = targets[j];
                break;
            }
            // When no enemy is alive, the remaining shots are abandoned.
            if (target == null) yield break; //another wave is coming
            // Assigning to Vector2 drops z, so the direction is computed in the x/y plane only.
            Vector2 targetDir = target.transform.position - _unitEntity.transform.position;
            targetDir = targetDir.normalized;
            
            if (ActivateSkillSfx != null) tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            var go = ObjectPoolManager.InstantiateGO(ProjectilePrefab.gameObject, _unitEntity.transform.position,
                Quaternion.identity);
            var projectile = go.GetComponent<ProjectileEntity>();
            projectile.Init(_unitEntity, targetDir, Speed, 0, RotateToFacing, 0, false, Radius, DamageType.FS);
            projectile.SpriteBtm.transform.eulerAngles = Vector3.zero;
            // The spin loops without end (-1 iterations) until DelayedExplosionProjectile destroys
            // it when the projectile deactivates.
            _rotationTweens.Add(projectile, Go.to(projectile.SpriteBtm.transform, 0.5f, new TweenConfig().localRotation(new Vector3(0, 0, 360), false).setIterations(-1)));
            _curEntities.Add(projectile);
            SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(DelayedExplosionProjectile(projectile));
            // A delay of zero or less fires the next shot without yielding.
            if (DelayBetweenShots > 0)
            {
                var timer = 0f;
                while (timer <= DelayBetweenShots)
                {
                    yield return null;
                    timer += Time.fixedDeltaTime;
                }
            }
        }
    }

    private IEnumerator DelayedExplosionProjectile(ProjectileEntity projectile)
    {
        projectile.OnCollideWithUnit += HandleCollideWithUnit;
        // Polls every fixed step until the pool deactivates the projectile, then removes its tween
        // and unsubscribes.
        while (projectile.gameObject.activeSelf)
            yield return null;
        _rotationTweens[projectile].destroy();
        _rotationTweens.Remove(projectile);
        projectile.OnCollideWithUnit -= HandleCollideWithUnit;
    }
    
    private void HandleCollideWithUnit(UnitEntity unit, ProjectileEntity projectile)
    {
        // Collisions with the caster's own team spawn nothing.
        if (unit.TeamIndex == _unitEntity.TeamIndex) return;
        GameObject go = null;
        if (ExplosionRadius > 180f)
        {
            go = ObjectPoolManager.InstantiateGO(ExplosionLargePrefab.gameObject, projectile.transform.position, Quaternion.identity);
        }
        else
        {
            go = ObjectPoolManager.InstantiateGO(ExplosionPrefab.gameObject, projectile.transform.position, Quaternion.identity);
        }
        ExplosionEntity exp = go.GetComponent<ExplosionEntity>();
        // The callback runs before the fields below are set, so Damage, NumberOfHits,
        // DelayBetwHits and FirstHitDelay replace any values it assigned to them.
        if (OnInitialiseFSProjectile != null) OnInitialiseFSProjectile(exp);
        // Damage at skillLvl 3 with 1.5 and a gain of 0.25 per level is 1.5 + 0.25 * 2 = 2.0 of
        // ATK, computed through ModifierTypeHelper.
        exp.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, ExplosionPercentageOfAttack + ExplosionPercentGainPerLvl * (_skillLvl - 1), _unitEntity);
        exp.NumberOfHits = ExplosionNumberOfHitsPerShot;
        exp.DelayBetwHits = ExplosionDelayBetweenHits;
        exp.FirstHitDelay = 0.15f;
        // The explosion radius is Radius plus the caster's radius; ExplosionRadius is not used
        // here.
        exp.Init(_unitEntity, Radius + _unitEntity.Radius, SphereCastLayer);
        // Tracking the explosion keeps IsActive true until it has finished.
        _curEntities.Add(exp);

    }

    #endregion

}
