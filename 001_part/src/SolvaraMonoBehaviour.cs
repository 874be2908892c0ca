using UnityEngine;

/// <summary>
/// Common base of the game's behaviours (panels, scroll items, map nodes, ...).
/// </summary>
public abstract class SolvaraMonoBehaviour : MonoBehaviour
{
}
