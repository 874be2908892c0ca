/*
 * Holds the icon sprite and description text for one shop package entry.
 */
using UnityEngine;


public class ShopPackageItem : SolvaraMonoBehaviour
{
    public tk2dSprite IconSprite;
    public TMPro.TextMeshPro DescriptionTextMesh;
}
