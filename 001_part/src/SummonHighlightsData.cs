/*
 * Serializable record pairing a unit number with an increased-rates flag.
 */
using UnityEngine;

[System.Serializable]
public class SummonHighlightsData
{
    public int UnitNum;
    public bool IncreasedRates;
}
