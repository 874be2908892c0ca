/*
 * ScriptableObject asset that holds an array of CreepUnitTemplateData creep templates.
 */
using UnityEngine;

public class CreepUnitsTemplateEditor : ScriptableObject
{
  public CreepUnitTemplateData[] CreepUnitsTemplates;
}
