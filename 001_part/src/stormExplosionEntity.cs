/*
 * Plays a storm that drops a sprite in from above over one second, then explodes. At that point
 * the sphere trigger turns on, and each unit inside it is processed at most once across all hit
 * passes before the object recycles. Init scales and colours the particle systems, offsets the
 * sprite, resets the per-use collections and schedules ActivateCoroutine. The trigger callbacks
 * keep _intersectedColliders current, and _hitUnitBefore prevents repeat processing of the same
 * unit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StormExplosionEntity : FriendshipSkillEntity {
    public AudioClip ExplodeSfx;
    public ParticleSystem StormPS;
    [SerializeField]
    private SphereCollider _sphereCollider;

    [System.NonSerialized]
    public bool ActivateOthersFS;
    private Vector3 _initSpriteScale;
    private float _initAlpha;
    [SerializeField]
    protected ParticleSystem _glowPS;
    [SerializeField]
    protected ParticleSystem _wavePS;
    /// <summary>
    /// Units already processed in this explosion. HashSet.Add returns false for a repeat, so later
    /// passes reach only units that entered after the earlier passes.
    /// </summary>
    private HashSet<UnitEntity> _hitUnitBefore = new HashSet<UnitEntity>();
    private List<Collider> _intersectedColliders = new List<Collider>(10);
    [System.NonSerialized]
    public int Damage;
    [System.NonSerialized]
    public int NumberOfHits = 1;
    [System.NonSerialized]
    public float DelayBetwHits = 0.05f;
    
    public virtual void Init(UnitEntity originator, Vector3 targetPos, int damage, int numberOfHits, float explosionRadius) {
        _originator = originator;
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, 0f, 1f);

        _sphereCollider.radius = explosionRadius;
        _sphereCollider.enabled = false;

        Damage = damage;
        NumberOfHits = numberOfHits;
        // Offsets the sprite by (500,1500) so that the coroutine can tween it back to local zero
        // over one second.
        Sprite.transform.position += new Vector3(500f,1500f, 0f);
        Sprite.color = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
        
        // Particle scale grows with the radius above 280 and is at least 1 before doubling: a
        // radius of 300 gives 20*2 = 40, and a radius of 200 clamps to 1 and gives 2.
        float scaleFactor = Mathf.Clamp(explosionRadius - 280f, 1f, 1000f) * 2;
        if (StormPS != null) {
            StormPS.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1f);
            StormPS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
        }

        if (ParticleSys != null) {
            ParticleSys.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1f);
            ParticleSys.startSize = explosionRadius * 3.5f;
            ParticleSys.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
        }

        if (_glowPS != null) {
            _glowPS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
            _glowPS.startSize = explosionRadius * 2.5f;
            if (ParticleSys == null) {
                // The glow system stands in as ParticleSys when none is assigned, since the
                // coroutine plays ParticleSys without a null check.
                ParticleSys = _glowPS;
            }
        }

        if (_wavePS != null) {
            _wavePS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
        }

        _hitUnitBefore.Clear();
        _intersectedColliders.Clear();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    public override void OnObjPoolRecycle () {
        _hitUnitBefore.Clear();
        _intersectedColliders.Clear();
        base.OnObjPoolRecycle ();
    }

    private IEnumerator ActivateCoroutine() {
        Go.to(Sprite.transform, 1f, new TweenConfig().localPosition(Vector3.zero));
        StormPS.Play();
        float t = 0f;
        while (t <= 1f) {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        StormPS.Stop();
        _sphereCollider.enabled = true;
        ParticleSys.Play();
        _wavePS.Emit(1);
        tk2dUIAudioManager.Instance.Play(ExplodeSfx);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, .6f, 0f, null);
        // Waits one step so that the trigger callbacks can fill the overlap list after the
        // collider is enabled.
        yield return null;

        for (int i = 0 ; i < NumberOfHits; i++) {
            for (int j = 0; j < _intersectedColliders.Count; j++) {
                Collider other = _intersectedColliders[j];
                var unit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(other);
                // Skips colliders that are not units and units already processed in this
                // explosion, so NumberOfHits adds passes but does not repeat damage on the same
                // unit.
                if (unit == null || !_hitUnitBefore.Add(unit)) continue;

                // Allied WanJiaQiu units trigger their friend skill when ActivateOthersFS is set;
                // only units on other teams take damage.
                if (ActivateOthersFS && unit.TeamIndex == _originator.TeamIndex) {
                    var wanjiaqiu = unit as WanJiaQiu;
                    if (wanjiaqiu != null) {
                        wanjiaqiu.ActivateFriendSkill(_originator);
                    }
                } else if (unit.TeamIndex != _originator.TeamIndex) {
                    Vector2 hitPos = other.ClosestPointOnBounds(transform.position);
                    DamageObject dmgObj = _originator.CreateDamageObj(unit, hitPos, 
                        Damage, DamageType.FS);

                    if (BeforeFSDamageTarget != null) {
                        // Only the final pass is flagged true to the before and after hooks.
                        BeforeFSDamageTarget(this, dmgObj, i == NumberOfHits - 1? true : false);
                    }

                    _originator.DealDamageToTargetInDmgObj(dmgObj);

                    if (AfterFSDamageTarget != null) {
                        AfterFSDamageTarget(this, dmgObj, i == NumberOfHits - 1? true : false);
                    }

                    CreateHitEffect(dmgObj);
                }
            }

            t = 0f;
            while (t <= DelayBetwHits) {
                yield return null;
                t += Time.fixedDeltaTime;
            }

        }

        // Recycling is deferred by 1.1 s, which leaves time for the sprite fade and the particles.
        ObjectPoolManager.RecycleToPool(gameObject, 1.1f);
    }

    private void OnTriggerEnter(Collider other) {
        _intersectedColliders.Add(other);
    }

    private void OnTriggerExit(Collider other) {
        _intersectedColliders.Remove(other);
    }
}
