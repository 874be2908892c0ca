using System;

[Serializable]
public class CreepUnitSaveState {
    public float PosX;
    public float PosY;
    public int CurHp;
    public int[] AttackCds;
    public StatusController StatusControl;
    /// <summary>
    /// Set only for creeps that joined mid-wave; the others are rebuilt from the wave data.
    /// </summary>
    public CreepUnitData CreepData;
}
