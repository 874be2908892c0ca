using UnityEngine;

/// <summary>
/// A unit's portrait standing on its shadow, as the team views show it.
/// </summary>
public class TeamPanelUnitDisplay : SolvaraMonoBehaviour
{
	public SpriteRenderer Sprite;
	public Transform SpriteTransform;
	public tk2dSprite Shadow;
}
