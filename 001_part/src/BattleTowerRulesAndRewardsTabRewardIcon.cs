/*
 * Holds the button, icon, overlay and quantity text of one reward icon.
 */
using TMPro;
using UnityEngine;

public class BattleTowerRulesAndRewardsTabRewardIcon : SolvaraMonoBehaviour
{
	public tk2dUIItem Btn;

	public tk2dSprite Icon;

	public tk2dSprite IconOverlay;

	public TextMeshPro QtyTextMesh;
}
