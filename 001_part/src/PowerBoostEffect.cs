/*
 * Plays an aura that is tinted and scaled to the unit's radius, then recycles after the aura's
 * duration.
 */
using System.Collections;
using UnityEngine;

public class PowerBoostEffect : MonoBehaviour
{
	public ParticleSystem AuraParticleSys;

	public Coroutine Play(UnitEntity unit, Color auraColour)
	{
		AuraParticleSys.startColor = auraColour;
		// Radius 130 gives scale 2 and start size 150. Radius 40 gives a scale of about 0.62, with
		// the size clamped at 75.
		float num = unit.Radius / 65f;
		AuraParticleSys.transform.localScale = new Vector3(num, num, 1f);
		AuraParticleSys.startSize = 75f * Mathf.Clamp(num, 1f, 2f);
		return StartCoroutine(PlayCoroutine());
	}

	private IEnumerator PlayCoroutine()
	{
		AuraParticleSys.Play();
		yield return new WaitForSeconds(AuraParticleSys.duration);
		ObjectPoolManager.RecycleToPool(base.gameObject);
	}
}
