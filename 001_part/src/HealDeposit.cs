/*
 * On pickup, disables both colliders, sums the TotRec of the unit's team members that are not
 * null, applies the heal and shows a heal toast. It then hides the sprite, plays the particles and
 * destroys itself when they finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Heals the collecting unit by a share of its whole team's TotRec total, scaled by Boost.
/// </summary>
public class HealDeposit : DepositEntity {
	public float PercentHeal = 1f;

	public ParticleSystem ActivatedParticleSys;

	public bool DoNotAnchorEffect { get; set; }

	public override void Initialise() {
		base.Initialise();
		// Reset on each Initialise, so a caller must set it after initialising to place the toast
		// at the deposit instead of following the unit.
		DoNotAnchorEffect = false;
	}

	public override void Activate(WanJiaQiu unit) {
		base.Activate(unit);

		this.collider.enabled = false;
		ColliderCast.enabled = false;

		// Team index 1 reads Team1PlayerUnits, and any other index reads Team2PlayerUnits, with
		// otherwise identical steps.
		if (unit.TeamIndex == 1) {
			var totHeal = 0;

			for (int x = 0; x < SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits.Count; x++) {
				if (SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[x] != null) {
					totHeal += SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[x].TotRec;
				}
			}

			// For example, TotRec values of 300 and 200 with one null slot, a PercentHeal of 0.5
			// and a Boost of 1.2 give floor(0.5 × 500 × 1.2) = 300.
			var healVal = Mathf.FloorToInt(PercentHeal * totHeal * Boost);

			// Any FesterStack cancels the heal entirely, though a toast showing 0 is still
			// created.
			if (unit.StatusControl.Parameters.FesterStack > 0)
				healVal = 0;

			unit.CurHp += healVal;

			if (!DoNotAnchorEffect)
				SolvaraMonoSingleton<UIToastController>.Instance.CreateHealTextToast(unit.transform, unit.transform.position, healVal, unit.TeamIndex);
			else
				SolvaraMonoSingleton<UIToastController>.Instance.CreateHealTextToast(null, this.transform.position, healVal, unit.TeamIndex);
		} else {
			var totHeal = 0;

			for (int x = 0; x < SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits.Count; x++) {
				if (SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[x] != null) {
					totHeal += SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[x].TotRec;
				}
			}

			var healVal = Mathf.FloorToInt(PercentHeal * totHeal * Boost);

			if (unit.StatusControl.Parameters.FesterStack > 0)
				healVal = 0;

			unit.CurHp += healVal;

			if (!DoNotAnchorEffect)
				SolvaraMonoSingleton<UIToastController>.Instance.CreateHealTextToast(unit.transform, unit.transform.position, healVal, unit.TeamIndex);
			else
				SolvaraMonoSingleton<UIToastController>.Instance.CreateHealTextToast(null, this.transform.position, healVal, unit.TeamIndex);
		}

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
