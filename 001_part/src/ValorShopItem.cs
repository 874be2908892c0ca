/*
 * Serializable shop entry: reward, price, display text, sprite and maximum purchase count.
 */
using System;

using UnityEngine;

[Serializable]
public class ValorShopItem {
    public string ItemId;
    public string Title;
    public string Description;
    public RewardData Reward;
    public int Price;
    public string CustomSprite;
    public int MaxPurchaseCount;
}
