/*
 * Asset that groups tk2d sprite collections by kind: portraits, creeps, discs and icons, each with
 * a plain set and a Mena-prefixed set.
 */
using System;
using UnityEngine;

[Serializable]
public class UnitSpriteCollectionEditor : ScriptableObject
{
  public tk2dSpriteCollectionData[] Portraits;
  public tk2dSpriteCollectionData[] Creeps;
  public tk2dSpriteCollectionData[] Discs;
  public tk2dSpriteCollectionData[] Icons;
  public tk2dSpriteCollectionData[] MenaPortraits;
  public tk2dSpriteCollectionData[] MenaCreeps;
  public tk2dSpriteCollectionData[] MenaDiscs;
  public tk2dSpriteCollectionData[] MenaIcons;
}
