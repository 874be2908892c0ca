/*
 * Plays sky rays, then sparkly hearts once 70% of the first ray's duration has passed, and
 * recycles one second after the hearts end. SkyRayParticleSys must be non-empty.
 */
using System.Collections;
using UnityEngine;

public class LovingHeartsEffect : MonoBehaviour
{
	public ParticleSystem[] SkyRayParticleSys;

	public ParticleSystem SparklyHeartParticleSys;

	public Coroutine Play()
	{
		return StartCoroutine(PlayCoroutine());
	}

	private IEnumerator PlayCoroutine()
	{
		for (int i = 0; i < SkyRayParticleSys.Length; i++)
		{
			SkyRayParticleSys[i].Play();
		}
		yield return new WaitForSeconds(SkyRayParticleSys[0].duration * 0.7f);
		SparklyHeartParticleSys.Play();
		yield return new WaitForSeconds(SparklyHeartParticleSys.duration + 1f);
		ObjectPoolManager.RecycleToPool(base.gameObject);
	}
}
