/// <summary>
/// Why a unit is shown off in chat.
/// </summary>
public enum UserUnitChatBroadcastType
{
	Summon,
	Capture,
	Evolve
}
