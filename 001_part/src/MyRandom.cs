using UnityEngine;

public static class MyRandom
{
	/// <summary>
	/// -1 or 1, each with even chance.
	/// </summary>
	public static int Sign
	{
		get
		{
			return Random.Range(0, 2) == 0 ? -1 : 1;
		}
	}
}
