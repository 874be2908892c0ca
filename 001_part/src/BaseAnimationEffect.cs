/*
 * Abstract start and stop contract for pooled visual effects.
 */
using UnityEngine;

public abstract class BaseAnimationEffect : SolvaraMonoBehaviour {
	public abstract void Activate();
	public abstract void Deactivate();
}
