/*
 * ScriptableObject asset that holds a reference to the unit data asset and another to the world
 * data asset.
 */
using UnityEngine;

[System.Serializable]
public class UnitWikiDataEditor : ScriptableObject
{
  public UnitDataEditor UnitDataEditor;
  public WorldDataEditor WorldDataEditor;
}
