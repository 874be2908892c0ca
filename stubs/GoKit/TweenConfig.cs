// Stand-in for GoKit's TweenConfig, AbstractTweenProperty (with the transform properties that TweenConfig
// adds: position, localPosition, scale, localRotation, shake, positionPath) and GoSpline.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TweenConfig
{
	public List<AbstractTweenProperty> tweenProperties = new List<AbstractTweenProperty>();
	public float delay;
	public int iterations = 1;
	public LoopType loopType;
	public EaseType easeType = EaseType.Linear;
	public UpdateType updateType = Go.defaultUpdateType;
	public Action<AbstractTween> onStartHandler, onCompleteHandler;

	// The game names the relative flag useLocalPosition: true moves by endValue from where the tween starts.
	public TweenConfig position(Vector3 endValue, bool useLocalPosition = false) { return addTweenProperty(new TransformVector3TweenProperty(0, endValue, useLocalPosition)); }
	public TweenConfig localPosition(Vector3 endValue, bool useLocalPosition = false) { return addTweenProperty(new TransformVector3TweenProperty(1, endValue, useLocalPosition)); }
	public TweenConfig scale(Vector3 endValue, bool isRelative = false) { return addTweenProperty(new TransformVector3TweenProperty(2, endValue, isRelative)); }
	public TweenConfig scale(float endValue, bool isRelative = false) { return scale(new Vector3(endValue, endValue, endValue), isRelative); }
	public TweenConfig localRotation(Vector3 endValue, bool isRelative = false) { return addTweenProperty(new TransformVector3TweenProperty(3, endValue, isRelative)); }
	public TweenConfig positionPath(GoSpline path, bool isRelative = false) { return addTweenProperty(new PositionPathTweenProperty(path, isRelative)); }
	public TweenConfig shake(Vector3 shakeMagnitude, ShakeType shakeType = ShakeType.Position, int frameMod = 1, bool useLocalProperties = false)
	{
		return addTweenProperty(new ShakeTweenProperty(shakeMagnitude, shakeType, frameMod, useLocalProperties));
	}

	public TweenConfig addTweenProperty(AbstractTweenProperty tweenProperty)
	{
		tweenProperties.Add(tweenProperty);
		return this;
	}

	public TweenConfig setEaseType(EaseType easeType) { this.easeType = easeType; return this; }
	public TweenConfig setDelay(float delay) { this.delay = delay; return this; }
	/// <summary>A negative count loops forever.</summary>
	public TweenConfig setIterations(int iterations, LoopType loopType = LoopType.RestartFromBeginning)
	{
		this.iterations = iterations;
		this.loopType = loopType;
		return this;
	}
	public TweenConfig onStart(Action<AbstractTween> onStart) { onStartHandler = onStart; return this; }
	public TweenConfig onComplete(Action<AbstractTween> onComplete) { onCompleteHandler = onComplete; return this; }
}

/// <summary>
/// One value that a Tween drives. init gives the owner tween and its ease; prepareForUse (once the delay has
/// passed) reads the start value from _ownerTween.target; tick(t) applies the value for time t (0 to
/// _ownerTween.duration) of one iteration, e.g. through _easeFunction(t, start, change, duration).
/// </summary>
public abstract class AbstractTweenProperty
{
	protected bool _isInitialized;
	protected bool _isRelative;
	protected Tween _ownerTween;
	protected Func<float, float, float, float, float> _easeFunction;

	public AbstractTweenProperty(bool isRelative = false) { _isRelative = isRelative; }

	public virtual void init(Tween owner)
	{
		_isInitialized = true;
		_ownerTween = owner;
		if (_easeFunction == null)
			_easeFunction = Go.easeFunctionForType(owner.easeType);
	}

	public void setEaseType(EaseType easeType) { _easeFunction = Go.easeFunctionForType(easeType); }

	public virtual void prepareForUse() { }

	public abstract void tick(float totalElapsedTime);

	protected static Transform transformOf(object target)
	{
		var component = target as Component;
		if ((object)component != null)
			return component.transform;
		var gameObject = target as GameObject;
		return (object)gameObject != null ? gameObject.transform : null;
	}
}

/// <summary>Kind 0 position, 1 localPosition, 2 localScale, 3 localEulerAngles.</summary>
class TransformVector3TweenProperty : AbstractTweenProperty
{
	readonly int _kind;
	readonly Vector3 _value;
	Vector3 _start, _end;
	Transform _transform;

