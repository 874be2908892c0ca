/*
 * Makes a straight projectile whose collider, both sprites and damage grow with the distance flown
 * from its spawn point. Init records the spawn position and the collider's pre-Init radius. Each
 * fixed tick turns the distance into a growth factor and rescales from those stored sizes, and a
 * hit multiplies damage by the same factor. The shot is removed when it leaves the play area, or
 * on its first enemy hit unless it persists.
 */
using UnityEngine;

public class GrowingProjectileEntity : ProjectileEntity
{

    private Vector3 _initPos;

    [System.NonSerialized]
    public float MaxRadius = 3;

    [System.NonSerialized]
    public float MaxRadiusDist = 400;
    /// <summary>
    /// Stays -1 when there is no sphere collider; it is only read inside the SphereCol checks.
    /// </summary>
    private float _initColRadius = -1f;

    public override void Init(UnitEntity originator, Vector2 initialDirection, float speed, int damage, bool rotateToFacing, float splashRadius, bool persist, float radius, DamageType dmgType = DamageType.FS)
    {
        base.Init(originator, initialDirection, speed, damage, rotateToFacing, splashRadius, persist, radius, dmgType);
        _initPos = transform.position;
        if (SphereCol != null)
        {
            _initColRadius = _initSphereColRadius;
        }
    }

    protected override void FixedUpdate()
    {
        if (!_isActive)
        {
            return;
        }

        if (_initTime + 0.1f < Time.fixedTime)
        {
            if (collider && collider.enabled == false)
            {
                collider.enabled = true;
            }
        }

        rigidbody.velocity = _curDirection * _speed;

        if (SphereCol != null)
        {
            // Mathf.Lerp clamps its fraction, so the factor runs from 1 at spawn to MaxRadius at
            // MaxRadiusDist and then stays there. With the defaults, 200 units flown gives 1 + 0.5
            // × 2 = 2. Because this scales from the pre-Init sizes, it replaces the radius
            // multiplier that base Init applied.
            float newRadius = Mathf.Lerp(1, MaxRadius, (transform.position - _initPos).magnitude / MaxRadiusDist);
            SphereCol.radius = newRadius * _initColRadius;
            SpriteBtm.scale = newRadius * _initSpriteBtmScale;
            SpriteTop.scale = newRadius * _initSpriteTopScale;
        }

        if (transform.position.x < 0 ||
            transform.position.x > 1200f ||
            transform.position.y < 0 ||
            transform.position.y > 2000f)
        {
            // Gone offscreen
            CleanUp();
        }
    }

    protected override void OnTriggerEnter(Collider other)
    {
        if (!_isActive)
        {
            return;
        }

        UnitEntity unitEntity = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(other);

        if (unitEntity == null)
        {
            return;
        }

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
            return;
        }

        Vector3 pointRef = other.ClosestPointOnBounds(transform.position);

        // Uses the same factor as the per-tick growth, so with the defaults a shot that has flown
        // 200 units deals double damage.
        float newRadius = Mathf.Lerp(1, MaxRadius, (transform.position - _initPos).magnitude / MaxRadiusDist);

        DamageObject dmgObj = _originator.CreateDamageObj(unitEntity, pointRef, _damage * newRadius, DamageType.FS);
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

        if (!_persistThroughCollision)
        {
            CleanUp();
        }
    }
}
