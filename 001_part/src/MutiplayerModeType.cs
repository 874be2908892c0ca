/// <summary>
/// The multiplayer modes a chapter allows (ChapterData.ModeAllowed).
/// </summary>
public enum MutiplayerModeType
{
}
