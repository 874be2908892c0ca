/// <summary>
/// The kinds of tampering reported to the server by UserDataService.Rainbow.
/// </summary>
public static class ObscuredUnitChange
{
	/// <summary>A unit's stats are over the limits.</summary>
	public const int atk = 0;
	/// <summary>Code was injected.</summary>
	public const int injection = 1;
}
