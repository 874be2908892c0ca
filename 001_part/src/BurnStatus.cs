/// <summary>
/// At each turn start, deals the fixed DamageAmt with the originator's element to the unit and then
/// advances the duration. If the unit is null or destroyed, neither step happens.
/// </summary>
public class BurnStatus : StatusData {
	public int DamageAmt;
	public ElementEnum OriginatorElem;

	public override string Description { get { return DamageAmt + " damage will be inflicted to this unit each turn."; } }
	public override string ShortForm { get { return "BURN"; } }

	public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Negative; } }

	public override void CleanUp () {
		base.CleanUp();
	}

	public override void UpdateTurnStart () {
		if (!AffectedUnit)
			return;
		DamageObject burnDmg = new DamageObject();
		burnDmg.WorldPos = AffectedUnit.transform.position;
		burnDmg.Originator = Originator;
		burnDmg.Target = AffectedUnit;
		burnDmg.Element = OriginatorElem;
		// AdditionalDmg is zero, so the whole tick sits in OriginalDmg.
		burnDmg.OriginalDmg = DamageAmt;
		burnDmg.AdditionalDmg = 0;
		AffectedUnit.TakeDamage(burnDmg);

		base.UpdateDuration();
	}
}