	public TransformVector3TweenProperty(int kind, Vector3 value, bool isRelative) : base(isRelative)
	{
		_kind = kind;
		_value = value;
	}

	Vector3 value
	{
		get { return _kind == 0 ? _transform.position : _kind == 1 ? _transform.localPosition : _kind == 2 ? _transform.localScale : _transform.localEulerAngles; }
		set
		{
			if (_kind == 0) _transform.position = value;
			else if (_kind == 1) _transform.localPosition = value;
			else if (_kind == 2) _transform.localScale = value;
			else _transform.localEulerAngles = value;
		}
	}

	public override void prepareForUse()
	{
		_transform = transformOf(_ownerTween.target);
		_start = value;
		_end = _isRelative ? _start + _value : _value;
		if (_ownerTween.isFrom)
		{
			var end = _start;
			_start = _end;
			_end = end;
		}
	}

	public override void tick(float totalElapsedTime)
	{
		float eased = _easeFunction(totalElapsedTime, 0f, 1f, _ownerTween.duration);
		value = _start + (_end - _start) * eased;
	}
}

class PositionPathTweenProperty : AbstractTweenProperty
{
	readonly GoSpline _path;
	Vector3 _offset;
	Transform _transform;

	public PositionPathTweenProperty(GoSpline path, bool isRelative) : base(isRelative) { _path = path; }

	public override void prepareForUse()
	{
		_transform = transformOf(_ownerTween.target);
		_offset = _isRelative ? _transform.position : Vector3.zero;
	}

	public override void tick(float totalElapsedTime)
	{
		_transform.position = _offset + _path.getPointOnPath(_easeFunction(totalElapsedTime, 0f, 1f, _ownerTween.duration));
	}
}

/// <summary>Random position offsets within the magnitude, fading out over the tween; the original position comes back at the end.</summary>
class ShakeTweenProperty : AbstractTweenProperty
{
	readonly Vector3 _magnitude;
	readonly int _frameMod;
	readonly bool _useLocalProperties;
	Transform _transform;
	Vector3 _original;
	int _frame;

	public ShakeTweenProperty(Vector3 magnitude, ShakeType shakeType, int frameMod, bool useLocalProperties)
	{
		_magnitude = magnitude;
		_frameMod = frameMod;
		_useLocalProperties = useLocalProperties;
	}

	Vector3 value
	{
		get { return _useLocalProperties ? _transform.localPosition : _transform.position; }
		set
		{
			if (_useLocalProperties) _transform.localPosition = value;
			else _transform.position = value;
		}
	}

	public override void prepareForUse()
	{
		_transform = transformOf(_ownerTween.target);
		_original = value;
	}

	public override void tick(float totalElapsedTime)
	{
		float left = _ownerTween.duration <= 0f ? 0f : 1f - totalElapsedTime / _ownerTween.duration;
		if (left <= 0f)
		{
			value = _original;
			return;
		}
		if (_frameMod > 1 && ++_frame % _frameMod != 0)
			return;
		var m = _magnitude * left;
		value = _original + new Vector3(UnityEngine.Random.Range(-m.x, m.x), UnityEngine.Random.Range(-m.y, m.y), UnityEngine.Random.Range(-m.z, m.z));
	}
}

/// <summary>A path through nodes: a quadratic curve for three nodes, straight segments otherwise.</summary>
public class GoSpline
{
	public List<Vector3> nodes;
	readonly bool _useStraightLines;

	public GoSpline(Vector3[] nodes, bool useStraightLines = false)
	{
		this.nodes = new List<Vector3>(nodes);
		_useStraightLines = useStraightLines;
	}

	public Vector3 getPointOnPath(float t)
	{
		if (nodes.Count == 1)
			return nodes[0];
		if (nodes.Count == 3 && !_useStraightLines)
		{
			float u = 1f - t;
			return nodes[0] * (u * u) + nodes[1] * (2f * u * t) + nodes[2] * (t * t);
		}
		// Four or more nodes also get straight segments here, unlike GoKit's GoSpline, which takes
		// a cubic Bézier for four nodes and a Catmull-Rom curve for more, unless useStraightLines
		// is set.
		int segments = nodes.Count - 1;
		int i = Math.Min(Math.Max((int)(t * segments), 0), segments - 1);
		float local = t * segments - i;
		return nodes[i] + (nodes[i + 1] - nodes[i]) * local;
	}
}
