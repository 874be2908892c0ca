/*
 * Holds the editor-assigned labels, league icon and inspect button for one arena ranking row, plus
 * the opponent data other code attaches to it.
 */
using UnityEngine;

public class ArenaPanelRankingScrollItem : SolvaraMonoBehaviour
{
    #region From Editor 
    
	public TMPro.TextMeshPro RankingTextMesh;
	
	public TMPro.TextMeshPro NameTextMesh;
	public TMPro.TextMeshPro LvlNWinsTextMesh;
	
	public tk2dSprite LeagueIcon;
	public TMPro.TextMeshPro RatingTextMesh;

	public tk2dUIItem InspectBtn;

    #endregion

    #region Public properties
    
    public ArenaOpponentData AttachedRankingOpponent { get; set; }

    #endregion
}
