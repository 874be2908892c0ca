/*
 * Moves a pooled projectile in a straight line and turns trigger contacts into damage,
 * friend-skill activation or callbacks. Init stores the shot's parameters and tints it by element.
 * It also records each visual and collider size before multiplying it by the radius, and disables
 * the collider, which FixedUpdate re-enables after 0.1 s. FixedUpdate reapplies velocity and calls
 * CleanUp off-screen or after 5 s. OnTriggerEnter passes through allies and damages enemies,
 * removing the shot unless it persists. CleanUp restores the recorded sizes and recycles the
 * object, with _isActive making it run once per use.
 */
using UnityEngine;

public class ProjectileEntity : FriendshipSkillEntity
{

    public tk2dSprite SpriteBtm;

    public tk2dSprite SpriteTop;

    public SphereCollider SphereCol;

    public System.Action<UnitEntity, ProjectileEntity> OnCollideWithUnit;

    private Rigidbody _cachedRigidbody;

    protected float _speed;

    protected bool _rotateToFacing;
    protected float _radius;
    protected float _splashRadius;
    protected bool _persistThroughCollision;

    protected int _damage;
    protected DamageType _dmgType;
    /// <summary>
    /// Captured at Init so a hit can still pick an element after the originator is gone.
    /// </summary>
    private ElementEnum _elemIfOriginatorKilled;

    protected Vector2 _curDirection;

    protected float _initTime;

    protected float _initSphereColRadius;
    protected float _initParticleSysStartSize;
    protected Vector3 _initSpriteBtmScale;
    protected Vector3 _initSpriteTopScale;

    [System.NonSerialized]
    public bool ActivateOthersFS = false;

    [System.NonSerialized]
    public int DirectDamageIncrease = 0;

    protected bool _isActive = true;

    /// <summary>
    /// Hides the inherited rigidbody accessor and keeps looking the component up until a non-null
    /// one is cached.
    /// </summary>
    public Rigidbody rigidbody
    {
        get
        {
            if (_cachedRigidbody == null)
            {
                _cachedRigidbody = base.rigidbody;
            }
            return _cachedRigidbody;
        }
    }

    public virtual void Init(UnitEntity originator, Vector2 initialDirection, float speed, int damage, bool rotateToFacing = false, float splashRadius = 0f, bool persist = false, float radius = 1, DamageType dmgType = DamageType.FS)
    {
        _curDirection = initialDirection;
        _speed = speed;
        _originator = originator;
        _damage = damage;
        _dmgType = dmgType;
        _elemIfOriginatorKilled = originator.AssignedUnitData.Elem;
        _rotateToFacing = rotateToFacing;
        _splashRadius = splashRadius;
        _radius = radius;
        _persistThroughCollision = persist;
        // Reset on each Init because pooled instances are reused.
        DirectDamageIncrease = 0;

        if (rotateToFacing)
        {
            rigidbody.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(_curDirection.y, _curDirection.x) * Mathf.Rad2Deg - 90f);
        }

        if (ParticleSys != null)
        {
            ParticleSys.startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(originator.AssignedUnitData.Elem);
            ParticleSys.Play();
        }

        _isActive = true;

        if (SpriteBtm != null)
        {
            SpriteBtm.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
            _initSpriteBtmScale = SpriteBtm.scale;
            // Multiplying the live scale means Init expects unscaled values, which CleanUp
            // restores.
            SpriteBtm.scale *= _radius;
            SpriteBtm.gameObject.SetActive(true);
        }
        if (SpriteTop != null)
        {
            _initSpriteTopScale = SpriteTop.scale;
            SpriteTop.scale *= _radius;
        }
        if (SphereCol != null)
        {
            _initSphereColRadius = SphereCol.radius;
            SphereCol.radius *= _radius;
        }
        if (collider)
        {
            collider.enabled = false; // delay enable collider
        }
        if (ParticleSys != null)
        {
            _initParticleSysStartSize = ParticleSys.startSize;
            ParticleSys.startSize *= _radius;
        }

