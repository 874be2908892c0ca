using System.Text.RegularExpressions;

public static class StringExtensions
{
	/// <summary>
	/// Replaces every occurrence of oldValue, in any letter case, with newValue.
	/// </summary>
	public static string ReplaceInsensitive(this string str, string oldValue, string newValue)
	{
		return Regex.Replace(str, Regex.Escape(oldValue), match => newValue, RegexOptions.IgnoreCase);
	}

	/// <summary>
	/// The characters in reverse order, e.g. for right-to-left text.
	/// </summary>
	public static string Reverse(this string str)
	{
		char[] chars = str.ToCharArray();
		System.Array.Reverse(chars);
		return new string(chars);
	}
}
