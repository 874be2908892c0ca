using UnityEngine;

/// <summary>
/// Fixed stage together with the user units used to play it.
/// </summary>
public class PresetStageSO : ScriptableObject
{
  public StageData StageData;
  public UserUnitData[] UserUnits;
}
