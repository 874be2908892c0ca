/*
 * Holds the display references for one mail list row and the MailData it shows.
 * SetDescriptionWidth resizes either the description text or its canvas.
 */
using TMPro;
using UnityEngine;

public class MailListScrollItem : SolvaraMonoBehaviour
{
    public tk2dSprite Icon;
    public tk2dSprite IconOverlay;
    public TextMeshPro QtyTextMesh;
    public TextMeshPro MailTitle;
    public TextMeshPro MailDescription;
    public tk2dUIItem ReceiveMailBtn;
    public TextMeshPro ExpiryTextMesh;
    public TextMeshPro ClaimMailTextMesh;
    public Canvas DescriptionCanvas;

    public MailData AttachedMail { get; set; }

    public void SetDescriptionWidth(float width)
    {
        // If the description text is visible, its own rect gets the width at height 105; otherwise
        // the enclosing canvas gets it at height 50.
        if (MailDescription.renderer.isVisible)
            MailDescription.GetComponent<RectTransform>().sizeDelta = new Vector2(width, 105);
        else
            DescriptionCanvas.GetComponent<RectTransform>().sizeDelta = new Vector2(width, 50);
    }
}
