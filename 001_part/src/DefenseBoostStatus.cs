/// <summary>
/// Adjusts the damage a unit takes through DmgReduction and DmgReductionMult in the shared
/// parameters, and can end early after a set number of hits. When NumOfHits is above zero,
/// Initialise hooks AfterTakingDamage, and each hit counts down. At zero the status sets its
/// Duration to 0 and asks StatusControl to remove it. Otherwise it lasts until its duration runs
/// out, which ticks at turn start.
/// </summary>
public class DefenseBoostStatus : StatusData {
	public int AddedDmgReduction;
	public float AddedDmgReductionMult;
	public int NumOfHits;

	/// <summary>
	/// Values are shown negated. AddedDmgReduction 5 reads "-5 damage taken per hit", and
	/// AddedDmgReductionMult 0.2 with 3 hits reads "-20% in damage received for 3 hits".
	/// </summary>
	public override string Description { get { return (AddedDmgReduction != 0 ? (-AddedDmgReduction > 0 ? "+" : string.Empty) + (-AddedDmgReduction) + " damage taken per hit" + (NumOfHits > 0 ? " for " + NumOfHits + (NumOfHits > 1 ? " hits" : " hit") : string.Empty) :
		((-AddedDmgReductionMult > 0 ? "+" : string.Empty) + ((-AddedDmgReductionMult).ToString("0.#%")) + " in damage received" + (NumOfHits > 0 ? " for " + NumOfHits + (NumOfHits > 1 ? " hits" : " hit") : string.Empty))); } }
	public override string ShortForm { get { return "DEF"; } }

	public override BuffTypeEnum BuffType { get { return (AddedDmgReduction < 0 || AddedDmgReductionMult < 0 ? BuffTypeEnum.Negative : BuffTypeEnum.Positive); } }

	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false) {
		base.Initialise(affectedUnit, originator, reinitFromSave);
		if (!reinitFromSave) {
			AffectedUnit.StatusControl.Parameters.DmgReduction += AddedDmgReduction;
			AffectedUnit.StatusControl.Parameters.DmgReductionMult += AddedDmgReductionMult;
		}
		// A value of zero or less means there is no hit limit and no handler is attached.
		if (NumOfHits > 0)
			AffectedUnit.AfterTakingDamage += HandleAfterTakingDamage;
	}

	public void ResetValue (int amt) {
		AffectedUnit.StatusControl.Parameters.DmgReduction -= AddedDmgReduction;
		AffectedUnit.StatusControl.Parameters.DmgReductionMult -= AddedDmgReductionMult;
		AddedDmgReduction = amt;
		AddedDmgReductionMult = 0;
		AffectedUnit.StatusControl.Parameters.DmgReduction += AddedDmgReduction;
		AffectedUnit.StatusControl.Parameters.DmgReductionMult += AddedDmgReductionMult;
	}

	public void ResetValue (float amt) {
		AffectedUnit.StatusControl.Parameters.DmgReduction -= AddedDmgReduction;
		AffectedUnit.StatusControl.Parameters.DmgReductionMult -= AddedDmgReductionMult;
		AddedDmgReduction = 0;
		AddedDmgReductionMult = amt;
		AffectedUnit.StatusControl.Parameters.DmgReduction += AddedDmgReduction;
		AffectedUnit.StatusControl.Parameters.DmgReductionMult += AddedDmgReductionMult;
	}

	public override void CleanUp () {
		AffectedUnit.AfterTakingDamage -= HandleAfterTakingDamage;
		AffectedUnit.StatusControl.Parameters.DmgReduction -= AddedDmgReduction;
		AffectedUnit.StatusControl.Parameters.DmgReductionMult -= AddedDmgReductionMult;
		base.CleanUp();
	}

	public override void UpdateTurnStart () {
		base.UpdateDuration();
	}

	private void HandleAfterTakingDamage (DamageObject dmgObj) {
		// Every damage event counts as one hit, whatever its size.
		NumOfHits--;
		if (NumOfHits <= 0) {
			// The handler is unhooked before removal, so later hits no longer decrement the
			// counter.
			AffectedUnit.AfterTakingDamage -= HandleAfterTakingDamage;
			Duration = 0;
			AffectedUnit.StatusControl.Remove(this);
		}
	}
}
