/*
 * Holds the widgets of one pooled row of FriendListPanel, which fills and rebinds them as the list
 * scrolls.
 */
using TMPro;
using UnityEngine;

public class FriendListPanelScrollItem : SolvaraMonoBehaviour {
	public TextMeshPro NameTextMesh;
	public TextMeshPro LvTextMesh;
	public tk2dSprite UnitIcon;
	public TextMeshPro UnitLvTextMesh;
	public TextMeshPro DetailsTextMesh;
	public tk2dSlicedSprite DetailsBg;
	public tk2dUIItem MainBtn;
	public tk2dUIItem Btn1;
	public TextMeshPro Btn1TextMesh;
	public tk2dSlicedSprite Btn1FrameSprite;
	public tk2dUIItem Btn2;
	public TextMeshPro Btn2TextMesh;
	public tk2dSlicedSprite Btn2FrameSprite;
	public GameObject SendFriendOrbSpriteGO;
	/// <summary>
	/// The entry this row currently shows, used by the button click handlers.
	/// </summary>
	public FriendData AssociatedFriendData {
		get;
		set;
	}
}
