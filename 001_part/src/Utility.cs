using System;
using System.Collections;
using System.Globalization;
using TMPro;
using UnityEngine;

public static class Utility
{
	#region Time
	private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static int DateTimeToUnixTimestamp(DateTime dateTime)
	{
		return (int)(dateTime.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
	}

	/// <summary>
	/// The UTC date and time of a unix timestamp.
	/// </summary>
	public static DateTime UnixTimestampToDateTime(int timestamp)
	{
		return UNIX_EPOCH.AddSeconds(timestamp);
	}

	/// <summary>
	/// Whole days in a number of seconds: the day number of a timestamp, or the days of a duration.
	/// </summary>
	public static int UnixTimeToDay(int seconds)
	{
		return seconds / 86400;
	}

	/// <summary>
	/// The English name of a month, 1 to 12; empty for the month 0 of the any-month calendar ("0-0").
	/// </summary>
	public static string MonthToString(int month)
	{
		return month == 0 ? string.Empty : CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(month);
	}

	/// <summary>
	/// A duration in words ("2d 5h", "3h 20m", "4m 10s", "9s") or as a clock ("53:20:10").
	/// </summary>
	public static string SecondsToString(int seconds, bool inWords)
	{
		TimeSpan time = TimeSpan.FromSeconds(seconds);

		if (!inWords)
			return (int)time.TotalHours + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");

		if (time.Days > 0)
			return time.Days + "d " + time.Hours + "h";
		if (time.Hours > 0)
			return time.Hours + "h " + time.Minutes + "m";
		if (time.Minutes > 0)
			return time.Minutes + "m " + time.Seconds + "s";
		return time.Seconds + "s";
	}
	#endregion

	#region Numbers
	/// <summary>
	/// 1st, 2nd, 3rd, 4th, ..., 11th, 12th, 13th, ..., 21st.
	/// </summary>
	public static string Ordinal(int number)
	{
		if (number % 100 >= 11 && number % 100 <= 13)
			return number + "th";

		switch (number % 10)
		{
		case 1:
			return number + "st";
		case 2:
			return number + "nd";
		case 3:
			return number + "rd";
		default:
			return number + "th";
		}
	}

	public static string ToRoman(int number)
	{
		int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
		string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
		string result = string.Empty;
		for (int i = 0; i < values.Length; i++)
		{
			while (number >= values[i])
			{
				result += numerals[i];
				number -= values[i];
			}
		}
		return result;
	}

	/// <summary>
	/// Rounds to the nearest whole number; halves go to the even one (Mathf.RoundToInt).
	/// </summary>
	public static int FloatToInt(this float value)
	{
		return Mathf.RoundToInt(value);
	}

	public static bool HasSameSign(float a, float b)
	{
		return Mathf.Sign(a) == Mathf.Sign(b);
	}

	/// <summary>
	/// The layer number of a mask that holds one layer.
	/// </summary>
	public static int LayerMaskToInt(LayerMask layerMask)
	{
		int value = layerMask;
		int layer = 0;
		while (value > 1)
		{
			value >>= 1;
			layer++;
		}
		return layer;
	}
	#endregion

	#region Text
	public static float CalculateTextHeight(TextMeshPro textMesh, string text)
	{
		return textMesh.GetPreferredValues(text).y;
	}

	public static float CalculateTextWidth(TextMeshPro textMesh, string text)
	{
		return textMesh.GetPreferredValues(text).x;
	}
	#endregion

	#region Coroutines
	public static readonly WaitForFixedUpdate WaitForFixedUpdate = new WaitForFixedUpdate();

	public static IEnumerator WaitForFrameCallBackCoroutine(Action callback)
	{
		yield return null;
		callback();
	}

	/// <summary>
	/// Counts fixed steps, so it keeps time both as a coroutine and when stepped once per FixedUpdate
	/// (CoreGameFixedUpdateController).
	/// </summary>
	public static IEnumerator WaitForSecondsCallBackCoroutine(float seconds, Action callback)
	{
		float t = 0f;
		while (t < seconds)
		{
			yield return WaitForFixedUpdate;
			t += Time.fixedDeltaTime;
		}
		callback();
	}
	#endregion

	/// <summary>
	/// The one-time password sent with the requests that start or read a player's progress: the
	/// server time, encrypted with a fresh vector (given in iv), so that the server can tell a
	/// request of the game from a replayed one.
	/// </summary>
	public static string MyPassword(out string iv)
	{
		iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
		return SolvaraAES.Instance.Encrypt(SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime.ToString(), iv);
	}
}