        _initTime = Time.fixedTime;
    }

    /// <summary>
    /// Scales from the sizes recorded in Init, so repeated calls don't compound. A collider of
    /// radius 0.5 fired with radius 2 is 1.0, and SetRadius(3) then makes it 1.5, not 3.0. This
    /// relies on Init having run first.
    /// </summary>
    public void SetRadius(float radius){
        _radius = radius;

        if (SpriteBtm != null)
        {
            SpriteBtm.scale = _initSpriteBtmScale * _radius;
        }
        if (SpriteTop != null)
        {
            SpriteTop.scale = _initSpriteTopScale * _radius;
        }
        if (SphereCol != null)
        {
            SphereCol.radius = _initSphereColRadius * _radius;
        }
        if (ParticleSys != null)
        {
            ParticleSys.startSize = _initParticleSysStartSize * _radius;
        }
    }

    public void Destroy()
    {
        CleanUp();
    }

    protected virtual void FixedUpdate()
    {
        if (!_isActive)
        {
            return;
        }

        // Init disables the collider, so contacts can only start 0.1 s after spawn.
        if (_initTime + 0.1f < Time.fixedTime)
        {
            if (collider && collider.enabled == false)
            {
                collider.enabled = true;
            }
        }

        rigidbody.velocity = _curDirection * _speed;

        // The play area is x 0 to 1200 and y 0 to 2000 in world units.
        if (transform.position.x < 0 ||
            transform.position.x > 1200f ||
            transform.position.y < 0 ||
            transform.position.y > 2000f)
        {
            // Gone offscreen
            CleanUp();
        }

        // The 5 s lifetime cap applies even while the shot is still on-screen.
        if (Time.fixedTime - _initTime > 5f)
        {
            CleanUp();
        }
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        if (!_isActive)
        {
            CleanUp();
            return;
        }

        UnitEntity unitEntity = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(other);

        if (unitEntity == null)
        {
            return;
        }

        // Allies never take damage and never end the shot; they only get the optional friend-skill
        // activation and the collide callback.
        if (unitEntity.TeamIndex == _originator.TeamIndex)
        {
            if (ActivateOthersFS)
            {
                WanJiaQiu wanjiaQiu = unitEntity as WanJiaQiu;
                if (wanjiaQiu != null)
                {
                    wanjiaQiu.ActivateFriendSkill(_originator);
                }
            }

            if (OnCollideWithUnit != null)
            {
                OnCollideWithUnit(unitEntity, this);
            }
            return;
        }

        // A shot with zero or negative damage skips the damage step but still fires the callback
        // and is removed on impact.
        if (_damage > 0)
        {
            if (_originator != null)
            {
                Vector3 pointRef = other.ClosestPointOnBounds(transform.position);

                DamageObject dmgObj = _originator.CreateDamageObj(unitEntity, pointRef, _damage, _dmgType);
                dmgObj.AdditionalDmg += DirectDamageIncrease;

                if (BeforeFSDamageTarget != null)
                {
                    BeforeFSDamageTarget(this, dmgObj, true);
                }

                _originator.DealDamageToTargetInDmgObj(dmgObj);

                if (AfterFSDamageTarget != null)
                {
                    AfterFSDamageTarget(this, dmgObj, true);
                }

                CreateHitEffect(dmgObj);
            }
            else
            {
                // Without an originator, the target is recorded as its own originator and the
                // element comes from the value captured at Init. Damage is then applied with
                // TakeDamage on the target directly.
                DamageObject dmgObj = new DamageObject
                {
                    WorldPos = other.ClosestPointOnBounds(transform.position),
                    Originator = unitEntity,
                    Target = unitEntity,
                    DamageType = _dmgType,
                    Element = _elemIfOriginatorKilled,
                    OriginalDmg = _damage,
                    AdditionalDmg = DamageObject.CalculateAdditionalDamageFromElemToElem(_damage, _elemIfOriginatorKilled, unitEntity.AssignedUnitData.Elem),
                };
                dmgObj.AdditionalDmg += DirectDamageIncrease;

                if (BeforeFSDamageTarget != null)
                {
                    BeforeFSDamageTarget(this, dmgObj, true);
                }

                dmgObj.Target.TakeDamage(dmgObj);

                if (AfterFSDamageTarget != null)
                {
                    AfterFSDamageTarget(this, dmgObj, true);
                }

                CreateHitEffect(dmgObj);
            }
        }

        if (OnCollideWithUnit != null)
        {
            OnCollideWithUnit(unitEntity, this);
        }

        if (!_persistThroughCollision)
        {
            CleanUp();
        }
    }

    public virtual void CleanUp()
    {
        if (!_isActive)
        {
            return;
        }

        // Sizes are restored before recycling so the next Init records unscaled values; otherwise
        // each reuse would multiply the radius again.
        if (SpriteBtm != null)
        {
            SpriteBtm.scale = _initSpriteBtmScale;
        }
        if (SpriteTop != null)
        {
            SpriteTop.scale = _initSpriteTopScale;
        }
        if (SphereCol != null)
        {
            SphereCol.radius = _initSphereColRadius;
        }
        if (ParticleSys != null)
        {
            ParticleSys.startSize = _initParticleSysStartSize;
        }

        _isActive = false;

        // World-space particles stay where they are when emission stops. So the bottom sprite is
        // hidden and recycling waits startLifetime for them to expire, while local-space systems
        // are recycled at once.
        if (ParticleSys != null && ParticleSys.simulationSpace == ParticleSystemSimulationSpace.World)
        {
            ParticleSys.Stop();
            if (SpriteBtm != null)
            {
                SpriteBtm.gameObject.SetActive(false);
            }
            ObjectPoolManager.RecycleToPool(gameObject, ParticleSys.startLifetime);
        }
        else
        {
            ObjectPoolManager.RecycleToPool(gameObject);
        }
    }
}
