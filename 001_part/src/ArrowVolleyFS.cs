/*
 * Fires fan-shaped volleys of pooled projectiles at a randomly chosen enemy, optionally repeated
 * over several waves. Init seeds a per-unit random generator and creates the projectile pool, so
 * it has to run before Activate. Activate marks the skill busy for half a second and queues
 * ActivateEnumerator on the fixed-update controller. Each wave, the enumerator picks a target and
 * spawns one centre projectile plus mirrored side projectiles, recording each one it spawns.
 * IsActive stays true until the half-second passes and while any recorded projectile is still
 * active, so the AI controller waits for the whole volley.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;

public class ArrowVolleyFS : FriendshipSkillBase
{
    public float Radius = 1;
    public float Speed;
    public float AngleSpread = 17.5f;
    public int NumberOfSideShots = 1;
    public int NumberOfWaves = 1;
    public float DelayBetweenWaves = 10;
    public bool RotateToFacing;
    public bool ProjectilePersistThroughCollision;
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public ProjectileEntity ProjectilePrefab;

    /// <summary>
    /// Holds the projectiles spawned by activations; IsActive empties it once none of them is
    /// active any more.
    /// </summary>
    private List<ProjectileEntity> _curProjectiles = new List<ProjectileEntity>();
    private float _activeTillTime;
    /// <summary>
    /// Seeded from the unit index plus the match's random seed, so the same unit in the same setup
    /// draws the same sequence of target indices.
    /// </summary>
    private UnityRandom _random;

    /// <summary>
    /// Only the noun changes with the object's name; the rest is shared. The count is the centre
    /// shot plus two per side shot, so NumberOfSideShots 2 gives 5. The damage share grows by
    /// level: base 0.5 with 0.1 per level at level 3 gives 0.7, formatted as "70%".
    /// </summary>
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        if (name.Contains("Arrow"))
        {
            return "Fires a fan of " + (1 + NumberOfSideShots * 2) + " arrows centred on a random enemy " +
            NumberOfWaves + " " + (NumberOfWaves > 1 ? "times" : "time") + ", each dealing " +
            ((PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") +
            " of this unit's ATK as damage.";
        }
        else if (name.Contains("Feather"))
        {
            return "Fires a fan of " + (1 + NumberOfSideShots * 2) + " feathers centred on a random enemy " +
            NumberOfWaves + " " + (NumberOfWaves > 1 ? "times" : "time") + ", each dealing " +
            ((PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") +
            " of this unit's ATK as damage.";
        }
        else
        {
            return "Fires a fan of " + (1 + NumberOfSideShots * 2) + " projectiles centred on a random enemy " +
            NumberOfWaves + " " + (NumberOfWaves > 1 ? "times" : "time") + ", each dealing " +
            ((PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") +
            " of this unit's ATK as damage.";
        }
    }
    
    public override bool IsActive
    {
        get
        {
            //Used for AI controller (do not activate until it's finished)
            if (Time.time < _activeTillTime)
                return true;

            // Returns true at the first active projectile. If the scan reaches the last entry with
            // all inactive, it clears the list, and the empty list also ends the while loop.
            while (_curProjectiles.Count > 0)
            {
                for (int i = 0; i < _curProjectiles.Count; ++i)
                {
                    if (_curProjectiles[i].gameObject.activeSelf)
                        return true;

                    if (i == _curProjectiles.Count - 1)
                        _curProjectiles.Clear();
                }
            }
            return false;
        }
    }

    public override void Activate()
    {
        base.Activate();
        // A fixed half-second busy window that covers the time before the enumerator has spawned
        // anything to track.
        _activeTillTime = Time.time + 0.5f;
        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
        // Creates a pool of ten instances of the projectile prefab up front.
        ObjectPoolManager.CreatePool(ProjectilePrefab.gameObject, 10);
    }
    
    /// <summary>
    /// (Fixed Update) Spawns projectiles every fixed update after x amount of time if there are enemies.
    /// </summary>
	private IEnumerator ActivateEnumerator()
	{
        //Shoot two side projectiles at an angle
        yield return Utility.WaitForFixedUpdate;

        UnitEntity target = null;
        for (int waveNum = 0; waveNum < NumberOfWaves; ++waveNum)
        {
            if (waveNum > 0)
            {
                // Adds fixedDeltaTime once per yield. Because the test is <=, at least
                // DelayBetweenWaves of fixed time passes before the next wave fires.
                float delay = 0;
                while (delay <= DelayBetweenWaves)
                {
                    yield return null;
                    delay += Time.fixedDeltaTime;
                }
            }

            // Unity's bool conversion is false once the owner object is destroyed, which ends the
            // remaining waves.
            if (!_unitEntity)
                yield break;

            target = null;
            UnitEntity[] enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
            // Scanning starts at a random index and wraps around, so the first non-null slot from
            // there is chosen. With 4 slots, a random start of 2 and slot 2 empty, slot 3 is
            // chosen.
            int randomIdx = _random.Range(0, enemyUnits.Length);
            for (int i = 0; i < enemyUnits.Length; ++i)
            {
                var targIdx = (i + randomIdx) % enemyUnits.Length;
                if (target == null && enemyUnits[targIdx] != null)
                {
                    target = enemyUnits[targIdx];
                    break;
                }
            }

            // If no enemy slot holds a unit, the coroutine ends and the remaining waves are
            // skipped.
            if (target == null)
                yield break;

            float mainProjectileAngle = 0;
            Vector2 targetDir = target.transform.position - _unitEntity.transform.position;
            // Vector2.Angle is unsigned (0 to 180). Negating it when the target lies to the right
            // turns it into a signed rotation about Z away from up.
            mainProjectileAngle = Vector2.Angle(targetDir, Vector2.up);
            if (targetDir.x > 0)
                mainProjectileAngle *= -1f;

            if (ActivateSkillSfx != null)
            {
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            }

            //Main Projectile
            Vector2 facing = Quaternion.AngleAxis(mainProjectileAngle, Vector3.forward) * Vector3.up;
            var instance = ObjectPoolManager.InstantiateGO(ProjectilePrefab.gameObject, _unitEntity.transform.position);
            var projectile = instance.GetComponent<ProjectileEntity>();
            projectile.ActivateOthersFS = false;
            // Damage comes from the same level formula as the description, taken as a share of the
            // owner's ATK.
            projectile.Init(_unitEntity, facing, Speed, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, (PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1)), _unitEntity), RotateToFacing, 0, ProjectilePersistThroughCollision, Radius, DamageType.FS);
            if (OnInitialiseFSProjectile != null)
                OnInitialiseFSProjectile(projectile);
            // Recorded so that IsActive keeps reporting busy while this projectile is still
            // active.
            _curProjectiles.Add(projectile);

            //Side Projectiles
            float angleOffset = AngleSpread;
            // Each side step widens the offset by one more AngleSpread on both sides. With 17.5
            // and 2 side shots the angles are centre, ±17.5 and ±35, five projectiles in total.
            for (int i = 0; i < NumberOfSideShots; ++i)
            {
                for (int j = 0; j < 2; ++j)
                {
                    // When j is 0 the offset is added to the centre angle; when j is 1 it is
                    // subtracted, mirroring the shot about the aim line.
                    facing = Quaternion.AngleAxis(mainProjectileAngle + (j == 0 ? angleOffset : -angleOffset), Vector3.forward) * Vector3.up;
                    instance = ObjectPoolManager.InstantiateGO(ProjectilePrefab.gameObject, _unitEntity.transform.position);
                    projectile = instance.GetComponent<ProjectileEntity>();
                    projectile.ActivateOthersFS = false;
                    projectile.Init(_unitEntity, facing, Speed, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, (PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1)), _unitEntity), RotateToFacing, 0, ProjectilePersistThroughCollision, Radius, DamageType.FS);
                    if (OnInitialiseFSProjectile != null)
                        OnInitialiseFSProjectile(projectile);
                    _curProjectiles.Add(projectile);
                }
                angleOffset += AngleSpread;
            }
        }

        yield break;
	}
}
