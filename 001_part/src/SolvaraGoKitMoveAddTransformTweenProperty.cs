using UnityEngine;

/// <summary>
/// GoKit property that moves a transform (the tween's target) by an offset, adding each step's share
/// to its local position, so that it adds up with other moves of the same transform.
/// </summary>
public class SolvaraGoKitMoveAddTransformTweenProperty : AbstractTweenProperty
{
	private Transform _target;
	private Vector3 _offset;
	private Vector3 _movedSoFar;

	public SolvaraGoKitMoveAddTransformTweenProperty(Vector3 offset)
	{
		_offset = offset;
	}

	public override void prepareForUse()
	{
		_target = _ownerTween.target as Transform;
		_movedSoFar = Vector3.zero;
	}

	public override void tick(float totalElapsedTime)
	{
		Vector3 moved = _offset * _easeFunction(totalElapsedTime, 0f, 1f, _ownerTween.duration);
		_target.localPosition += moved - _movedSoFar;
		_movedSoFar = moved;
	}
}
