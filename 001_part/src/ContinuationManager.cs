using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs an action later: after some seconds, or once a condition holds. The checks run in the Update
/// of an object of its own in the current scene, so what is still waiting goes with the scene.
/// </summary>
public class ContinuationManager : MonoBehaviour
{
	private class Continuation
	{
		public Func<bool> Condition;
		public Action Action;
	}

	private static ContinuationManager _instance;

	private List<Continuation> _continuations = new List<Continuation>();

	public static void Add(float seconds, Action action)
	{
		float time = Time.time + seconds;
		Add(() => Time.time >= time, action);
	}

	public static void Add(Func<bool> condition, Action action)
	{
		if (!_instance)
		{
			_instance = new GameObject("ContinuationManager").AddComponent<ContinuationManager>();
		}

		_instance._continuations.Add(new Continuation { Condition = condition, Action = action });
	}

	void Update()
	{
		// A copy, since an action may add more.
		foreach (Continuation continuation in _continuations.ToArray())
		{
			if (continuation.Condition())
			{
				_continuations.Remove(continuation);
				continuation.Action();
			}
		}
	}
}
