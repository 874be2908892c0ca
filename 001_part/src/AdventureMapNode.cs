using TMPro;
using UnityEngine;

/// <summary>
/// A tappable spot on the adventure map. Tapping it hops the player's marker there; on arrival a
/// chapter opens the adventure panel, a portal changes the world shown.
/// </summary>
[SelectionBase]
public class AdventureMapNode : SolvaraMonoBehaviour {

	public AdvMapNodeType NodeType;
	/// <summary>
	/// The node's number among nodes of its type, e.g. the chapter or stage number.
	/// </summary>
	public int NodeId;
	/// <summary>
	/// For a portal, the world it leads to; otherwise the world it is in.
	/// </summary>
	public int WorldId;
	public TextMeshPro TextMesh;
	public tk2dSprite IconSprite;
	public tk2dUIItem UIItem;

	private Tween _outstandingTween;

	public virtual void Initialise() {
		UIItem.OnClick += HandleOnClick;
	}

	/// <summary>
	/// Keeps the node pulsing to mark where the player's progress waits.
	/// </summary>
	public void AnimateHasOutstandingStage() {
		if (_outstandingTween != null)
			return;
		_outstandingTween = Go.to(transform, 0.6f, new TweenConfig().scale(new Vector3(1.15f, 1.15f, 1f)).setEaseType(EaseType.SineInOut).setIterations(-1, LoopType.PingPong));
	}

	private void HandleOnClick() {
		SolvaraMonoSingleton<AdventureMap>.Instance.HandlePlayerMoveToNode(this, HandleArrival, false, true);
	}

	/// <summary>
	/// The map has saved this node as the last visited one, which is how the adventure panel knows
	/// the chapter to show.
	/// </summary>
	protected virtual void HandleArrival() {
		switch (NodeType) {
		case AdvMapNodeType.WorldPortal:
			SolvaraMonoSingleton<AdventureMap>.Instance.ChangeWorld(WorldId, AdvMapNodeType.WorldPortal);
			break;
		case AdvMapNodeType.BattleTowerEnterPortal:
			SolvaraMonoSingleton<AdventureMap>.Instance.ChangeWorldToBattleTower();
			break;
		default:
			SolvaraMonoSingletonPanel<AdventurePanel>.Instance.AnimateIn();
			break;
		}
	}
}
