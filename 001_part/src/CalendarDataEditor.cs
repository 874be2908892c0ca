/*
 * ScriptableObject asset that holds an array of calendar months together with a deploy address and
 * a deploy file path.
 */
using UnityEngine;

public class CalendarDataEditor : ScriptableObject
{
  public string DeployPHPAddress;
  public string DeployPathAndFile;
  public CalendarData[] Calendar;
}
