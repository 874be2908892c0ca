/*
 * Lobs an element-coloured projectile to a target point and then deals splash damage to units its
 * sphere trigger overlaps on landing. Init sets up the sprite colour, the trigger and the radii,
 * then hands ActivateCoroutine to the fixed-update controller. The coroutine runs the flight
 * tweens, waits out the flight, enables the trigger and applies NumberOfHits rounds of damage or
 * friend-skill activation. OnTriggerEnter and OnTriggerExit keep _intersectedColliders in step
 * with the trigger, each round reads that list, and the object returns itself to the pool when
 * done.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CatapultEntity : FriendshipSkillEntity
{
    public Transform SpriteParentAnchor;

    [SerializeField]
    SphereCollider _sphereCollider;

    [System.NonSerialized]
    public bool ActivateOthersFS;

    Vector3 _targetPos;
    float _projectileRadius;
    float _splashRadius;

    [System.NonSerialized]
    public float duration = 0.75f;
    [System.NonSerialized]
    public float PercentOfUnitAtk = 0.7f;
    [System.NonSerialized]
    public int NumberOfHits = 1;
    [System.NonSerialized]
    public float DelayBetwHits = 0.05f;

    List<Collider> _intersectedColliders = new List<Collider>(10);

    public virtual void Init(UnitEntity originator, Vector3 targetPos, float percentOfUnitAtk, 
        float splashRadius = 0f, float projectileRadius = 1f)
    {
        _originator = originator;
        PercentOfUnitAtk = percentOfUnitAtk;
        Sprite.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
        // The trigger stays off during flight so nothing registers early; its radius is the splash
        // radius the sprite later grows to.
        _sphereCollider.radius = splashRadius;
        _sphereCollider.enabled = false;

        _projectileRadius = projectileRadius;
        _splashRadius = splashRadius;
        _targetPos = targetPos;
        _intersectedColliders.Clear();

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    public override void OnObjPoolRecycle()
    {
        _intersectedColliders.Clear();
        base.OnObjPoolRecycle();
    }

    private IEnumerator ActivateCoroutine()
    {
        Go.to(transform, duration, new TweenConfig().
            localPosition(_targetPos, false));

        // Scale is reset first so GetBounds measures the unscaled sprite, which is then sized so
        // its half-width equals the projectile radius; e.g. extents.x 50 and radius 1 give scale
        // 0.02.
        Sprite.scale = Vector3.one;
        Bounds bounds = Sprite.GetBounds();
        Sprite.scale = new Vector3(_projectileRadius / bounds.extents.x, _projectileRadius / bounds.extents.x, 1f);

        // The anchor rises 350 units over the first half with ease-out and drops the same amount
        // over the second half with ease-in, tracing an arc above the straight move of the root;
        // both moves are additive, so it ends back at zero.
        float upHeight = 350f;
        SpriteParentAnchor.localPosition = Vector3.zero;
        Go.to(SpriteParentAnchor, duration * 0.5f, new TweenConfig().
            addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0f, upHeight, 0f))).
            setEaseType(EaseType.QuadOut));
        Go.to(SpriteParentAnchor, duration * 0.5f, new TweenConfig().
            addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0f, -upHeight, 0f))).
            setEaseType(EaseType.QuadIn).
            setDelay(duration * 0.5f));

        // During the descent the sprite grows to the splash radius, measured against the same
        // unscaled extents.
        Vector3 scaleTo = new Vector3(_splashRadius / bounds.extents.x, _splashRadius / bounds.extents.x, 1f);
        Go.to(Sprite, duration * 0.5f, new TweenConfig().
            addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(scaleTo, false)).
            setEaseType(EaseType.CircIn).
            setDelay(duration * 0.5f));

        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, 0f, 0.7f, 
            null, 0f, true, EaseType.Linear);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, duration * 0.5f, 1f, 
            null, duration * 0.5f, true, EaseType.CircIn);

        float t = 0f;
        // Counts fixed steps until t passes duration: with 0.75 and a 0.02 step, about 38 steps.
        while (t <= duration)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }
        // After the trigger is enabled, one more step lets physics call OnTriggerEnter for units
        // already under the landing spot before the list is read.
        _sphereCollider.enabled = true;
        yield return null;

        for (int i = 0; i < NumberOfHits; i++)
        {
            for (int j = 0; j < _intersectedColliders.Count; j++)
            {
                Collider intersectedCollider = _intersectedColliders[j];

                UnitEntity enemyUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(intersectedCollider);
                if (enemyUnit == null)
                    continue;

                // Allies count only when ActivateOthersFS is set, and then only WanJiaQiu units,
                // whose friend skill is triggered with the originator; other allies, and all
                // allies when the flag is off, are skipped.
                if (ActivateOthersFS && enemyUnit.TeamIndex == _originator.TeamIndex)
                {
                    WanJiaQiu wanJiaQiu = enemyUnit as WanJiaQiu;
                    if (wanJiaQiu != null)
                    {
                        wanJiaQiu.ActivateFriendSkill(_originator);
                    }
                }
                else if (enemyUnit.TeamIndex != _originator.TeamIndex)
                {
                    Vector2 intersectionPoint = intersectedCollider.ClosestPointOnBounds(transform.position);
                    DamageObject damageObj = _originator.CreateDamageObj(enemyUnit, intersectionPoint, PercentOfUnitAtk, DamageType.FS);

                    if (BeforeFSDamageTarget != null)
                    {
                        // The flag marks the final round, e.g. i == 2 when NumberOfHits is 3.
                        BeforeFSDamageTarget(this, damageObj, i == (NumberOfHits - 1) ? true : false);
                    }
                    _originator.DealDamageToTargetInDmgObj(damageObj);
                    if (AfterFSDamageTarget != null)
                    {
                        AfterFSDamageTarget(this, damageObj, i == (NumberOfHits - 1) ? true : false);
                    }

                    CreateHitEffect(damageObj);
                }
            }

            t = 0f;
            while (t <= DelayBetwHits)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }
        }

        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, 0.6f, 0f,
            null, 0f, true, EaseType.Linear);

        ObjectPoolManager.RecycleToPool(gameObject, 0.6f);
    }

    void OnTriggerEnter(Collider other)
    {
        _intersectedColliders.Add(other);
    }

    void OnTriggerExit(Collider other)
    {
        _intersectedColliders.Remove(other);
    }
}
