/// <summary>
/// Raises or lowers a unit's attack by adding a flat amount to AtkBonus and a multiplier to AtkMult
/// in the unit's shared StatusControl.Parameters. CleanUp subtracts exactly what was added, so
/// other statuses' contributions stay intact. The duration ticks at turn end.
/// </summary>
public class AttackBoostStatus : StatusData {
	public int AddedATK;
	public float AddedATKMult;

	/// <summary>
	/// A nonzero flat value is shown in place of the multiplier: AddedATK -5 reads "-5 ATK", and
	/// otherwise AddedATKMult 0.125 reads "+12.5% ATK".
	/// </summary>
	public override string Description { get { return (AddedATK != 0 ? (AddedATK > 0 ? "+" : string.Empty) + AddedATK + " ATK" : (AddedATKMult > 0 ? "+" : string.Empty) + AddedATKMult.ToString("0.#%") + " ATK" ); } }
	public override string ShortForm { get { return "ATK"; } }

	public override BuffTypeEnum BuffType { get { return (AddedATK < 0 || AddedATKMult < 0 ? BuffTypeEnum.Negative : BuffTypeEnum.Positive); } }

	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false) {
		base.Initialise(affectedUnit, originator, reinitFromSave);
		// With reinitFromSave nothing is added here, but CleanUp still subtracts, so the totals
		// must already include this status by then.
		if (!reinitFromSave) {
			AffectedUnit.StatusControl.Parameters.AtkBonus += AddedATK;
			AffectedUnit.StatusControl.Parameters.AtkMult += AddedATKMult;
		}
	}

	/// <summary>
	/// The old contribution is removed before the fields change, or the shared totals would keep
	/// it. This overload clears the multiplier, so only the flat value stays active.
	/// </summary>
	public void ResetValue (int amt) {
		AffectedUnit.StatusControl.Parameters.AtkBonus -= AddedATK;
		AffectedUnit.StatusControl.Parameters.AtkMult -= AddedATKMult;
		AddedATK = amt;
		AddedATKMult = 0;
		AffectedUnit.StatusControl.Parameters.AtkBonus += AddedATK;
		AffectedUnit.StatusControl.Parameters.AtkMult += AddedATKMult;
	}

	public void ResetValue (float amt) {
		AffectedUnit.StatusControl.Parameters.AtkBonus -= AddedATK;
		AffectedUnit.StatusControl.Parameters.AtkMult -= AddedATKMult;
		AddedATK = 0;
		AddedATKMult = amt;
		AffectedUnit.StatusControl.Parameters.AtkBonus += AddedATK;
		AffectedUnit.StatusControl.Parameters.AtkMult += AddedATKMult;
	}

	public override void CleanUp () {
		AffectedUnit.StatusControl.Parameters.AtkBonus -= AddedATK;
		AffectedUnit.StatusControl.Parameters.AtkMult -= AddedATKMult;
		base.CleanUp();
	}

	public override void UpdateTurnEnd () {
		base.UpdateDuration();
	}
}
