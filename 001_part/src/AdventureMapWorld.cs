using UnityEngine;

/// <summary>
/// One world of the adventure map: its nodes, the camera bounds and zoom while it is shown, and
/// the size of the player's marker.
/// </summary>
public class AdventureMapWorld : SolvaraMonoBehaviour {

	public int WorldId;
	/// <summary>
	/// Root of the world's art and nodes; only the shown world's root is active.
	/// </summary>
	public GameObject Node;
	public AdventureMapNode[] Nodes;
	public float CameraXBounds;
	public float CameraYBounds;
	public float ZoomMinBounds = 1f;
	public float ZoomMaxBounds = 1f;
	public float PlayerSpriteSize = 1f;

	protected bool _isInitialised;

	/// <summary>
	/// Runs when the world is first shown; later calls do nothing.
	/// </summary>
	public virtual void Initialise() {
		if (_isInitialised)
			return;
		_isInitialised = true;

		for (int a = 0; a < Nodes.Length; a++) {
			Nodes [a].Initialise ();
		}
	}
}
