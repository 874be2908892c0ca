using TMPro;
using UnityEngine;

/// <summary>
/// One stage of the chapter shown in the adventure panel, with its single-player and co-op start
/// buttons; a locked stage shows the lock instead of the buttons.
/// </summary>
public class AdventurePanelStageScrollItem : SolvaraMonoBehaviour
{
	public TextMeshPro NameTextMesh;
	public TextMeshPro StaminaTextMesh;
	public GameObject ClearedGO;
	public GameObject LockedGO;
	public tk2dUIItem StartSPBtn;
	public tk2dUIItem StartCoOpBtn;

	public StageData AttachedStage { get; set; }
}
