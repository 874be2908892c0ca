using UnityEngine;

/// <summary>
/// A map node for one of the game's other modes (events, arena, co-op); arriving at it opens that
/// mode's panel. The main menu's hotkeys call the same reaction.
/// </summary>
public class AdventureMapSpecialNodeBtn : AdventureMapNode {

	public static void SpecialNodeReaction(AdvMapNodeType nodeType) {
		switch (nodeType) {
		case AdvMapNodeType.Arena:
			SolvaraMonoSingletonPanel<ArenaPanel>.Instance.AnimateIn();
			break;
		case AdvMapNodeType.CoOp:
			SolvaraMonoSingletonPanel<CoOpPanel>.Instance.AnimateIn();
			break;
		case AdvMapNodeType.Events:
			// The adventure panel shows the event chapters of the node just visited.
			SolvaraMonoSingletonPanel<AdventurePanel>.Instance.AnimateIn();
			break;
		}
	}

	protected override void HandleArrival() {
		SpecialNodeReaction(NodeType);
	}
}
