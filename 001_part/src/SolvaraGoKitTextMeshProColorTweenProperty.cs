using TMPro;
using UnityEngine;

/// <summary>
/// GoKit property that tweens the color of a TextMeshPro text (the tween's target).
/// </summary>
public class SolvaraGoKitTextMeshProColorTweenProperty : AbstractTweenProperty
{
	private TextMeshPro _target;
	private Color _endValue;
	private Color _startValue;

	public SolvaraGoKitTextMeshProColorTweenProperty(Color endValue)
	{
		_endValue = endValue;
	}

	public override void prepareForUse()
	{
		_target = _ownerTween.target as TextMeshPro;
		_startValue = _target.color;
	}

	public override void tick(float totalElapsedTime)
	{
		float easedTime = _easeFunction(totalElapsedTime, 0f, 1f, _ownerTween.duration);
		_target.color = _startValue + (_endValue - _startValue) * easedTime;
	}
}
