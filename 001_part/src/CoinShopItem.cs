/*
 * Serializable shop entry: a coin amount, its price, display text and sprite.
 */
using System;
using UnityEngine;

[Serializable]
public class CoinShopItem {
    public string ItemId;
    public string Title;
    public string Description;
    public int Coins;
    public int Price;
    public string CustomSprite;
}
