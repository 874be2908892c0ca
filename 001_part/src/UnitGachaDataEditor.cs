/*
 * Asset that holds the orb and gem gacha chance tables alongside the unit data asset.
 */
using System;
using UnityEngine;

[Serializable]
public class UnitGachaDataEditor : ScriptableObject
{
  public UnitDataEditor UnitDataEditor;
  public GachaOrbChance[] UnitOrbGacha;
  public GachaGemChance[] UnitGemGacha;
}
