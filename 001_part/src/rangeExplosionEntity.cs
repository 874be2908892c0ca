/*
 * Delivers an area attack. After an optional travel delay it enables a sphere trigger, waits for
 * overlaps to register, then hits the units in range a set number of times before going back to
 * the pool. Init sets the radius, sprite scale and particle settings, clears the overlap list and
 * schedules ActivateCoroutine on the fixed-update controller. OnTriggerEnter and OnTriggerExit
 * keep _intersectedColliders current while the collider is on, and the coroutine reads that list
 * on each pass. OnObjPoolRecycle undoes the sprite scaling, so the next Init multiplies from the
 * prefab scale.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RangeExplosionEntity : FriendshipSkillEntity {
    [SerializeField]
    protected SphereCollider _sphereCollider;
    [SerializeField]
    protected Rigidbody _rigidbody;
    [SerializeField]
    private tk2dSprite SpriteBtm;
    [SerializeField]
    private tk2dSprite SpriteTop;
    [System.NonSerialized]
    public bool ActivateOthersFS;

    protected float _speed;
    protected bool _rotateToFacing;
    protected float _radius;
    /// <summary>
    /// Colliders currently inside the sphere trigger, kept up to date by the trigger callbacks;
    /// cleared in Init and on recycle so a pooled instance does not carry old overlaps.
    /// </summary>
    private List<Collider> _intersectedColliders = new List<Collider>(10);
    protected float _percentOfUnitAtk;
    protected float _splashRadius;
    protected Vector2 _curDirection;
    protected float _initTime;
    protected float _travelTime;
    protected Vector3 _initSpriteBtmScale, _initSpriteTopScale;
    /// <summary>
    /// Set once Init has scaled the sprites; OnObjPoolRecycle restores scales only when this is
    /// true, so recycling an instance that was never initialised does not set the sprites to the
    /// default zero vectors.
    /// </summary>
    private bool _spriteScaled;
    [System.NonSerialized]
    public int NumberOfHits = 1;
    [System.NonSerialized]
    public float DelayBetwHits = 0.05f;

    public virtual void Init(UnitEntity originator, Vector2 initialDirection, float speed, float percentOfUnitAtk, bool rotateToFacing = false, float splashRadius = 0f, float radius = 1f
    , float travelTime = 0f) {
        _curDirection = initialDirection;
        _speed = speed;
        _originator = originator;
        _percentOfUnitAtk = percentOfUnitAtk;
        _rotateToFacing = rotateToFacing;
        _radius = radius;
        _splashRadius = splashRadius;
        _travelTime = travelTime;

        if (SpriteBtm != null) {
            SpriteBtm.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
            // Captures the unscaled size before multiplying by _radius; for radius 2 a scale of
            // (1,1,1) becomes (2,2,2), and the recycle step puts it back.
            _initSpriteBtmScale = SpriteBtm.scale;
            SpriteBtm.scale *= _radius;
            SpriteBtm.gameObject.SetActive(true);
        }

        if (SpriteTop != null) {
            _initSpriteTopScale = SpriteTop.scale;
            SpriteTop.scale *= _radius;
        }
        _spriteScaled = true;

        if (ParticleSys != null) {
            // Lifetime covers every hit plus a tail: with 1 hit and a 0.05 s delay it is
            // (1+1)*0.05+0.7 = 0.8 s. NumberOfHits and DelayBetwHits must be set before Init for
            // this value to match them.
            ParticleSys.startLifetime = (NumberOfHits + 1) * DelayBetwHits + 0.7f;
            ParticleSys.startSize = _splashRadius;
            ParticleSys.startColor = SolvaraColor.ElementColor1[(int)_originator.AssignedUnitData.Elem];
        }

        _sphereCollider.radius = _splashRadius;
        // The collider stays off until the travel time has passed, so nothing registers as
        // overlapping early.
        _sphereCollider.enabled = false;
        _intersectedColliders.Clear();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    private void OnTriggerEnter(Collider other) {
        _intersectedColliders.Add(other);
    }

    private void OnTriggerExit(Collider other) {
        _intersectedColliders.Remove(other);
    }

    protected IEnumerator ActivateCoroutine() {
        yield return null;
        ParticleSys.Play();
        float t = 0f;
        while (t <= _travelTime) {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        _sphereCollider.enabled = true;
        ParticleSys.Play();
        t = 0f;
        while (t <= 0.3f) {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        // Each pass rescans the live overlap list, so units that enter or leave between passes are
        // picked up or dropped; only the last pass is flagged true to the before and after hooks.
        for (int i = 0 ; i < NumberOfHits; i++) {
            for (int j = 0; j < _intersectedColliders.Count; j++) {
                Collider other = _intersectedColliders[j];
                var unit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(other);
                if (unit == null) continue;

                if (FindUnitsInFS != null) {
                    FindUnitsInFS(this, unit);
                }

                // With ActivateOthersFS set, allied WanJiaQiu units trigger their own friend skill
                // instead of taking damage; only units on other teams are damaged, and other
                // allies are ignored.
                if (ActivateOthersFS && unit.TeamIndex == _originator.TeamIndex) {
                    var wanjiaqiu = unit as WanJiaQiu;
                    if (wanjiaqiu != null) {
                        wanjiaqiu.ActivateFriendSkill(_originator);
                    }
                } else if (unit.TeamIndex != _originator.TeamIndex) {
                    Vector2 hitPos = other.ClosestPointOnBounds(transform.position);
                    DamageObject dmgObj = _originator.CreateDamageObj(unit, hitPos, _percentOfUnitAtk, DamageType.FS);

                    if (BeforeFSDamageTarget != null) {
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

        // Waits for the particle effect to finish so that the pooled object is not recycled in the
        // middle of the effect.
        while (ParticleSys.isPlaying) {
            yield return null;
        }
        ObjectPoolManager.RecycleToPool(gameObject);
    }

    public override void OnObjPoolRecycle () {
        _intersectedColliders.Clear();
        if (_spriteScaled) {
            if (SpriteBtm != null) SpriteBtm.scale = _initSpriteBtmScale;
            if (SpriteTop != null) SpriteTop.scale = _initSpriteTopScale;
            _spriteScaled = false;
        }
        base.OnObjPoolRecycle ();
    }
}
