/*
 * Base pooled effect: Activate waits Duration seconds, one by default, then calls Deactivate,
 * which recycles the object.
 */
using System.Collections;
using UnityEngine;

public class PooledAnimationEffect : BaseAnimationEffect
{
	public float Duration = 1f;

	public override void Activate()
	{
		StartCoroutine(RecycleToPoolCoroutine());
	}

	public override void Deactivate()
	{
		ObjectPoolManager.RecycleToPool(base.gameObject);
	}

	private IEnumerator RecycleToPoolCoroutine()
	{
		yield return new WaitForSeconds(Duration);
		Deactivate();
	}
}
