using TMPro;
using UnityEngine;

/// <summary>
/// One day of the login calendar or the new battler gift row: the reward's icon and quantity, and
/// the overlay and text that mark it as claimed.
/// </summary>
public class CalendarItem : SolvaraMonoBehaviour {
    public tk2dSprite IconSprite;
    public TextMeshPro QtyTextMesh;
    public tk2dSprite Overlay;
    public TextMeshPro ClaimedTextMesh;
}
