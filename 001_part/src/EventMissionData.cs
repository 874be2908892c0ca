/*
 * Extends MissionData with how an event mission recurs and when it ends.
 */
using UnityEngine;

[System.Serializable]
public class EventMissionData : MissionData
{
    public enum CycleTypeEnum
    {
        OneOff,
        Repeatable,
        Daily
    }

    public CycleTypeEnum CycleType;
    public int EndTime;
}
