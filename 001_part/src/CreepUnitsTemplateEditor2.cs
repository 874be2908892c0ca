/*
 * Asset of creep templates. Each template has a display title, a unit number, a sprite radius and
 * collider settings, and skill variants built from FS and passive arrays. The asset also
 * references a unit data asset and a CreepUnitsTemplateEditor.
 */
using System;
using UnityEngine;

public class CreepUnitsTemplateEditor2 : ScriptableObject
{
  public UnitDataEditor UnitDataEditor;
  public CreepUnitsTemplateEditor OldTemplate;
  public CreepUnitTemplateData2[] CreepUnitsTemplates;
}

[Serializable]
public class CreepUnitTemplateData2
{
  public string DisplayTitle;
  public int UnitNum;
  public float SpriteRadius;
  public ColliderTypeEnum ColliderType;
  public float Radius;
  public float HalfHeight;
  public CreepUnitTemplateSkills[] SkillVariants;
}

[Serializable]
public class CreepUnitTemplateSkills
{
  public CreepUnitFSData[] FS;
  public CreepUnitPassiveData[] Passives;
}
