/// <summary>
/// StunStack is a counter so overlapping stuns lift only when the last one ends. A stunned unit
/// skips its move and cannot fire its support skill or creep attacks.
/// </summary>
public class StunStatus : StatusData {
	public override string Description { get { return "Unable to move or attack."; } }
	public override string ShortForm { get { return "STUN"; } }

	public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Negative; } }

	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false) {
		base.Initialise(affectedUnit, originator, reinitFromSave);
		// The saved parameters already hold the stack, so a reload does not add it again.
		if (!reinitFromSave)
			AffectedUnit.StatusControl.Parameters.StunStack++;
	}

	public override void CleanUp () {
		AffectedUnit.StatusControl.Parameters.StunStack--;
		base.CleanUp();
	}

	/// <summary>
	/// Counts down at turn end, so a one-turn stun still holds when the unit's next turn starts.
	/// </summary>
	public override void UpdateTurnEnd () {
		base.UpdateDuration();
	}
}
