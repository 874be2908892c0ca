/// <summary>
/// Increments the shared StatusImmuneStack counter on Initialise and decrements it on CleanUp, so
/// overlapping statuses keep the count positive until the last one ends. The duration ticks at turn
/// start.
/// </summary>
public class ImmunityStatus : StatusData {
	public override string Description { get { return	"Immune to all incoming negative status effects."; } }
	public override string ShortForm { get { return "IMMU"; } }

	public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Positive; } }

	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false) {
		base.Initialise(affectedUnit, originator, reinitFromSave);
		AffectedUnit.StatusControl.Parameters.StatusImmuneStack++;
	}

	public override void CleanUp () {
		AffectedUnit.StatusControl.Parameters.StatusImmuneStack--;
		base.CleanUp();
	}

	public override void UpdateTurnStart () {
		base.UpdateDuration();
	}
}
