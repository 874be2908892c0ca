/*
 * A big glow rises above the unit. Then one small glow per teammate flies to that teammate and
 * ends in sparkles on them, and the effect is recycled. IsRunning stays true from Play until
 * recycling.
 */
using System.Collections;
using UnityEngine;

public class RejuvenationEffect : MonoBehaviour
{
	public ParticleSystem BigGlowParticleSys;

	public ParticleSystem[] SmallGlowParticleSys;

	public ParticleSystem[] SparklyParticleSys;

	[System.NonSerialized]
	public bool IsRunning;

	public Coroutine Play(UnitEntity unit)
	{
		IsRunning = true;
		// Glow positions are reset because the previous run's tweens left them moved.
		BigGlowParticleSys.transform.localPosition = Vector3.zero;
		for (int i = 0; i < SmallGlowParticleSys.Length; i++)
		{
			SmallGlowParticleSys[i].transform.localPosition = Vector3.zero;
		}
		return StartCoroutine(PlayCoroutine(unit));
	}

	private IEnumerator PlayCoroutine(UnitEntity unit)
	{
		BigGlowParticleSys.Play();
		Go.to(BigGlowParticleSys.transform, 0.8f, new TweenConfig().position(new Vector3(0f, 300f, 0f), useLocalPosition: true));
		yield return new WaitForSeconds(BigGlowParticleSys.duration * 0.7f);
		UnitEntity[] unitsFromTeam = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(unit.TeamIndex);
		// Team slots map by index to SmallGlowParticleSys and SparklyParticleSys, so both arrays
		// need at least as many entries as the team array. Null slots are skipped.
		for (int i = 0; i < unitsFromTeam.Length; i++)
		{
			if (unitsFromTeam[i] != null)
			{
				SmallGlowParticleSys[i].Play();
				Go.to(SmallGlowParticleSys[i].transform, 1f, new TweenConfig().position(unitsFromTeam[i].transform.position, useLocalPosition: false).setEaseType(EaseType.CubicInOut));
			}
		}
		yield return new WaitForSeconds(0.85f);
		for (int j = 0; j < unitsFromTeam.Length; j++)
		{
			if (unitsFromTeam[j] != null)
			{
				SmallGlowParticleSys[j].Stop();
				SparklyParticleSys[j].transform.position = unitsFromTeam[j].transform.position;
				SparklyParticleSys[j].Play();
			}
		}
		yield return new WaitForSeconds(1f);
		IsRunning = false;
		ObjectPoolManager.RecycleToPool(base.gameObject);
	}
}
