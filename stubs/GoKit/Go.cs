// Stand-in for GoKit's Go (the tween manager) and its enums and easing: a hidden MonoBehaviour, made on
// first use, advances every playing tween each frame (Update, LateUpdate, FixedUpdate or unscaled time,
// per the tween's UpdateType) until it completes.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum TweenState { Running, Paused, Complete, Destroyed }
public enum LoopType { RestartFromBeginning, PingPong }
public enum ShakeType { Position }
public enum UpdateType { Update, LateUpdate, FixedUpdate, TimeScaleIndependentUpdate }
public enum EaseType
{
	Linear,
	SineIn, SineOut, SineInOut, QuadIn, QuadOut, QuadInOut, CubicIn, CubicOut, CubicInOut,
	QuartIn, QuartOut, QuartInOut, QuintIn, QuintOut, QuintInOut, ExpoIn, ExpoOut, ExpoInOut,
	CircIn, CircOut, CircInOut, BackIn, BackOut, BackInOut, ElasticIn, ElasticOut, ElasticInOut,
	BounceIn, BounceOut, BounceInOut, Punch
}

public class Go : MonoBehaviour
{
	public static UpdateType defaultUpdateType = UpdateType.Update;
	static Go _instance;
	static readonly List<AbstractTween> _tweens = new List<AbstractTween>();

	public static Tween to(object target, float duration, TweenConfig config)
	{
		var tween = new Tween(target, duration, config, false);
		addTween(tween);
		return tween;
	}

	public static Tween from(object target, float duration, TweenConfig config)
	{
		var tween = new Tween(target, duration, config, true);
		addTween(tween);
		return tween;
	}

	public static void addTween(AbstractTween tween)
	{
		if (_instance == null)
		{
			// A destroyed manager means the world was reset: its tweens went with it.
			if ((object)_instance != null)
				_tweens.Clear();
			var go = new GameObject("GoKit");
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<Go>();
		}
		if (!_tweens.Contains(tween))
			_tweens.Add(tween);
	}

	public static bool removeTween(AbstractTween tween) { return _tweens.Remove(tween); }

	public static List<Tween> tweensWithTarget(object target, bool traverseCollections = false)
	{
		var list = new List<Tween>();
		foreach (var tween in _tweens)
			tween.collectTweensWithTarget(target, traverseCollections, list);
		return list;
	}

	public static void killAllTweensWithTarget(object target)
	{
		foreach (var tween in tweensWithTarget(target, true))
			tween.destroy();
	}

	void Update()
	{
		step(UpdateType.Update, Time.deltaTime);
		step(UpdateType.TimeScaleIndependentUpdate, Time.unscaledDeltaTime);
	}

	void LateUpdate() { step(UpdateType.LateUpdate, Time.deltaTime); }

	void FixedUpdate() { step(UpdateType.FixedUpdate, Time.fixedDeltaTime); }

	static void step(UpdateType updateType, float deltaTime)
	{
		foreach (var tween in _tweens.ToArray())
			if (tween.updateType == updateType && tween.state == TweenState.Running)
				tween.update(deltaTime);
	}

	#region easing

	/// <summary>An easing function (elapsed time, start, change, duration), as the tween properties use it.</summary>
	public static Func<float, float, float, float, float> easeFunctionForType(EaseType easeType)
	{
		return (t, b, c, d) => b + c * ease(easeType, d <= 0f ? 1f : t / d);
	}

	/// <summary>Eased progress for linear progress p in [0, 1].</summary>
	public static float ease(EaseType easeType, float p)
	{
		if (easeType == EaseType.Linear)
			return p;
		if (easeType == EaseType.Punch)
			return p <= 0f || p >= 1f ? 0f : 1.5f * (float)(Math.Pow(2, -10 * p) * Math.Sin(p * 2 * Math.PI / 0.3));
		int family = ((int)easeType - 1) / 3, kind = ((int)easeType - 1) % 3;
		if (kind == 0)
			return easeIn(family, p);
		if (kind == 1)
			return 1f - easeIn(family, 1f - p);
		return p < 0.5f ? easeIn(family, 2f * p) / 2f : 1f - easeIn(family, 2f - 2f * p) / 2f;
	}

	static float easeIn(int family, float p)
	{
		switch (family)
		{
			case 0: return 1f - (float)Math.Cos(p * Math.PI / 2);
			case 1: case 2: case 3: case 4: return (float)Math.Pow(p, family + 1);
			case 5: return p <= 0f ? 0f : (float)Math.Pow(2, 10 * (p - 1));
			case 6: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - p * p));
			case 7: return p * p * (2.70158f * p - 1.70158f);
			case 8: return p <= 0f || p >= 1f ? p : -(float)(Math.Pow(2, 10 * (p - 1)) * Math.Sin((p - 1.075) * 2 * Math.PI / 0.3));
			default: return 1f - bounceOut(1f - p);
		}
	}

	static float bounceOut(float p)
	{
		if (p < 1 / 2.75f) return 7.5625f * p * p;
		if (p < 2 / 2.75f) { p -= 1.5f / 2.75f; return 7.5625f * p * p + 0.75f; }
		if (p < 2.5f / 2.75f) { p -= 2.25f / 2.75f; return 7.5625f * p * p + 0.9375f; }
		p -= 2.625f / 2.75f;
		return 7.5625f * p * p + 0.984375f;
	}

	#endregion
}

/// <summary>GoKit's quintic easing class: (elapsed time, start, change, duration).</summary>
public static class Quintic
{
	public static float EaseOut(float t, float b, float c, float d) { return b + c * Go.ease(EaseType.QuintOut, d <= 0f ? 1f : t / d); }
}

/// <summary>GoKit's exponential easing class: (elapsed time, start, change, duration).</summary>
public static class Exponential
{
	public static float EaseIn(float t, float b, float c, float d) { return b + c * Go.ease(EaseType.ExpoIn, d <= 0f ? 1f : t / d); }
	public static float EaseOut(float t, float b, float c, float d) { return b + c * Go.ease(EaseType.ExpoOut, d <= 0f ? 1f : t / d); }
}
