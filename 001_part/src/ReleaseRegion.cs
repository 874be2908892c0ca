/// <summary>
/// The region a build is released in (GameGlobalsSO.Region).
/// </summary>
public enum ReleaseRegion
{
	RestOfWorld,
	China,
	Northeast
}
