/*
 * Plays its particle system and, after Duration seconds, stops it and returns the object to the
 * pool.
 */
using System.Collections;
using UnityEngine;

public class ParticleAnimationEffect : PooledAnimationEffect
{
	public ParticleSystem ParticleSys;

	public override void Activate()
	{
		ParticleSys.Play();
		StartCoroutine(RecycleToPoolCoroutine());
	}

	protected IEnumerator RecycleToPoolCoroutine()
	{
		yield return new WaitForSeconds(base.Duration);
		ParticleSys.Stop();
		ObjectPoolManager.RecycleToPool(base.gameObject);
	}
}
