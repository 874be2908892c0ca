// Stand-in for GoKit's tweens (AbstractTween, Tween, TweenChain, TweenFlow): each keeps its elapsed time,
// waits out its delay, plays its iterations (restarting or ping-ponging), applies the eased values and calls
// its start and complete handlers. A tween put into a chain or flow is driven by that collection.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractTween
{
	public TweenState state { get; protected set; }
	/// <summary>Length of one iteration.</summary>
	public float duration { get; protected set; }
	public float delay;
	public int iterations = 1;
	public LoopType loopType;
	public UpdateType updateType = Go.defaultUpdateType;
	public float totalDuration { get { return iterations < 0 ? float.PositiveInfinity : delay + duration * iterations; } }

	protected float _elapsed;
	protected bool _started;
	internal bool _inCollection;
	Action<AbstractTween> _onComplete, _onStart;

	public void setOnCompleteHandler(Action<AbstractTween> onComplete) { _onComplete = onComplete; }
	public void setOnStartHandler(Action<AbstractTween> onStart) { _onStart = onStart; }

	public void play()
	{
		if (state == TweenState.Destroyed)
			return;
		if (state == TweenState.Complete)
		{
			_elapsed = 0f;
			_started = false;
		}
		state = TweenState.Running;
		if (!_inCollection)
			Go.addTween(this);
	}

	public virtual void destroy()
	{
		state = TweenState.Destroyed;
		Go.removeTween(this);
	}

	/// <summary>Jumps to the end (the end of one iteration for an endless tween) and finishes.</summary>
	public void complete()
	{
		if (state == TweenState.Complete || state == TweenState.Destroyed)
			return;
		begin();
		finish();
	}

	internal void update(float deltaTime) { advanceTo(_elapsed + deltaTime); }

	/// <summary>Moves this tween to the given time since it was started, delay included.</summary>
	internal void advanceTo(float time)
	{
		if (state != TweenState.Running)
			return;
		_elapsed = time;
		if (_elapsed < delay)
			return;
		begin();
		if (state != TweenState.Running)
			return;
		float local = _elapsed - delay;
		if (iterations >= 0 && (duration <= 0f || local >= duration * iterations))
		{
			finish();
			return;
		}
		if (duration <= 0f)
			return;
		int iteration = (int)(local / duration);
		float t = local - iteration * duration;
		apply(loopType == LoopType.PingPong && iteration % 2 == 1 ? duration - t : t);
	}

	void begin()
	{
		if (_started)
			return;
		_started = true;
		onBegin();
		if (_onStart != null)
			_onStart(this);
	}

	void finish()
	{
		int last = iterations < 0 ? 0 : iterations - 1;
		apply(loopType == LoopType.PingPong && last % 2 == 1 ? 0f : duration);
		if (state == TweenState.Destroyed)
			return;
		state = TweenState.Complete;
		Go.removeTween(this);
		if (_onComplete != null)
			_onComplete(this);
	}

	/// <summary>Called once when the delay has passed, before the first values are applied.</summary>
	protected abstract void onBegin();

	/// <summary>Applies the values for time t within one iteration (0 to duration).</summary>
	protected abstract void apply(float t);

	internal virtual void collectTweensWithTarget(object target, bool traverseCollections, List<Tween> list) { }
}

public class Tween : AbstractTween
{
	public object target { get; private set; }
	public bool isFrom { get; private set; }
	public EaseType easeType;
	readonly List<AbstractTweenProperty> _tweenProperties;

	public Tween(object target, float duration, TweenConfig config, bool isFrom = false)
	{
		this.target = target;
		this.duration = duration;
		this.isFrom = isFrom;
		delay = config.delay;
		iterations = config.iterations;
		loopType = config.loopType;
		easeType = config.easeType;
		updateType = config.updateType;
		_tweenProperties = config.tweenProperties;
		setOnStartHandler(config.onStartHandler);
		setOnCompleteHandler(config.onCompleteHandler);
		state = TweenState.Running;
	}

	protected override void onBegin()
	{
		foreach (var property in _tweenProperties)
		{
			property.init(this);
			property.prepareForUse();
		}
	}

	protected override void apply(float t)
	{
		// A tween whose target has been destroyed goes away with it.
		var unityObject = target as UnityEngine.Object;
		if ((object)unityObject != null && unityObject == null)
		{
			destroy();
			return;
		}
		foreach (var property in _tweenProperties)
			property.tick(t);
	}

	internal override void collectTweensWithTarget(object target, bool traverseCollections, List<Tween> list)
	{
		if (Equals(this.target, target))
			list.Add(this);
	}
}

/// <summary>Tweens played together, each from its own start time.</summary>
public class TweenFlow : AbstractTween
{
	protected readonly List<KeyValuePair<float, AbstractTween>> _items = new List<KeyValuePair<float, AbstractTween>>();

	public TweenFlow()
	{
		state = TweenState.Paused;
	}

	public TweenFlow insert(float startTime, AbstractTween tween)
	{
		Go.removeTween(tween);
		tween._inCollection = true;
		_items.Add(new KeyValuePair<float, AbstractTween>(startTime, tween));
		duration = Math.Max(duration, startTime + tween.totalDuration);
		return this;
	}

	protected override void onBegin() { }

	protected override void apply(float t)
	{
		foreach (var item in _items.ToArray())
			if (t >= item.Key)
				item.Value.advanceTo(t - item.Key);
	}

	public override void destroy()
	{
		base.destroy();
		foreach (var item in _items)
			item.Value.destroy();
	}

	internal override void collectTweensWithTarget(object target, bool traverseCollections, List<Tween> list)
	{
		if (traverseCollections)
			foreach (var item in _items)
				if (item.Value.state != TweenState.Complete && item.Value.state != TweenState.Destroyed)
					item.Value.collectTweensWithTarget(target, true, list);
	}
}

/// <summary>Tweens played one after another.</summary>
public class TweenChain : TweenFlow
{
	public TweenChain append(AbstractTween tween)
	{
		insert(duration, tween);
		return this;
	}
}
