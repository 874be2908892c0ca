/// <summary>
/// Which servers a build talks to (GameGlobalsSO.ConnectionType).
/// </summary>
public enum ServerTypeEnum
{
	Live,
	Staging,
	CN
}
