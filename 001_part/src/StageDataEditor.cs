/*
 * Editor asset for authoring one stage. It references the world and creep template assets and
 * holds settings for pattern, waves, creep template choice, creep levels and initial cooldown
 * ranges, plus the resulting StageData.
 */
using UnityEngine;

public class StageDataEditor : ScriptableObject
{
  public WorldDataEditor WorldDataEditor;
  public CreepUnitsTemplateEditor2 CreepUnitTemplateEditor;
  public string StageIdAnchor;
  public int PatternId;
  public int WaveNum;
  public int SwapWaveNum;
  [Space(10f)]
  public int CreepTemplateUnitNum;
  public int CreepTemplateSkillVariant;
  public int CurWaveIdxPointer;
  public int BossMetaLvl;
  public int[] CreepMetaLvl;
  public int[] CreepLvlMin;
  public int[] CreepLvlMax;
  public bool RandomInitCd;
  public int CdInitMin;
  public int CdInitMax;
  [Space(10f)]
  public CreepUnitData RuntimeCreepDataPointer;
  [Space(10f)]
  public StageData StageData;

  /// <summary>
  /// Stage categories with an explicit int backing type, numbered from 0 in the order listed.
  /// </summary>
  public enum StageType : int
 {
    Adventure,
    MoneyPlant,
    Flower,
 };
}
