/*
 * Holds the widgets for one league reward row: name, icon, rank and rating labels, and per-slot
 * reward objects, icons, overlays and labels.
 */
using UnityEngine;

public class ArenaPanelRewardScrollItem : SolvaraMonoBehaviour
{
    #region From Editor
    
	public TMPro.TextMeshPro LeagueNameTextMesh;
	public tk2dSprite LeagueIcon;
	
	public GameObject LeagueRankGO;
	public TMPro.TextMeshPro LeagueRankTextMesh;
	public TMPro.TextMeshPro LeagueRatingTextMesh;
	
	public GameObject[] RewardsGO;
	public tk2dSprite[] RewardsIcon;
	public tk2dSprite[] RewardsIconOverlay;
	public TMPro.TextMeshPro[] RewardsTextMesh;
    
    #endregion
}
