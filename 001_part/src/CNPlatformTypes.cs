/// <summary>
/// The platform a China sign-up comes from; Test sends no platform fields.
/// </summary>
public enum CNPlatformTypes
{
	Test
}
