/*
 * ScriptableObject asset that holds UnitData records along with a deploy address and a deploy file
 * path.
 */
using System;
using UnityEngine;

[Serializable]
public class UnitDataEditor : ScriptableObject
{
  public string DeployPHPAddress;
  public string DeployPathAndFile;
  public UnitData[] UnitsData;
}
