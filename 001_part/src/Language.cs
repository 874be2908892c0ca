/// <summary>
/// The player's language. The value is also the chat channel (English is channel 1), so keep the order.
/// </summary>
public enum Language
{
	None,
	English,
	ChineseSimplified,
	ChineseTraditional,
	Thai,
	Vietnamese,
	Arabic
}
