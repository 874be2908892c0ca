/// <summary>
/// Increments the shared FesterStack counter on Initialise and decrements it on CleanUp.
/// Overlapping statuses therefore keep the count positive until the last one ends. The duration
/// ticks at turn end.
/// </summary>
public class FesterStatus : StatusData {
	private int _originalTotalRec;

	public override string Description { get { return "Unable to heal others or be healed."; } }
	public override string ShortForm { get { return "FES"; } }

	public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Negative; } }

	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false) {
		base.Initialise(affectedUnit, originator, reinitFromSave);
		affectedUnit.StatusControl.Parameters.FesterStack++;
	}

	public override void CleanUp () {
		AffectedUnit.StatusControl.Parameters.FesterStack--;
		base.CleanUp();
	}

	public override void UpdateTurnEnd () {
		base.UpdateDuration();
	}
}
