/*
 * Serializable records for one calendar month: its year, month, id, and a list of rewards, each
 * tied to a day number.
 */
using System;
using UnityEngine;

[Serializable]
public class CalendarData
{
  public int Year;
  public int Month;
  public string Id;
  public CalendarRewardData[] CalendarReward;
}

[Serializable]
public class CalendarRewardData
{
  public int Day;
  public RewardData Reward;
}
