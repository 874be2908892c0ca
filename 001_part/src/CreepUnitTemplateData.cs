/*
 * Serializable, named creep template that holds one creep unit record and an array of unit
 * numbers.
 */
using System;
using TMPro;
using UnityEngine;

[Serializable]
public class CreepUnitTemplateData
{
  public string Name;
  public int[] UnitNums;
  public CreepUnitData CreepUnit;
}
