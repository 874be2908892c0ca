/// <summary>
/// The device kind sent with a notification token.
/// </summary>
public enum DeviceTypeEnum
{
	Android
}
