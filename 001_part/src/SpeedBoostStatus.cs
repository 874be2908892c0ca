/// <summary>
/// Adds a flat SPD bonus and an SPD multiplier to the affected unit's parameters, then removes the
/// current field values in CleanUp. AddedSPD and AddedSPDMult must therefore always match what was
/// applied. Description prefers the flat value; for example, AddedSPD 0 and AddedSPDMult -0.25
/// gives "-25% SPD", and the negative part makes the status a debuff.
/// </summary>
public class SpeedBoostStatus : StatusData {
	public int AddedSPD;
	public float AddedSPDMult;

	public override string Description { get { return (AddedSPD != 0 ? (AddedSPD > 0 ? "+" : string.Empty) + AddedSPD + " SPD" : (AddedSPDMult > 0 ? "+" : string.Empty) + AddedSPDMult.ToString("0.#%") + " SPD" ); } }
	public override string ShortForm { get { return "SPD"; } }

	public override BuffTypeEnum BuffType { get { return (AddedSPD < 0 || AddedSPDMult < 0 ? BuffTypeEnum.Negative : BuffTypeEnum.Positive); } }

	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false) {
		base.Initialise(affectedUnit, originator, reinitFromSave);
		// The saved parameters already hold the bonus, so a reload does not add it again.
		if (!reinitFromSave) {
			AffectedUnit.StatusControl.Parameters.SpdBonus += AddedSPD;
			AffectedUnit.StatusControl.Parameters.SpdMult += AddedSPDMult;
		}
	}

	/// <summary>
	/// The old contribution is removed before the new one is added; calling this switches the
	/// status to flat only.
	/// </summary>
	public void ResetValue (int amt) {
		AffectedUnit.StatusControl.Parameters.SpdBonus -= AddedSPD;
		AffectedUnit.StatusControl.Parameters.SpdMult -= AddedSPDMult;
		AddedSPD = amt;
		// For example, a status at +5 and 0.1 that is called with 20 leaves SpdBonus 15 higher and
		// SpdMult 0.1 lower than before.
		AddedSPDMult = 0;
		AffectedUnit.StatusControl.Parameters.SpdBonus += AddedSPD;
		AffectedUnit.StatusControl.Parameters.SpdMult += AddedSPDMult;
	}

	public void ResetValue (float amt) {
		AffectedUnit.StatusControl.Parameters.SpdBonus -= AddedSPD;
		AffectedUnit.StatusControl.Parameters.SpdMult -= AddedSPDMult;
		AddedSPD = 0;
		AddedSPDMult = amt;
		AffectedUnit.StatusControl.Parameters.SpdBonus += AddedSPD;
		// The float form mirrors the int form, so after it only the multiplier stays applied.
		AffectedUnit.StatusControl.Parameters.SpdMult += AddedSPDMult;
	}

	public override void CleanUp () {
		AffectedUnit.StatusControl.Parameters.SpdBonus -= AddedSPD;
		AffectedUnit.StatusControl.Parameters.SpdMult -= AddedSPDMult;
		base.CleanUp();
	}

	public override void UpdateTurnEnd () {
		// Duration only counts down here; the speed change is not reapplied each turn.
		base.UpdateDuration();
	}
}
