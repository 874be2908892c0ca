/*
 * Steers a projectile toward a target unit by turning its direction a limited number of degrees
 * per fixed tick. That limit ramps up from zero, so shots curve wide at first and tighter later.
 * When the target dies, the shot looks for another living unit from the same team. It flies
 * straight once none is found. Speed and facing are reapplied every tick, and the shot is removed
 * off-screen after 1.5 seconds, or after 10 seconds in flight.
 */
using UnityEngine;

public class HomingProjectileEntity : ProjectileEntity
{
    public float VisualSize { get; set; }

    protected float _torqueGain;

    private UnitEntity _target;
    private float _maxTorque;
    private float _curTorque;
    private bool _reTarget;

    public void Init(UnitEntity originator, UnitEntity target, Vector2 initialDirection, float speed, int damage, float torqueGain, float maxTorque, bool rotateToFacing, float splashRadius = 0, bool persist = false, DamageType dmgType = DamageType.FS)
    {
        base.Init(originator, initialDirection, speed, damage, rotateToFacing, splashRadius, persist, 1, dmgType);

        _target = target;
        _torqueGain = torqueGain;
        _maxTorque = maxTorque;

        if (VisualSize > 0)
        {
            ParticleSys.startSize = VisualSize;
        }

        _curTorque = 0f;
        _reTarget = true;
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

        if (_target != null && _target.CurHp > 0)
        {
            Vector2 diffVec = _target.transform.position - transform.position;

            if (Debug.isDebugBuild)
            {
                Debug.DrawLine((Vector3)(_curDirection) * 30f + transform.position, transform.position);
            }

            // Signed turn toward the target, wrapped into (-180, 180] so it goes the short way. A
            // target at 170° with a heading of -170° gives 340, which wraps to -20.
            float angle = (Mathf.Atan2(diffVec.y, diffVec.x) - Mathf.Atan2(_curDirection.y, _curDirection.x)) * Mathf.Rad2Deg;

            if (angle > 180f)
            {
                angle -= 360f;
            }
            else if (angle <= -180f)
            {
                angle += 360f;
            }

            float angleToRotate = Mathf.Clamp(angle, -_curTorque, _curTorque);

            _curDirection = (Vector2)(Quaternion.Euler(0, 0, angleToRotate) * _curDirection);

            // The turn limit grows by torqueGain degrees per second. With a gain of 100 and a 0.02
            // s step it rises 2 degrees each tick until it reaches maxTorque.
            _curTorque += _torqueGain * Time.fixedDeltaTime;
            _curTorque = Mathf.Clamp(_curTorque, 0f, _maxTorque);

        }
        // A shot fired with no target has none to re-target from; a destroyed target still
        // gives its team.
        else if (_reTarget && (object)_target != null)
        {
            // Need to re-target
            UnitEntity[] newTarget = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_target.TeamIndex);

            // Starting at a random index and wrapping around means any living teammate can be
            // picked, not always the first one in the array.
            int startIndex = UnityRandom.Instance.Range(0, newTarget.Length);
            for (int i = 0; i < newTarget.Length; i++)
            {
                int j = (startIndex + i) % newTarget.Length;
                if (newTarget[j] != null && newTarget[j].CurHp > 0)
                {
                    _target = newTarget[j];
                    break;
                }
            }

            if (_target == null || _target.CurHp <= 0)
            {
                // When no living unit is found, searching stops for good and the shot keeps its
                // last direction.
                _reTarget = false;
            }
        }

        rigidbody.velocity = _curDirection * _speed;

        if (_rotateToFacing)
        {
            rigidbody.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(_curDirection.y, _curDirection.x) * Mathf.Rad2Deg - 90);
        }

        if (transform.position.x < 0 ||
            transform.position.x > 1200f ||
            transform.position.y < 0 ||
            transform.position.y > 2000f)
        {
            // Gone offscreen
            if (Time.fixedTime - _initTime > 1.5f)
            {
                CleanUp();
            }
        }

        if (Time.fixedTime - _initTime > 10f)
        {
            CleanUp();
        }
    }
}
