/*
 * Holds the per-row references that SummonHighlightsPanel fills and reads, and the unit data that
 * the more-info button uses.
 */
using UnityEngine;

public class SummonHighlightsPanelScrollItem : SolvaraMonoBehaviour
{
    public UnitData AssociatedUnitData { get; set;}
    public SpriteRenderer UnitSprite;
    public tk2dSprite UnitSpriteShadow;
    public GameObject[] RarityStarsGO;
    public UnitStatsPane StatsPane;
    public TMPro.TextMeshPro NameTextmesh;
    public ParticleSystem ShinyParticles;
    public GameObject IncreasedRatesBanner;
    public tk2dUIItem MoreInfoBtn;
}
