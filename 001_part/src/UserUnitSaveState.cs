using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class UserUnitSaveState {
    public float PosX;
    public float PosY;
    public float PosZ;
    public int SSCd;
    public StatusController StatusControl;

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
