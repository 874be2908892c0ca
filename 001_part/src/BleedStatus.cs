/// <summary>
/// At each turn start, deals damage equal to DamagePercent of the unit's current Health, with the
/// originator's element, and then advances the duration. Because the share is taken from current
/// Health, the loss shrinks as the unit weakens: 8% of 250 is 20, and 8% of 230 is about 18.
/// </summary>
public class BleedStatus : StatusData {
	public ElementEnum OriginatorElem;
	public int DamagePercent = 8;

	public override string Description { get { return DamagePercent + "% of this unit's current Health will be lost each turn."; } }
	public override string ShortForm { get { return "BLEED"; } }

	public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Negative; } }

	public override void CleanUp () {
		base.CleanUp();
	}

	public override void UpdateTurnStart () {
		// When the unit is null or destroyed, everything is skipped, including the duration
		// update.
		if (!AffectedUnit)
			return;
		DamageObject bleedDmg = new DamageObject();
		bleedDmg.WorldPos = AffectedUnit.transform.position;
		bleedDmg.Originator = Originator;
		bleedDmg.Target = AffectedUnit;
		bleedDmg.Element = OriginatorElem;
		WanJiaQiu wan = AffectedUnit as WanJiaQiu;
		if (wan != null) {
			// For a WanJiaQiu the share is taken from team HP: at 500/1000 team HP and UHp 200,
			// 8% gives 0.5 * 0.08 * 200 = 8.
			bleedDmg.OriginalDmg = Utility.FloatToInt(((float)wan.CurHp / wan.TotalTeamHp) * (DamagePercent / 100.0f) * AffectedUnit.UHp);
		} else {
			bleedDmg.OriginalDmg = Utility.FloatToInt(AffectedUnit.CurHp * (DamagePercent / 100.0f));
		}
		bleedDmg.AdditionalDmg = 0;
		AffectedUnit.TakeDamage(bleedDmg);

		base.UpdateDuration();
	}
}
