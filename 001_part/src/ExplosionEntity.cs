/*
 * Spherical area blast that plays element-coloured particles and, when it has an originator, hits
 * every unit inside its radius NumberOfHits times with the flat Damage value. Each Init overload
 * configures the particle systems from the radius and element, then queues ActivateCoroutine on
 * the fixed-update controller. The coroutine waits FirstHitDelay, runs the damage rounds, waits
 * for the particles to finish and recycles the object. OnObjPoolRecycle hides the element spike
 * effect that Init switched on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ExplosionEntity : FriendshipSkillEntity
{
    [SerializeField]
    protected Rigidbody _rigidbody;
    [SerializeField]
    protected ParticleSystem _glowPS;
    [SerializeField]
    protected ParticleSystem _wavePS;
    [SerializeField]
    protected ParticleSystem[] _spikePS;

    [System.NonSerialized]
    public int NumberOfHits = 1;
    [System.NonSerialized]
    public float DelayBetwHits = 0.05f;
    [System.NonSerialized]
    public int Damage;
    [System.NonSerialized]
    public int VisualIntensity = 1;
    [System.NonSerialized]
    public float FirstHitDelay;

    protected LayerMask _layer;
    protected float _radius;

    /// <summary>
    /// Queues the coroutine with whatever radius, layer and particle settings the instance already
    /// has.
    /// </summary>
    public virtual void Init(UnitEntity originator)
    {
        _originator = originator;
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    public virtual void Init(UnitEntity originator, float radius, LayerMask layer)
    {
        _originator = originator;
        _radius = radius;
        _layer = layer;

        // Particle scale grows with radius above 280, clamped: radius 400 gives 120 × 2 = 240,
        // radius 281 or less gives 2, and radius 1280 or more gives 2000.
        float n = Mathf.Clamp(radius - 280f, 1f, 1000f) * 2f;
        if (ParticleSys != null)
        {
            ParticleSys.transform.localScale = new Vector3(n, n, 1f);
            ParticleSys.startSize = radius * 3.5f;
            ParticleSys.startColor = SolvaraColor.ElementColor1[(int)_originator.AssignedUnitData.Elem];
        }

        if (_glowPS != null)
        {
            _glowPS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
            _glowPS.startSize = radius * 2f;
            // Without a main particle system the glow system stands in, so the coroutine's Play
            // and isPlaying calls still have a target.
            if (ParticleSys == null)
            {
                ParticleSys = _glowPS;
            }
        }

        if (_wavePS != null)
        {
            _wavePS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
            // VisualIntensity is the number of wave particles emitted at once.
            _wavePS.Emit(VisualIntensity);
        }

        // _spikePS holds one entry per element value and only the originator's is switched on, so
        // a non-empty array must cover every element value used.
        if (_spikePS.Length > 0)
        {
            _spikePS[(int)_originator.AssignedUnitData.Elem].gameObject.SetActive(true);
        }

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    /// <summary>
    /// This overload does not set _originator; when that is null the coroutine only plays the
    /// particles and recycles.
    /// </summary>
    public virtual void Init(ElementEnum element, float radius, LayerMask layer)
    {
        _radius = radius;
        _layer = layer;

        float n = Mathf.Clamp(radius - 280f, 1f, 1000f) * 2f;
        if (ParticleSys != null)
        {
            ParticleSys.transform.localScale = new Vector3(n, n, 1f);
            ParticleSys.startSize = radius * 3.5f;
            ParticleSys.startColor = SolvaraColor.ElementColor1[(int)element];
        }

        if (_glowPS != null)
        {
            _glowPS.startColor = SolvaraColor.ElementColor2[(int)element];
            _glowPS.startSize = radius * 2f;
            if (ParticleSys == null)
            {
                ParticleSys = _glowPS;
            }
        }

        if (_wavePS != null)
        {
            _wavePS.startColor = SolvaraColor.ElementColor2[(int)element];
            _wavePS.Emit(VisualIntensity);
        }

        if (_spikePS.Length > 0)
        {
            _spikePS[(int)element].gameObject.SetActive(true);
        }

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    protected IEnumerator ActivateCoroutine()
    {
        yield return null;

        ParticleSys.Play();
        float t = 0f;

        if (_originator == null)
        {
            while (ParticleSys.isPlaying)
            {
                yield return null;
            }
            ObjectPoolManager.RecycleToPool(gameObject);
            yield break;
        }

        for (int i = 0; i < NumberOfHits; i++)
        {
            if (i == 0)
            {
                t = 0f;
                // FirstHitDelay applies only before the first round; with the default 0 the strict
                // check does not wait at all.
                while (t < FirstHitDelay)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }

            // A zero-length sweep amounts to an overlap test of the radius-sized sphere at the
            // current position, filtered by the layer from Init.
            RaycastHit[] hits = Physics.SphereCastAll(transform.position, _radius, transform.up, 0f, (int)_layer);
            for (int j = 0; j < hits.Length; j++)
            {
                UnitEntity enemyUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderCastUnit(hits[j].collider);
                if (enemyUnit == null)
                    continue;

                // FindUnitsInFS is raised for every unit found, allies included, before the team
                // check.
                if (FindUnitsInFS != null)
                {
                    FindUnitsInFS(this, enemyUnit);
                }

                if (enemyUnit.TeamIndex != _originator.TeamIndex)
                {
                    Vector2 intersectionPoint = hits[j].collider.ClosestPointOnBounds(transform.position);
                    // The flat Damage field is passed here, where the other skills pass a percent
                    // of attack.
                    DamageObject damageObj =
                        _originator.CreateDamageObj(enemyUnit, intersectionPoint, Damage, DamageType.FS);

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

            t = 0f;
            while (t <= DelayBetwHits)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }
        }

        // Waits for both the main and the wave systems, so the object is not recycled mid-effect.
        while (ParticleSys.isPlaying || (_wavePS != null && _wavePS.isPlaying))
        {
            yield return null;
        }

        ObjectPoolManager.RecycleToPool(gameObject);
    }

    public override void OnObjPoolRecycle()
    {
        // Every spike effect is turned off so the next Init shows only its own element's.
        for (int i = 0; i < _spikePS.Length; i++)
        {
            _spikePS[i].gameObject.SetActive(false);
        }
        base.OnObjPoolRecycle();
    }
}
