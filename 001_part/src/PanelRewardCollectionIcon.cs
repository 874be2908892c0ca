/*
 * Holds the icon, overlay sprite and quantity label of one reward collection icon.
 */
using UnityEngine;

public class PanelRewardCollectionIcon : SolvaraMonoBehaviour {
	public tk2dSprite Icon;
	public tk2dSprite IconOverlay;
	public TMPro.TextMeshPro QtyTextMesh;
}
