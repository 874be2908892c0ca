/*
 * Asset that holds world data with deploy settings, plus references to two unit data assets and
 * the creep template asset.
 */
using UnityEngine;

public class WorldDataEditor : ScriptableObject
{
  public string DeployPHPAddress;
  public string DeployPathAndFile;
  public UnitDataEditor UnitDataSO;
  public UnitDataEditor UnitDataOldSO;
  public CreepUnitsTemplateEditor2 CreepUnitTemplateEditor;
  public WorldData[] Worlds;
}
