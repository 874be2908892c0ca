using TMPro;
using UnityEngine;

/// <summary>
/// A unit captured in the stage, shown on the stage clear panel: rarity disc, unit icon, a NEW or
/// SOLD label and a puff of smoke when it appears.
/// </summary>
public class UIStageClearPanelUnitIcon : SolvaraMonoBehaviour
{
    public tk2dSprite Disk;
    public tk2dSprite Icon;
    public TextMeshPro LowerTextMesh;
    public ParticleSystem ParticleSmoke;
}
