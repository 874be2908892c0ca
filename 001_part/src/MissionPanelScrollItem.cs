/*
 * Holds a MissionData reference plus the public text, sprite, button and GameObject references
 * that one scroll entry uses; it has no logic, so other code fills them.
 */
using UnityEngine;

public class MissionPanelScrollItem : SolvaraMonoBehaviour
{
    public MissionData AttachedMission { get; set; }

    public TMPro.TextMeshPro MissionTitle;
    public TMPro.TextMeshPro MissionDescription;
    public tk2dSprite Icon;
    public tk2dSprite IconOverlay;

    public TMPro.TextMeshPro QtyTextMesh;
    public tk2dUIItem CollectBtn;
    public tk2dSlicedSprite CollectBtnSlicedSprite;
    public TMPro.TextMeshPro CollectBtnTextmesh;
    public GameObject SpecialEventTitleGO;
}
