using TMPro;
using UnityEngine;

/// <summary>
/// One row of a co-op room: the player's number and name, and the unit that player brings.
/// </summary>
public class CoOpPanelJoinedRoomPlayerScrollItem : SolvaraMonoBehaviour
{
	public TextMeshPro PlayerCountTextMesh;
	public TextMeshPro UsernameTextMesh;
	public tk2dSprite Icon;
	public TextMeshPro UnitLvlTextMesh;
}
