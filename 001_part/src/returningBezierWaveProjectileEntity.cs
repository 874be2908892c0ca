/*
 * Makes a bezier wave projectile fly back to its caster once it reaches its target, then recycles
 * it when it touches the caster. Init resets the returning flag. OnTriggerEnter runs the base hit
 * logic first, then on the outbound leg it swaps the target and the path ends toward the
 * originator.
 */
using UnityEngine;

public class ReturningBezierWaveProjectileEntity : BezierWaveProjectileEntity {
    private bool _isReturning;

    public override void Init(UnitEntity originator, UnitEntity target, Vector2 initialDirection, float speed, int damage, float scaleTo, float initialAngle, bool isHoming) {
        base.Init(originator, target, initialDirection, speed, damage, scaleTo, initialAngle, isHoming);
        _isReturning = false;
    }

    protected override void OnTriggerEnter(Collider other) {
        base.OnTriggerEnter(other);

        if (!_isReturning) {
            // A null target means that any contact turns the projectile around.
            if (_target == null || other.gameObject == _target.gameObject) {
                _initialPos = _targetPos;
                _targetPos = _originator.transform.position;
                _target = _originator;
                _isReturning = true;
                _homing = true;
                _timeTravelled = 0f;

                // Rotates the current direction by minus _initialAngle about the z axis before the
                // return leg starts.
                _curDirection = Quaternion.AngleAxis(-_initialAngle, Vector3.forward) * _curDirection;
            }
        }
        
        if (_isReturning && other.gameObject == _originator.gameObject) {
            ObjectPoolManager.RecycleToPool(gameObject, 0.05f);
        }
    }
}
