/// <summary>
/// Heals the unit at each turn start by a share of a stat, read from the caster when
/// useOriginatorStats is set and the caster is still on the field.
/// </summary>
public class RejuvenationStatus : StatusData {
	public float RejuvenationPercent;
	public ModifierTypeEnum StatModifier = ModifierTypeEnum.REC;
	public bool useOriginatorStats;

	public override string Description { get { return "Heals " + RejuvenationPercent.ToString("#0.#%") + " of " + (useOriginatorStats ? "the caster's " : "this unit's ") + ModifierTypeHelper.ToString(StatModifier) + " each turn."; } }
	public override string ShortForm { get { return "REJU"; } }

	public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Positive; } }

	public override void UpdateTurnStart () {
		if (!AffectedUnit)
			return;
		UnitEntity healer = useOriginatorStats && Originator ? Originator : AffectedUnit;
		// For example 50% of a 300 REC caster heals 150.
		AffectedUnit.RecoverHealth(healer, null, ModifierTypeHelper.CalculateDamageBasedOnModifier(StatModifier, RejuvenationPercent, healer));

		base.UpdateDuration();
	}
}
