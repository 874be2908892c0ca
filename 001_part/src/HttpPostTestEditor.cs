/*
 * Asset that holds a server address, a script name and a list of name/value string pairs, spaced
 * apart in the inspector.
 */
using System;
using UnityEngine;

public class HttpPostTestEditor : ScriptableObject
{
  [Space(10f)]
  public string ServerAddress;
  [Space(10f)]
  public string ScriptName;
  [Space(30f)]
  public DataHash[] DataHash;
}

[Serializable]
public class DataHash
{
  public string Name;
  public string Value;
}
