/*
 * Applies repeated damage to every unit whose collider overlaps the cone's mesh trigger, with
 * particles coloured by the originator's element. Init wakes the rigidbody and queues
 * HandleContinousDamageCoroutine on the fixed-update controller. The trigger callbacks maintain
 * _intersectedColliders, which each damage round reads, and the object recycles itself once its
 * particle system stops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ConeProjectileEntity : FriendshipSkillEntity
{
    [SerializeField]
    Rigidbody _rigidbody;
    [SerializeField]
    MeshCollider _mesh;

    [System.NonSerialized]
    public float PercentOfUnitAtk;
    [System.NonSerialized]
    public int NumberOfHits;
    [System.NonSerialized]
    public float DelayBetwHits;
    [System.NonSerialized]
    public bool ActivateOthersFS;
    [System.NonSerialized]
    public bool AimAtNearest;

    List<Collider> _intersectedColliders = new List<Collider>(10);

    /// <summary>
    /// Indexed by the element's integer value, so it covers element values 0 to 4 only.
    /// </summary>
    public static Color[] ElementColor = { new Color(1f, 0.5f, 0f, 1f), new Color(0f, 0.4f, 1f, 1f),
                                                new Color(0f, 0.5f, 0f, 1f), new Color(1f, 1f, 0.5f, 1f), new Color(0.5f, 0f, 0.5f, 1f)};

    public virtual void Init(UnitEntity originator)
    {
        _originator = originator;
        _rigidbody.WakeUp();

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(HandleContinousDamageCoroutine());
    }


    void OnTriggerEnter(Collider other)
    {
        // A collider is kept only if its axis-aligned bounds also intersect the mesh collider's
        // bounds.
        if (_mesh.bounds.Intersects(other.bounds))
        {
            _intersectedColliders.Add(other);
        }
    }

    void OnTriggerExit(Collider other)
    {
        _intersectedColliders.Remove(other);
    }

    public override void OnObjPoolRecycle()
    {
        _intersectedColliders.Clear();
        base.OnObjPoolRecycle();
    }

    IEnumerator HandleContinousDamageCoroutine()
    {
        // The first step is skipped, giving physics a step to call OnTriggerEnter before the list
        // is first read.
        yield return null;

        Color c = ElementColor[(int)_originator.AssignedUnitData.Elem];
        // Scaling by 0.75 darkens the colour but also scales alpha, so alpha is set back to 1;
        // e.g. (1, 0.5, 0, 1) becomes (0.75, 0.375, 0, 1).
        c *= 0.75f;
        c.a = 1f;
        ParticleSys.startColor = c;
        ParticleSys.Play();

        // NumberOfHits, PercentOfUnitAtk and DelayBetwHits have no defaults and Init does not set
        // them, so the spawner must assign them; with NumberOfHits 0 no damage is dealt and the
        // cone only waits out its particles.
        for (int i = 0; i < NumberOfHits; i++)
        {
            for (int j = 0; j < _intersectedColliders.Count; j++)
            {
                Collider intersectedCollider = _intersectedColliders[j];

                UnitEntity enemyUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(intersectedCollider);
                if (enemyUnit == null)
                    continue;

                if (ActivateOthersFS && enemyUnit.TeamIndex == _originator.TeamIndex)
                {
                    WanJiaQiu wanJiaQiu = enemyUnit as WanJiaQiu;
                    if (wanJiaQiu != null)
                    {
                        // Here the friend skill is triggered with a null argument rather than the
                        // originator.
                        wanJiaQiu.ActivateFriendSkill(null);
                    }
                }
                else if (enemyUnit.TeamIndex != _originator.TeamIndex)
                {
                    Vector2 intersectionPoint = intersectedCollider.ClosestPointOnBounds(transform.position);
                    DamageObject damageObj = _originator.CreateDamageObj(enemyUnit, intersectionPoint, PercentOfUnitAtk, DamageType.FS);

                    if (BeforeFSDamageTarget != null)
                    {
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

            float t = 0f;
            while (t <= DelayBetwHits)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }
        }
        // The list is emptied before the particle wait, so no overlaps are kept after the last
        // round.
        _intersectedColliders.Clear();

        while (ParticleSys.isPlaying)
        {
            yield return null;
        }

        ObjectPoolManager.RecycleToPool(gameObject);
    }
}
