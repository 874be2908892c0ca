using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class DepositsSaveState {
    public string DepositName;
    public int RemainingDuration;
    public float PosX;
    public float PosY;
    public float PosZ;

    /// <summary>
    /// Kept as three numbers in the save, since a vector does not serialise on its own.
    /// </summary>
    [JsonIgnore]
    public Vector3 Position {
        get { return new Vector3(PosX, PosY, PosZ); }
        set {
            PosX = value.x;
            PosY = value.y;
            PosZ = value.z;
        }
    }
}
