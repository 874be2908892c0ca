/// <summary>
/// Groups a user name, a unit's data and a broadcast type.
/// </summary>
public class UserUnitChatBroadcast
{
	public string UserName;
	public UserUnitData UserUnit;
	public UserUnitChatBroadcastType Type;
}
