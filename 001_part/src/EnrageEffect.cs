/*
 * Shows an enrage burst on a caster. The effect attaches to the caster and spawns a pooled
 * power-boost aura tinted fire. It pops an "ENRAGE" toast halfway through the aura and deactivates
 * itself when the aura's duration ends. CasterUnit must be set before Activate.
 */
using UnityEngine;

public class EnrageEffect : BaseAnimationEffect
{
	[SerializeField]
	private ParticleSystem _particleSys;

	[SerializeField]
	private PowerBoostEffect _powerBoostPrefab;

	public UnitEntity CasterUnit { get; set; }

	public override void Activate()
	{
		transform.parent = CasterUnit.transform;
		transform.localPosition = new Vector3(0f, 0f, 0.1f);
		Vector3 position = CasterUnit.transform.position;
		position.z += 270f;
		GameObject gameObject = ObjectPoolManager.InstantiateGO(_powerBoostPrefab.gameObject, position, Quaternion.identity);
		PowerBoostEffect powerBoostEffect = gameObject.GetComponent<PowerBoostEffect>();
		gameObject.transform.parent = CasterUnit.transform;
		powerBoostEffect.Play(CasterUnit, SolvaraColor.Fire2);
		// Both timers run on the fixed-update driver, so a 2 s aura shows the toast at 1 s and
		// runs Deactivate at 2 s.
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(powerBoostEffect.AuraParticleSys.duration * 0.5f, delegate
		{
			SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(CasterUnit.transform.position, "ENRAGE", SolvaraColor.Red, SolvaraColor.Fire1, 1.2f);
		}));
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(powerBoostEffect.AuraParticleSys.duration, delegate
		{
			Deactivate();
		}));
		if ((bool)_particleSys)
		{
			_particleSys.Play();
		}
	}

	public override void Deactivate()
	{
		if ((bool)_particleSys)
		{
			_particleSys.Stop();
		}
		// Recycling waits one particle lifetime so particles already emitted can finish; with no
		// particle system the wait is zero.
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(((bool)_particleSys) ? _particleSys.startLifetime : 0f, delegate
		{
			ObjectPoolManager.RecycleToPool(base.gameObject);
		}));
	}
}
