/*
 * Flies a heal particle from one unit to another, tinted by the source unit's element. It then
 * fires a burst at the target and returns itself to the pool.
 */
using System;
using System.Collections;
using UnityEngine;

public class HealTargetEffect : SolvaraMonoBehaviour
{
	public ParticleSystem MainPS;

	public ParticleSystem BurstPS;

	public void Play(UnitEntity from, UnitEntity to, Action onTravelComplete)
	{
		base.transform.position = from.transform.position;
		MainPS.startColor = SolvaraColor.GetElementColor2(from.AssignedUnitData.Elem);
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(PlayCoroutine(from, to, onTravelComplete));
	}

	private IEnumerator PlayCoroutine(UnitEntity from, UnitEntity to, Action onTravelComplete)
	{
		float t = 0f;
		// Fixed steps are counted until the 0.7 s tween has had time to end; a null target skips
		// travel and runs the callback at once.
		if ((bool)to)
		{
			MainPS.Play();
			Go.to(base.transform, 0.7f, new TweenConfig().position(to.transform.position, useLocalPosition: false).setEaseType(EaseType.CubicInOut));
			for (; t <= 0.7f; t += Time.fixedDeltaTime)
			{
				yield return Utility.WaitForFixedUpdate;
			}
		}
		if (onTravelComplete != null)
		{
			onTravelComplete();
		}
		MainPS.Stop();
		if ((bool)to)
		{
			BurstPS.Play();
		}
		// About one more second lets the burst play out before recycling.
		t = 0f;
		while (t <= 1f)
		{
			yield return Utility.WaitForFixedUpdate;
			t += Time.fixedDeltaTime;
		}
		ObjectPoolManager.RecycleToPool(base.gameObject);
	}
}
