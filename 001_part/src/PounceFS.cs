/*
 * Leaps a creep toward the nearest enemy and deals area damage where it lands. Activate marks the
 * skill active for one animation duration and schedules an enumerator. After one frame, that
 * enumerator picks the closest opposing unit and computes a travel vector capped by Range. It
 * shortens that vector when a teammate occupies the landing spot and something lies on the way.
 * For creeps it then places a temporary collider at the landing point and tweens the creep along
 * the path with a hop of its sprite. It spawns an explosion halfway through and restores the
 * creep's z offset at the end.
 */
using UnityEngine;
using System.Collections;

public class PounceFS : FriendshipSkillBase
{
    public AudioClip LandSfx;
    public LayerMask SphereCastLayer;
    public ExplosionEntity ExplosionPrefab;

    public float PercentageOfUnitAttack = 1;
    public float PercentGainPerLvl = 0.1f;
    public float RadiusToMvtRangeMultiplier = 1;
    public float HitRadius = 50f;
    float _animationDuration = 1f;

    public float Range
    {
        get
        {
            // Half of Radius plus HalfHeight, scaled by the multiplier. For example, Radius 40,
            // HalfHeight 60 and multiplier 1 give a 50-unit cap on travel.
            return ((_unitEntity.Radius + _unitEntity.HalfHeight) / 2) * RadiusToMvtRangeMultiplier;
        }
    }

    bool _isActive;
    float _activeTillTime;
    public override bool IsActive
    {
        get
        {
            // Purely time-based and set once in Activate, so it turns false _animationDuration
            // seconds after activation whatever the enumerator is doing.
            return (Time.time < _activeTillTime);
        }
    }

