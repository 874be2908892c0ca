using TMPro;

/// <summary>
/// GoKit property that tweens the font size of a TextMeshPro text (the tween's target); relative adds
/// the value to the size it starts from.
/// </summary>
public class SolvaraGoKitTextMeshProScaleTweenProperty : AbstractTweenProperty
{
	private TextMeshPro _target;
	private float _value;
	private float _startValue;
	private float _endValue;

	public SolvaraGoKitTextMeshProScaleTweenProperty(float endValue, bool isRelative = false) : base(isRelative)
	{
		_value = endValue;
	}

	public override void prepareForUse()
	{
		_target = _ownerTween.target as TextMeshPro;
		_startValue = _target.fontSize;
		_endValue = _isRelative ? _startValue + _value : _value;
	}

	public override void tick(float totalElapsedTime)
	{
		_target.fontSize = _easeFunction(totalElapsedTime, _startValue, _endValue - _startValue, _ownerTween.duration);
	}
}
