/*
 * Tints the inherited particle effect with Color at half alpha before playing it.
 */
using UnityEngine;

public class PowerSapEffect : ParticleAnimationEffect
{
	[System.NonSerialized]
	public Color Color;

	public override void Activate()
	{
		Color.a = 0.5f;
		ParticleSys.startColor = Color;
		ParticleSys.Play();
		StartCoroutine(RecycleToPoolCoroutine());
	}
}
