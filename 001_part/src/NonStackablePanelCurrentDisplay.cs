/// <summary>
/// The non-stackable panel now on screen, or null; showing another one slides this one out.
/// </summary>
public static class NonStackablePanelCurrentDisplay
{
	public static PanelBase CurrentDisplayedPanel;
}
