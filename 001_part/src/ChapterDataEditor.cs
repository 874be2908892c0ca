/*
 * Editor asset that pairs one chapter's data with a world id and a chapter id, plus references to
 * the world, unit and creep template assets.
 */
using UnityEngine;

public class ChapterDataEditor : ScriptableObject
{
  public WorldDataEditor WorldDataEditor;
  public UnitDataEditor UnitDataSO;
  public CreepUnitsTemplateEditor2 CreepUnitTemplateEditor;
  public int WorldId;
  public int ChapterId;
  [Space(10f)]
  public ChapterData Chapter;
}
