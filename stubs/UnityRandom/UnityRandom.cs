// Stand-in for the UnityRandom asset: a random source of its own (System.Random), seeded when a seed is given,
// with integer ranges excluding the maximum, float ranges, points in the unit circle and shuffle bags.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityRandom
{
	public static readonly UnityRandom Instance = new UnityRandom();
	readonly System.Random _random;

	public UnityRandom() { _random = new System.Random(); }

	public UnityRandom(int seed) { _random = new System.Random(seed); }

	/// <summary>An integer from min up to, not including, max.</summary>
	public int Range(int min, int max) { return max <= min ? min : _random.Next(min, max); }

	public float Range(float min, float max) { return min + (float)_random.NextDouble() * (max - min); }

	/// <summary>A point evenly spread over the unit circle's area.</summary>
	public Vector2 PointInACircle()
	{
		double angle = _random.NextDouble() * 2 * Math.PI, radius = Math.Sqrt(_random.NextDouble());
		return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
	}

	public URandom.ShuffleBagCollection<T> ShuffleBag<T>(T[] values) { return new URandom.ShuffleBagCollection<T>(values, _random); }
}

namespace URandom
{
	/// <summary>Hands out its values in random order, each once, and refills when empty.</summary>
	public class ShuffleBagCollection<T>
	{
		readonly T[] _values;
		readonly System.Random _random;
		readonly List<T> _left = new List<T>();

		public ShuffleBagCollection(T[] values, System.Random random)
		{
			_values = values;
			_random = random;
		}

		public T Next()
		{
			if (_left.Count == 0)
				_left.AddRange(_values);
			int i = _random.Next(_left.Count);
			T value = _left[i];
			_left.RemoveAt(i);
			return value;
		}
	}
}
