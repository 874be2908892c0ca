using UnityEngine;

/// <summary>
/// GoKit property that tweens the scale of a tk2d sprite (the tween's target); relative adds the value
/// to the scale it starts from.
/// </summary>
public class SolvaraGoKitTk2dBaseSpriteScaleTweenProperty : AbstractTweenProperty
{
	private tk2dBaseSprite _target;
	private Vector3 _value;
	private Vector3 _startValue;
	private Vector3 _endValue;

	public SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(Vector3 endValue, bool isRelative = false) : base(isRelative)
	{
		_value = endValue;
	}

	public override void prepareForUse()
	{
		_target = _ownerTween.target as tk2dBaseSprite;
		_startValue = _target.scale;
		_endValue = _isRelative ? _startValue + _value : _value;
	}

	public override void tick(float totalElapsedTime)
	{
		float easedTime = _easeFunction(totalElapsedTime, 0f, 1f, _ownerTween.duration);
		_target.scale = _startValue + (_endValue - _startValue) * easedTime;
	}
}
