/*
 * Grants a timed attack boost to the unit that collects the deposit, then plays its particle
 * effect and destroys itself once the effect has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AttackBonusDeposit : DepositEntity {
	public int PercentBonus = 50;

	public ParticleSystem ActivatedParticleSys;

	public override void Activate(WanJiaQiu unit) {
		base.Activate(unit);

		this.collider.enabled = false;

		AttackBoostStatus attBoostStat = new AttackBoostStatus();
		attBoostStat.Name = "Attack Up";
		// PercentBonus is a whole percentage, so the default 50 becomes an AddedATKMult of 0.5 for
		// a Duration of 3.
		attBoostStat.AddedATKMult = PercentBonus / 100f;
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
