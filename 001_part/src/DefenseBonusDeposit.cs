/*
 * Gives the collecting unit a timed damage-reduction status, plays its particle effect and
 * destroys itself once the effect finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DefenseBonusDeposit : DepositEntity {
	public float PercentDmgReduction = .5f;

	public ParticleSystem ActivatedParticleSys;

	public override void Activate(WanJiaQiu unit) {
		base.Activate(unit);

		this.collider.enabled = false;

		DefenseBoostStatus attBoostStat = new DefenseBoostStatus();
		attBoostStat.Name = "Defense Up";
		// The value is used as a fraction as it stands, so the default .5 is passed through
		// unchanged, with a Duration of 3.
		attBoostStat.AddedDmgReductionMult = PercentDmgReduction;
		attBoostStat.Duration = 3;

		unit.StatusControl.Add(attBoostStat, null);

		Job animJob = AnimateActivated();
		animJob.jobComplete += (bool obj) => {
			CleanUp();
		};
	}

	protected override Job AnimateActivated() {
		return Job.Make(AnimateActivatedCoroutine());
	}

	IEnumerator AnimateActivatedCoroutine() {
		ActivatedParticleSys.Play();

		yield return new WaitForSeconds(ActivatedParticleSys.duration);
	}
}
