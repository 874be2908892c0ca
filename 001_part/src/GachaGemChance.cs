using System;

/// <summary>
/// One unit of the gem summon pool and its weight.
/// </summary>
[Serializable]
public class GachaGemChance
{
  public int UnitNum;
  public float Chance;
}
