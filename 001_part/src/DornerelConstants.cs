/// <summary>
/// Shared constants.
/// </summary>
public static class DornerelConstants
{
	/// <summary>
	/// Formats a fraction as a percentage with at most one decimal, negative values without their sign: 0.155 is "15.5%".
	/// </summary>
	public const string STRING_FORMAT_POSITIVE_PERCENTAGE = "0.#%;0.#%";
}
