/*
 * Fixed z depths for the game's layers, running from player units at 0 to ground deposits at 4.
 */
using UnityEngine;

public static class LayerGuide {
    public readonly static float PLAYER_UNITS_Z_POS = 0f;
    public readonly static float DEPOSITS_Z_POS = 1f;
    //Boss units.
    public readonly static float BOSS_UNITS_Z_POS = 2f;
    public readonly static float CREEP_UNITS_Z_POS = 3f;
    public readonly static float GROUND_DEPOSITS_Z_POS = 4f;
}
