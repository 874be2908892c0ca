/// <summary>
/// Adds a flat REC bonus and a REC multiplier to the affected unit's parameters, then subtracts the
/// current field values in CleanUp. The two fields must therefore always equal what was added while
/// the status lives. Description shows the flat part when it is nonzero, otherwise the multiplier
/// as a percent; for example, AddedRECMult 0.15 gives "+15% REC". Either part being negative makes
/// the status a debuff.
/// </summary>
public class RecoveryBoostStatus : StatusData {
	public int AddedREC;
	public float AddedRECMult;

	public override string Description { get { return (AddedREC != 0 ? (AddedREC > 0 ? "+" : string.Empty) + AddedREC + " REC" : (AddedRECMult > 0 ? "+" : string.Empty) + AddedRECMult.ToString("0.#%") + " REC" ); } }
	public override string ShortForm { get { return "REC"; } }

	public override BuffTypeEnum BuffType { get { return (AddedREC < 0 || AddedRECMult < 0 ? BuffTypeEnum.Negative : BuffTypeEnum.Positive); } }

	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false) {
		base.Initialise(affectedUnit, originator, reinitFromSave);
		// The saved parameters already hold the bonus, so a reload does not add it again.
		if (!reinitFromSave) {
			AffectedUnit.StatusControl.Parameters.RecBonus += AddedREC;
			AffectedUnit.StatusControl.Parameters.RecMult += AddedRECMult;
		}
	}

	/// <summary>
	/// The old contribution is removed before the new one is added; calling this switches the
	/// status to flat only.
	/// </summary>
	public void ResetValue (int amt) {
		AffectedUnit.StatusControl.Parameters.RecBonus -= AddedREC;
		AffectedUnit.StatusControl.Parameters.RecMult -= AddedRECMult;
		AddedREC = amt;
		// For example, a status at +10 and 0.2 that is called with 30 leaves RecBonus 20 higher
		// and RecMult 0.2 lower than before.
		AddedRECMult = 0;
		AffectedUnit.StatusControl.Parameters.RecBonus += AddedREC;
		AffectedUnit.StatusControl.Parameters.RecMult += AddedRECMult;
	}

	public void ResetValue (float amt) {
		AffectedUnit.StatusControl.Parameters.RecBonus -= AddedREC;
		AffectedUnit.StatusControl.Parameters.RecMult -= AddedRECMult;
		AddedREC = 0;
		AddedRECMult = amt;
		AffectedUnit.StatusControl.Parameters.RecBonus += AddedREC;
		// The float form mirrors the int form: the flat part becomes zero and only the multiplier
		// stays applied.
		AffectedUnit.StatusControl.Parameters.RecMult += AddedRECMult;
	}

	public override void CleanUp () {
		AffectedUnit.StatusControl.Parameters.RecBonus -= AddedREC;
		AffectedUnit.StatusControl.Parameters.RecMult -= AddedRECMult;
		base.CleanUp();
	}

	public override void UpdateTurnEnd () {
		// Duration only counts down here; the bonus is not reapplied each turn.
		base.UpdateDuration();
	}
}
