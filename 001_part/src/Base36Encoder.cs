/// <summary>
/// Writes numbers with the digits 0-9 and A-Z, e.g. for promo codes.
/// </summary>
public static class Base36Encoder
{
	private const string DIGITS = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

	public static string Base36Encode(ulong value)
	{
		string result = string.Empty;
		do
		{
			result = DIGITS[(int)(value % 36)] + result;
			value /= 36;
		}
		while (value > 0);

		return result;
	}

	/// <summary>
	/// Two check digits for value, so that a mistyped code can be told from a real one.
	/// </summary>
	public static string Hash(ulong value)
	{
		return Base36Encode(value * 2654435761UL % (36 * 36)).PadLeft(2, '0');
	}
}
