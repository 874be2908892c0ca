/*
 * Absorbs incoming damage from a pool of ShieldAmt before the damage lands. A BeforeTakingDamage
 * handler drains AdditionalDmg first and then OriginalDmg, and removes the status once the pool
 * reaches zero. A text toast appears at most once per turn number. The status also expires through
 * its duration at turn start.
 */
using UnityEngine;

public class ManaShieldStatus : StatusData {
	public int ShieldAmt;
	public ElementEnum OriginatorElement;
	/// <summary>
	/// Holds the TurnNumber of the last toast, and -1 before any toast.
	/// </summary>
	private int _turnToastLastCreated = -1;

	public override string Description { get { return "You are shielded for " + ShieldAmt + " damage."; } }
	public override string ShortForm { get { return "SHIELD"; } }
	public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Positive; } }

	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false) {
		base.Initialise(affectedUnit, originator, reinitFromSave);

		AffectedUnit.BeforeTakingDamage -= HandleBeforeTakingDamage;
		AffectedUnit.BeforeTakingDamage += HandleBeforeTakingDamage;
	}

	public void ResetAmt (int amt) {
		ShieldAmt = amt;
	}

	public override void CleanUp () {
		AffectedUnit.BeforeTakingDamage -= HandleBeforeTakingDamage;
		base.CleanUp();
	}

	private void HandleBeforeTakingDamage (DamageObject dmgObj) {
		// Example: a shield of 30 against 10 additional and 50 original damage leaves 0 additional
		// damage, 30 original damage and a shield of 0, so the status is removed.
		if (dmgObj.AdditionalDmg >= ShieldAmt) {
			dmgObj.AdditionalDmg -= ShieldAmt;
			ShieldAmt = 0;
		} else {
			ShieldAmt -= dmgObj.AdditionalDmg;
			dmgObj.AdditionalDmg = 0;
			if (dmgObj.OriginalDmg >= ShieldAmt) {
				dmgObj.OriginalDmg -= ShieldAmt;
				ShieldAmt = 0;
			} else {
				ShieldAmt -= dmgObj.OriginalDmg;
				dmgObj.OriginalDmg = 0;
			}
		}
		if (_turnToastLastCreated != SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber) {
			_turnToastLastCreated = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;
			SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "SHIELD", SolvaraColor.ElementColor1[(int)OriginatorElement],
				SolvaraColor.ElementColor2[(int)OriginatorElement], 0.7f);
		}
		if (ShieldAmt <= 0) {
			CleanUp();
			AffectedUnit.StatusControl.Statuses.Remove(this);
		}
	}

	public override void UpdateTurnStart () {
		base.UpdateDuration();
	}
}
