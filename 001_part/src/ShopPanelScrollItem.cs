using TMPro;
using UnityEngine;

/// <summary>
/// Pooled shop row shared by the gem, subscription, coin and valor lists; the panel rebinds the
/// associated product or item whenever the row is redrawn.
/// </summary>
public class ShopPanelScrollItem : SolvaraMonoBehaviour {
    public tk2dUIItem Btn;
    public tk2dSprite IconSprite;
    public SpriteRenderer IconSpriteUnity;
    public TextMeshPro TitleTextMesh;
    public TextMeshPro DescriptionTextMesh;
    public TextMeshPro PriceTextMesh;
    public TextMeshPro PurchaseCountTextMesh;

    public string AssociatedProductID { get; set; }
    public CoinShopItem AssociatedCoinShopItem { get; set; }
    public ValorShopItem AssociatedValorShopItem { get; set; }
}
