/*
 * Holds references to one hall-of-fame row's texts, league icon, unit icons, gold frame and
 * particle, plus the ranked player it shows.
 */
using UnityEngine;

public class ArenaHallOfFamePanelScrollItem : SolvaraMonoBehaviour
{
    #region Fields

    public RankedUserData AttachedPlayer { get; set; }

    public TMPro.TextMeshPro TitleTextMesh;
    public TMPro.TextMeshPro NameTextMesh;
    public tk2dSprite LeagueIcon;
    public TMPro.TextMeshPro RatingTextMesh;
    public tk2dUIItem Btn;
    public tk2dBaseSprite GoldFrame;
    public TeamPanelUnitIcon[] UnitIcons;
    public ParticleSystem Particle;
    #endregion
}
