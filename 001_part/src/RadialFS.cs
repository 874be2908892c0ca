/*
 * Fires one or more waves of projectiles fanned around the caster, optionally aimed at an opposing
 * unit. Activate marks a half-second active window and schedules an enumerator. After one fixed
 * update, that enumerator picks a start angle for each wave and spawns NumberOfShots pooled
 * projectiles stepping by AngleSpread / NumberOfShots, recording each in _curProjectiles. IsActive
 * stays true while that list is non-empty. The enumerator clears the list once every tracked
 * projectile's object is inactive, or when the caster is gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RadialFS : FriendshipSkillBase
{
    public float Radius = 1f;
    public float AngleSpread = 360f;
    public float Speed;
    public bool RotateToFacing;
    public bool ProjectilePersistThroughCollision;
    public bool Direct;
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public float AngleOffset;
    public float SplashRadius;
    public int NumberOfShots = 8;
    public float DelayBetweenShots;
    public int NumberOfWaves = 1;
    public float DelayBetweenWaves = 10f;
    public bool ActivateOthersFS;
    public ProjectileEntity ProjectilePrefab;


    float _activeTillTime;

    /// <summary>
    /// Shared by every running enumerator of this component and by IsActive, so overlapping
    /// activations add to and clear the same list.
    /// </summary>
    List<ProjectileEntity> _curProjectiles = new List<ProjectileEntity>();

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        if (NumberOfShots == 1)
        {
            return "Fires " + (NumberOfWaves * NumberOfShots) + " large missiles, each dealing " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK as damage.";
        }
        return "Shoots " + NumberOfWaves + " wave(s) of " + NumberOfShots + " projectiles at fixed directions around this unit, each dealing " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") +" of this unit's ATK as damage.";
    }

    public override bool IsActive {
        get {
            // True for half a second after Activate, then for as long as projectiles remain
            // tracked.
            if (Time.time < _activeTillTime)
            {
                return true;
            }
            if (_curProjectiles.Count > 0)
            {
                return true;
            }
            return false;
        }
    }

    public override void Activate()
    {
        base.Activate();
        _activeTillTime = Time.time + 0.5f;
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(ProjectilePrefab.gameObject, 50);
    }

    IEnumerator ActivateEnumerator()
    {
        yield return Utility.WaitForFixedUpdate;

        // For example, a spread of 360 and 8 shots give 45° steps, so the shots sit at offsets 0°
        // to 315°.
        float angleIncrements = AngleSpread / (float)NumberOfShots;

        for (int waveNum = 0; waveNum < NumberOfWaves; waveNum++)
        {
            if(waveNum > 0)
            {
                float t = 0f;
                while (t <= DelayBetweenWaves)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }

            // A destroyed caster stops further waves. The list is cleared so that IsActive falls
            // back to the time window alone.
            if(!_unitEntity)
            {
                _curProjectiles.Clear();
                yield break;
            }
            
            float directedAngleOffset = 0;
            if (Direct)
            {
                //get from which team
                UnitEntity[] _teamUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
                // Scans from a random index, wrapping around, and takes the first non-null
                // opposing unit, so the unit aimed at varies between waves.
                int randomEnumerationOffs = UnityRandom.Instance.Range(0, _teamUnits.Length);
                for (int i = 0; i < _teamUnits.Length; i++)
                {
                    int enumerationNum = (randomEnumerationOffs + i)%_teamUnits.Length;
                    if (_teamUnits[enumerationNum] != null && _teamUnits[enumerationNum].transform != null)
                    {
                        Vector2 unitDirection = _teamUnits[enumerationNum].transform.position - _unitEntity.transform.position;
                        // The angle from up is unsigned, so it is negated for targets to the right
                        // to act as a z rotation toward them. For example, a target straight right
                        // gives 90, then -90, and rotating up by -90° gives (1, 0).
                        directedAngleOffset = Vector2.Angle(unitDirection, Vector2.up);
                        if(unitDirection.x > 0)
                        {
                            directedAngleOffset *= -1;
                        }
                        break;
                    }
                }
            }
            


            // AngleOffset is added on top of the aim, so Direct with a zero offset sends the first
            // shot straight at the chosen unit.
            float angle = AngleOffset + directedAngleOffset;

            if(ActivateSkillSfx != null)
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);

            for (int bulletNum = 0; bulletNum < NumberOfShots; bulletNum++)
            {
                Vector2 facing = (Vector2)(Quaternion.AngleAxis(angle, Vector3.forward) * (Vector3.up));

                GameObject go = ObjectPoolManager.InstantiateGO(ProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
                ProjectileEntity projectile = go.GetComponent<ProjectileEntity>();
                projectile.ActivateOthersFS = ActivateOthersFS;
                // Damage is the caster's ATK scaled by the level-adjusted percentage, computed
                // again for each shot.
                projectile.Init(_unitEntity, facing, Speed, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity),
                    RotateToFacing, SplashRadius, ProjectilePersistThroughCollision, Radius, DamageType.FS);

                if (OnInitialiseFSProjectile != null)
                {
                    OnInitialiseFSProjectile(projectile);
                }
                
                _curProjectiles.Add(projectile);

                // A positive DelayBetweenShots spaces shots by fixed-step time; zero fires the
                // whole wave in a single step.
                if (DelayBetweenShots > 0)
                {
                    float t = 0f;
                    while (t <= DelayBetweenShots)
                    {
                        yield return null;
                        t += Time.fixedDeltaTime;
                    }
                }

                angle += angleIncrements;
            }
        }
        bool _hasActiveProjectile = true;
        while (_hasActiveProjectile)
        {
            // Breaks at the first active projectile. Only reaching the last index while it is
            // inactive ends the wait, which is re-checked once per frame.
            for (int i = 0; i < _curProjectiles.Count; i++)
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

    
}
