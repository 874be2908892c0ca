/*
 * Base for tip prefabs, which the overlay initialises after instantiating one.
 */
using UnityEngine;

public abstract class SceneTransitionTipsBase : SolvaraMonoBehaviour 
{
	public abstract void Initialise();
}
