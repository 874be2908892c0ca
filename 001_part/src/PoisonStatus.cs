/// <summary>
/// The damage uses max health, so unlike bleed it does not shrink as health drops.
/// </summary>
public class PoisonStatus : StatusData {
	public ElementEnum OriginatorElem;
	public int DamagePercent = 5;

	public override string Description { get { return DamagePercent + "% of this unit's Max. HP will be lost each turn."; } }
	public override string ShortForm { get { return "POISON"; } }

	public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Negative; } }

	public override void UpdateTurnStart () {
		// The status can outlive its unit, so the tick is skipped if the unit is gone.
		if (!AffectedUnit)
			return;
		DamageObject poisonDmg = new DamageObject();
		poisonDmg.WorldPos = AffectedUnit.transform.position;
		poisonDmg.Originator = Originator;
		poisonDmg.Target = AffectedUnit;
		poisonDmg.Element = OriginatorElem;
		// For example 5% of a 2000 max HP unit is 100 each turn.
		poisonDmg.OriginalDmg = Utility.FloatToInt(AffectedUnit.TotHp * (DamagePercent / 100.0f));
		poisonDmg.AdditionalDmg = 0;
		AffectedUnit.TakeDamage(poisonDmg);

		// Damage comes first, then the duration ticks, so the last turn still deals damage.
		base.UpdateDuration();
	}
}
