using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sets the collecting unit's velocity multiplier relative to its maximum, guarded so one deposit
/// activates only once. It then hides its sprite, plays its particles and destroys itself.
/// </summary>
public class SpeedBonusDeposit : DepositEntity {
	public ParticleSystem ActivatedParticleSys;
	public float PercentBonus = 100f;

	private bool _activated;

	public override void Activate(WanJiaQiu unit) {
		if (_activated)
			return;

		base.Activate(unit);

		_activated = true;

		this.collider.enabled = false;

		// A PercentBonus of 100 with a Boost of 1.5 passes 1.5.
		unit.SetVelocityMultBasedOnMax(PercentBonus / 100f * Boost);

		Job animJob = AnimateActivated();
		animJob.jobComplete += (bool obj) => {
			CleanUp();
		};
	}

	protected override Job AnimateActivated() {
		return Job.Make(AnimateActivatedCoroutine());
	}

	IEnumerator AnimateActivatedCoroutine() {
		_sprite.gameObject.SetActive(false);

		ActivatedParticleSys.Play();

		yield return new WaitForSeconds(ActivatedParticleSys.duration);
	}
}
