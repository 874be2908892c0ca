/*
 * Asset that lists a starting set of user units at a given meta level, along with the unit data
 * asset.
 */
using UnityEngine;

public class StartingUnitsEditor : ScriptableObject
{
  public UnitDataEditor UnitDataSO;
  public int MetaLevel;
  public UserUnitData[] UnitsSetup;
}
