/// <summary>
/// Screen handler with no members beyond what BaseScreenHandler provides.
/// </summary>
public class VersionChangeLogsHandler : BaseScreenHandler
{
}
