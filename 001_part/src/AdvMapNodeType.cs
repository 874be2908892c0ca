/// <summary>
/// The kinds of node on the adventure map.
/// </summary>
public enum AdvMapNodeType
{
	WorldPortal,
	AdventureChapter,
	Events,
	Arena,
	CoOp,
	BattleTowerEnterPortal,
	BattleTowerStage
}
