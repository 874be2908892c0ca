/// <summary>
/// Adjusts a unit's damage by adding a flat DmgBonus and a DmgMult to the shared
/// StatusControl.Parameters. CleanUp subtracts exactly what was added, so stacked statuses stay
/// additive. The duration ticks at turn end.
/// </summary>
public class DamageBoostStatus : StatusData {
	public int AddedDMG;
	public float AddedDMGMult;

	/// <summary>
	/// The flat value is shown if it is nonzero, and the multiplier otherwise: AddedDMGMult -0.1
	/// reads "-10% Damage". Either negative part also makes BuffType Negative.
	/// </summary>
	public override string Description { get { return (AddedDMG != 0 ? (AddedDMG > 0 ? "+" : string.Empty) + AddedDMG + " Damage" : (AddedDMGMult > 0 ? "+" : string.Empty) + AddedDMGMult.ToString("0.#%") + " Damage"); } }
	public override string ShortForm { get { return "DMG"; } }

	public override BuffTypeEnum BuffType { get { return (AddedDMG < 0 || AddedDMGMult < 0 ? BuffTypeEnum.Negative : BuffTypeEnum.Positive); } }

	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false) {
		base.Initialise(affectedUnit, originator, reinitFromSave);
		// When reinitFromSave is set, the bonus is not added again here. CleanUp still subtracts
		// it, so the totals must already hold it.
		if (!reinitFromSave) {
			AffectedUnit.StatusControl.Parameters.DmgBonus += AddedDMG;
			AffectedUnit.StatusControl.Parameters.DmgMult += AddedDMGMult;
		}
	}

	public void ResetValue (int amt) {
		AffectedUnit.StatusControl.Parameters.DmgBonus -= AddedDMG;
		AffectedUnit.StatusControl.Parameters.DmgMult -= AddedDMGMult;
		AddedDMG = amt;
		AddedDMGMult = 0;
		AffectedUnit.StatusControl.Parameters.DmgBonus += AddedDMG;
		AffectedUnit.StatusControl.Parameters.DmgMult += AddedDMGMult;
	}

	/// <summary>
	/// The old contribution is removed first. This overload zeroes the flat value, so only the
	/// multiplier remains.
	/// </summary>
	public void ResetValue (float amt) {
		AffectedUnit.StatusControl.Parameters.DmgBonus -= AddedDMG;
		AffectedUnit.StatusControl.Parameters.DmgMult -= AddedDMGMult;
		AddedDMG = 0;
		AddedDMGMult = amt;
		AffectedUnit.StatusControl.Parameters.DmgBonus += AddedDMG;
		AffectedUnit.StatusControl.Parameters.DmgMult += AddedDMGMult;
	}

	public override void CleanUp () {
		AffectedUnit.StatusControl.Parameters.DmgBonus -= AddedDMG;
		AffectedUnit.StatusControl.Parameters.DmgMult -= AddedDMGMult;
		base.CleanUp();
	}

	public override void UpdateTurnEnd () {
		base.UpdateDuration();
	}
}
