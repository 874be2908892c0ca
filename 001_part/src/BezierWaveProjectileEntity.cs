/*
 * Moves a projectile dealing DamageType.FS damage along a sine-bowed arc from its launch point to
 * a target while homing. Once homing ends, it flies straight along its facing until it leaves the
 * play area, then cleans itself up.
 */
using UnityEngine;

public class BezierWaveProjectileEntity : ProjectileEntity {
	protected UnitEntity _target;

	protected Vector3 _initialPos;
	protected Vector3 _targetPos;
	protected float _initialAngle;
	protected float _timeToTravel;
	protected float _timeTravelled;

	protected bool _homing;

	public virtual void Init(UnitEntity originator, UnitEntity target, Vector2 initialDirection, float speed, int damage, float scaleTo,
			float initialAngle, bool isHoming) {
		base.Init(originator, initialDirection, speed, damage, true, dmgType: DamageType.FS);
		_target = target;

		_initialPos = transform.position;

		if (_target != null)
			_targetPos = _target.transform.position;

		_initialAngle = initialAngle * 2;
		// speed is used as the arc's travel time in seconds, so larger values give slower travel.
		_timeToTravel = speed;
		_timeTravelled = 0;
		transform.localScale = new Vector3(scaleTo, scaleTo, 1);

		_homing = isHoming;
	}

	protected override void FixedUpdate() {
		if (!_isActive)
			return;

		if (_initTime + .1f < Time.fixedTime && collider && !collider.enabled)
			collider.enabled = true;

		if (_target != null && _target.transform != null && _homing && _timeTravelled <= _timeToTravel) {
			_timeTravelled += Time.fixedDeltaTime;

			// Progress p = _timeTravelled / _timeToTravel follows the line to the target's live
			// position, bowed sideways by sin(angle·p) times half the distance. An initialAngle of
			// 90 (stored as 180) gives an offset of 0 at launch, half the distance at p = 0.5 and
			// 0 on arrival.
			rigidbody.position = _initialPos + (_timeTravelled / _timeToTravel) * (_target.transform.position - _initialPos)
				- Mathf.Sin(_initialAngle * _timeTravelled / _timeToTravel * Mathf.Deg2Rad) * ((_target.transform.position - _initialPos).magnitude / 2f * Vector3.Cross(_target.transform.position - _initialPos, Vector3.forward).normalized);

			if (_rotateToFacing) {
				var dir = Quaternion.AngleAxis(-_initialAngle * _timeTravelled / _timeToTravel, Vector3.forward) * _curDirection;
				rigidbody.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f);
			}
		} else {
			// After homing, flies at 900 units per second along transform.up.
			rigidbody.position += transform.up * Time.fixedDeltaTime * 900f;

			if (transform.position.x < -150 || transform.position.x > 1130 || transform.position.y < 50 || transform.position.y > 2030) {
				CleanUp();
			}
		}
	}

	protected override void OnTriggerEnter (Collider other) {
		base.OnTriggerEnter(other);

		if (_target == null || other.gameObject == _target.gameObject)
			_homing = false;
	}
}
