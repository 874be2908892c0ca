using System;

/// <summary>
/// One unit of the orb summon pool and its weight.
/// </summary>
[Serializable]
public class GachaOrbChance
{
  public int UnitNum;
  public float Chance;
}
