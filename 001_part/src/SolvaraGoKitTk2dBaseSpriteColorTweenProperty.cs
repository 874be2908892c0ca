using UnityEngine;

/// <summary>
/// GoKit property that tweens the color of a tk2d sprite (the tween's target).
/// </summary>
public class SolvaraGoKitTk2dBaseSpriteColorTweenProperty : AbstractTweenProperty
{
	private tk2dBaseSprite _target;
	private Color _endValue;
	private Color _startValue;

	public SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color endValue)
	{
		_endValue = endValue;
	}

	public override void prepareForUse()
	{
		_target = _ownerTween.target as tk2dBaseSprite;
		_startValue = _target.color;
	}

	public override void tick(float totalElapsedTime)
	{
		float easedTime = _easeFunction(totalElapsedTime, 0f, 1f, _ownerTween.duration);
		_target.color = _startValue + (_endValue - _startValue) * easedTime;
	}
}