    public override float CreepNextAttackInSameTurnTimeDelay
    {
        get
        {
            // Reports the full leap length as the delay before a following attack in the same
            // turn.
            return _animationDuration;
        }
    }

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // Example: PercentageOfUnitAttack 1 and PercentGainPerLvl 0.1 at level 3 give 1.2, shown
        // as "120%".
        return "Jump and pounce on an enemy, damaging all enemies around its landing for " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK.";
    }

    public override void Activate()
    {
        base.Activate();
        _activeTillTime = Time.time + _animationDuration;
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
    }

    IEnumerator ActivateEnumerator()
    {
        yield return null;

        UnitEntity enemyTarget = FindNearestTarget();
        Vector3 finalTravelPath = Vector3.zero;

        //raycast to enemy, account for range
        Vector3 direction = enemyTarget.transform.position - _unitEntity.transform.position;
        float directionMagnitude = direction.magnitude;
        // Subtracts the caster's half size and the target's Radius so the caster stops at the
        // target's edge. For example, 200 apart, half size 50 and target Radius 30 give 120, which
        // Range 50 clamps to 50. A non-positive result leaves the path at zero.
        float distToMove = directionMagnitude - ((_unitEntity.Radius + _unitEntity.HalfHeight) / 2) - enemyTarget.Radius;
        if(distToMove > 0)
        {
            finalTravelPath = (direction / directionMagnitude) * Mathf.Clamp(distToMove, 0, Range);
            bool clearPath = true;

            //checking for no blocking ally
            Vector3 pounceToPos = finalTravelPath + _unitEntity.transform.position;
            // Tests the landing spot with a sphere of the caster's half size. Any other unit of
            // the same team there marks the path as not clear; enemies and colliders with no unit
            // are ignored.
            Collider[] overlaps = Physics.OverlapSphere(pounceToPos, (_unitEntity.Radius + _unitEntity.HalfHeight) / 2);
            for (int i = 0; i < overlaps.Length; i++)
            {
                UnitEntity unitEntity = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(overlaps[i]);
                if (unitEntity == null)
                {
                    continue;
                }
                if (unitEntity != _unitEntity && unitEntity.TeamIndex == _unitEntity.TeamIndex)
                {
                    clearPath = false;
                    break;
                }
            }

            // The sphere cast runs only when a teammate occupies the landing spot. Zeroing z keeps
            // the cast in the x-y plane, and the flip check below also reads this flattened
            // direction.
            if(!clearPath)
            {
                //now checking for any obstacles on the way
                direction.z = 0;
                // Casts a sphere of the caster's Radius over the unclamped distToMove, filtered by
                // SphereCastLayer.
                RaycastHit[] sphereHits = Physics.SphereCastAll(_unitEntity.transform.position, _unitEntity.Radius, direction, distToMove, (int)SphereCastLayer);
                for (int i = 0; i < sphereHits.Length; i++)
                {
                    UnitEntity unitEntity = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderCastUnit(sphereHits[i].collider);
                    if (unitEntity == null)
                    {
                        continue;
                    }
                    if (unitEntity == enemyTarget)
                    {
                        continue;
                    }
                    if (unitEntity == _unitEntity)
                    {
                        continue;
                    }
                    //unit indeed is blocked by something
                    direction = sphereHits[i].point - _unitEntity.transform.position;
                    directionMagnitude = direction.magnitude;
                    distToMove = directionMagnitude - ((_unitEntity.Radius + _unitEntity.HalfHeight) / 2);
                    if (distToMove < 0)
                    {
                        finalTravelPath = Vector3.zero;
                    }
                    else
                    {
                        finalTravelPath = (direction / directionMagnitude) * distToMove;
                    }
                    break;
                }
            }
        }

        float travelTime = _animationDuration;
        CreepUnit creep = _unitEntity as CreepUnit;
        // Non-creep casters stop here, after the path is computed but before any collider, sound,
        // tween or damage.
        if (creep == null)
        {
            yield break;
        }

        // A box collider on the SphereCastLayer layer marks the landing point while the leap
        // lasts. It is destroyed at the end, or as soon as the caster is found gone mid-leap.
        GameObject tempColliderGO = new GameObject();
        tempColliderGO.transform.position = finalTravelPath + _unitEntity.transform.position;
        BoxCollider col = tempColliderGO.AddComponent<BoxCollider>();
        // Only x and y are given, so the box has zero depth.
        col.size = new Vector3(creep.Radius, creep.HalfHeight);
        tempColliderGO.layer = Utility.LayerMaskToInt(SphereCastLayer);

        if (creep != null)
        {
            tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            // Shifted 20 along z for the leap and shifted back after landing. These two steps must
            // stay paired or the creep's resting z drifts.
            Vector3 buf = creep.transform.localPosition;
            buf.z -= 20;
            creep.transform.localPosition = buf;
            // Moves the creep by finalTravelPath relative to its current local position over the
            // whole duration.
            Go.to(creep.transform, travelTime, new TweenConfig().localPosition(finalTravelPath, true).setEaseType(EaseType.QuintOut));
            creep.EnableFloatAnimation = false;
            float upHeight = 300f;
            // The sprite rises 300 over 90% of the duration. A second tween starting at half the
            // duration drops it by 300 over 10%, so the two add-tweens overlap between 0.5 and 0.6
            // of the duration.
            Go.to(creep.SpriteParentTransform, _animationDuration * 0.9f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0f, upHeight, 0f))).setEaseType(EaseType.QuintOut));
            Go.to(creep.SpriteParentTransform, _animationDuration * 0.1f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0f, -upHeight, 0f))).setEaseType(EaseType.ExpoOut).setDelay(_animationDuration * 0.5f));

            //Flip check
            if (direction.x > 0)
            {
                // Makes the sprite's x scale positive when moving right and negative when moving
                // left. A zero x direction leaves the scale unchanged.
                if (_unitEntity.Sprite.transform.localScale.x < 0)
                {
                    buf = _unitEntity.Sprite.transform.localScale;
                    buf.x *= -1f;
                    _unitEntity.Sprite.transform.localScale = buf;
                }
            }
            else if (direction.x < 0)
            {
                if (_unitEntity.Sprite.transform.localScale.x > 0)
                {
                    buf = _unitEntity.Sprite.transform.localScale;
                    buf.x *= -1f;
                    _unitEntity.Sprite.transform.localScale = buf;
                }
            }

            float t = 0f;
            // Landing is timed at half the duration in fixed steps, the same point where the drop
            // tween starts.
            while (t <= _animationDuration * 0.5f)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }

            if(_unitEntity == null)
            {
                Destroy(tempColliderGO);
                yield break;
            }

            //Land on the other unit
            tk2dUIAudioManager.Instance.Play(LandSfx);
            // The explosion spawns at the caster's current position, which the travel tween has
            // been moving.
            GameObject go = ObjectPoolManager.InstantiateGO(ExplosionPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
            ExplosionEntity explosion = go.GetComponent<ExplosionEntity>();
            // The hook sees the explosion before its damage, hit settings and Init are applied
            // below.
            if (OnInitialiseFSProjectile != null)
            {
                OnInitialiseFSProjectile(explosion);
            }
            explosion.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, (PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1)), _unitEntity);
            explosion.NumberOfHits = 1;
            explosion.DelayBetwHits = 0;
            // Half the diagonal of the caster's box plus HitRadius. For example, Radius 30 and
            // HalfHeight 40 give 50 + 50 = 100.
            float radius = Mathf.Sqrt(creep.Radius * creep.Radius + creep.HalfHeight * creep.HalfHeight) + HitRadius;
            explosion.Init(_unitEntity, radius, SphereCastLayer);
            //Going back to original place
            creep.EnableFloatAnimation = true;
            // Waits out the second half of the duration before undoing the z shift.
            t = 0f;
            while (t <= _animationDuration * 0.5f)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }
            if (creep != null)
            {
                buf = creep.transform.localPosition;
                buf.z += 20;
                creep.transform.localPosition = buf;
            }
        }
        // When the unit was destroyed mid-leap, it is destroyed before that path's yield break.
        Destroy(tempColliderGO);
    }

    /// <summary>
    /// Returns the opposing unit with the smallest squared distance and skips nulls. Ties keep the
    /// earlier index, and an empty or all-null team returns null.
    /// </summary>
    UnitEntity FindNearestTarget()
    {
        int oppTeamIdx = SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
        UnitEntity[] targetUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(oppTeamIdx);


        UnitEntity target = null;
        float distanceToClosestTarget = float.MaxValue;

        for (int i = 0; i < targetUnits.Length; i++)
        {
            if (targetUnits[i] == null)
            {
                continue;
            }
            Vector3 directionToTarget = targetUnits[i].transform.position - _unitEntity.transform.position;
            float distanceSqrToTarget = directionToTarget.sqrMagnitude;

            if (distanceSqrToTarget < distanceToClosestTarget)
            {
                target = targetUnits[i];
                distanceToClosestTarget = distanceSqrToTarget;
            }
        }

        return target;
    }
}
