/*
 * Fires homing ice projectiles at random enemies, each dealing a level-scaled share of the
 * caster's ATK. When a projectile is about to deal damage, it spawns a blast and delays the
 * target: a creep gets one random attack skill's cooldown raised, and a player unit gets its
 * special-skill wait lengthened. IsActive stays true while the enumerator is firing and until
 * every tracked projectile has gone inactive. Init pre-sizes pools for projectiles and blasts to
 * NumberOfShots each.
 */
using System.Collections.Generic;
using UnityEngine;

public class IceBlastSS : SpecialSkillBase {

    public HomingProjectileEntity ProjectilePrefab;
    public ParticleSystem BlastPrefab;
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public int NumberOfShots = 3;
    public int TurnsDelayed = 2;

    /// <summary>
    /// Projectiles fired by the current activation; the enumerator polls them for activity and
    /// clears the list once all are inactive.
    /// </summary>
    private List<ProjectileEntity> _curProjectiles = new List<ProjectileEntity>();
    /// <summary>
    /// Set to float.MaxValue while shots are being fired and to 0 once firing ends or the caster is
    /// gone, so IsActive cannot drop to false between shots.
    /// </summary>
    private float _activeTillTime;
    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false) {
        return "Fires " + NumberOfShots + " icy " + (NumberOfShots > 1 ? "orbs" : "orb") + " at random enemies, dealing " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK as damage and increases the cooldown of a random skill by " + TurnsDelayed + (TurnsDelayed > 1 ? " turns." : " turn.");
    }

    public override bool IsActive {
        get {
            // The time check covers the gap before the first projectile is added, when the list is
            // still empty.
            if (Time.time < _activeTillTime) return true;
            if (_curProjectiles.Count > 0) return true;

            return false;
        }
    }

    public override void Activate() {
        base.Activate();
        _activeTillTime = float.MaxValue;
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl) {
        base.Init(unitEntity, skillLvl);

        ObjectPoolManager.CreatePool(ProjectilePrefab.gameObject, NumberOfShots);
        ObjectPoolManager.CreatePool(BlastPrefab.gameObject, NumberOfShots);

        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    }

    private System.Collections.IEnumerator ActivateEnumerator() {
         // Waits one fixed update before firing begins.
         yield return Utility.WaitForFixedUpdate;
         for (int i = 0; i < NumberOfShots; i++) {
            // If the caster is destroyed mid-volley, firing stops and IsActive falls back to the
            // projectile count alone.
            if (!_unitEntity) { _activeTillTime = 0f; yield break; }

            float angle = 0;
            var opposingUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
            // Target choice uses the shared UnityRandom.Instance, while the cooldown roll in the
            // damage handler uses this unit's seeded _random.
            int randomIndex = UnityRandom.Instance.Range(0, opposingUnits.Length);
            // Scans from the random index with wrap-around and aims at the first living enemy; if
            // none is found, angle stays 0 and the shot goes straight up.
            for (int j = 0; j < opposingUnits.Length; j++) {
                int idx = (j + randomIndex) % opposingUnits.Length;
                if (opposingUnits[idx] != null && opposingUnits[idx].transform != null) {
                    Vector2 direction = (Vector2)(opposingUnits[idx].transform.position - _unitEntity.transform.position);
                    angle = Vector2.Angle(direction, Vector2.up);
                    // Vector2.Angle is unsigned, and a positive rotation about z turns up towards
                    // the left, so targets on the right need a negative angle, e.g. a target
                    // directly right gives 90, then -90, which rotates up to (1,0).
                    if (direction.x > 0) angle *= -1;
                    break;
                }
            }

            Vector2 shootDirection = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up;

            var obj = ObjectPoolManager.InstantiateGO(ProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
            var projectile = obj.GetComponent<HomingProjectileEntity>();
            ((ProjectileEntity)projectile).Init(_unitEntity, shootDirection, 700, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity), false, 0f, false, 1f, DamageType.SS);
            projectile.BeforeFSDamageTarget += HandleBeforeFSDamageTarget;
            _curProjectiles.Add(projectile);
        }

        _activeTillTime = 0f;
        bool _hasActiveProjectile = true;
        // Polls each frame: the loop ends when the list is empty, or when the scan reaches the
        // last projectile without finding an active one.
        while (_hasActiveProjectile) {
            if (_curProjectiles.Count == 0) _hasActiveProjectile = false;

            for (int i = 0;  i < _curProjectiles.Count; i++)
            {
                if (_curProjectiles[i].gameObject.activeSelf)
                {
                    _hasActiveProjectile = true;
                    break;
                }
                else if (i == _curProjectiles.Count - 1)
                {
                    _hasActiveProjectile = false;
                }
            }

            yield return null;
        }

        _curProjectiles.Clear();
    }

    private void HandleBeforeFSDamageTarget(FriendshipSkillEntity entity, DamageObject dmgObj, bool lastHit) {
        var go = ObjectPoolManager.InstantiateGO(BlastPrefab.gameObject, entity.transform.position, Quaternion.identity);
        // The blast is spawned at the projectile's position and handed straight back to the pool
        // with 1 as its second argument.
        ObjectPoolManager.RecycleToPool(go, 1);

        //affect attack skill cd
        var creepUnit = dmgObj.Target as CreepUnit;
        if (creepUnit) {
            int idx = _random.Range(0, creepUnit.FSSkills.Length);
            // A skill whose current cooldown is already above its configured Cd is left unchanged,
            // and the hit adds no further delay.
            if (creepUnit.AttackSkillsCooldown[idx] > creepUnit.AssignedCreepUnitData.FS[idx].Cd) return; //do not let skill go past its cooldown
            creepUnit.IncreaseAtkCd(TurnsDelayed, idx);
        } else {
            // Player units have no attack-skill cooldowns here, so their special-skill wait is
            // lengthened instead.
            var wanJiaQiu = dmgObj.Target as WanJiaQiu;
            if (wanJiaQiu) {
                wanJiaQiu.SpecialSkillTurnsBeforeUsable += TurnsDelayed; //use special skill delay instead of FS
            }
        }
    }

}
