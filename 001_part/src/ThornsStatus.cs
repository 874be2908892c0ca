using UnityEngine;

/// <summary>
/// Sends a share of each incoming hit back at the unit that dealt it, as VindictivePS does.
/// </summary>
public class ThornsStatus : StatusData {
	public float ReflectPercent;

	public override string Description { get { return "Reflects " + ReflectPercent.ToString("#0.#%") + " of all damage taken back at its foe."; } }
	public override string ShortForm { get { return "THORNS"; } }

	public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Positive; } }

	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false) {
		base.Initialise(affectedUnit, originator, reinitFromSave);
		// The hook is added even on save reload, since event handlers are not restored from data.
		AffectedUnit.BeforeTakingDamage -= HandleBeforeTakingDamage;
		AffectedUnit.BeforeTakingDamage += HandleBeforeTakingDamage;
	}

	public override void CleanUp () {
		AffectedUnit.BeforeTakingDamage -= HandleBeforeTakingDamage;
		base.CleanUp();
	}

	public override void UpdateTurnEnd () {
		base.UpdateDuration();
	}

	private void HandleBeforeTakingDamage (DamageObject dmgObj) {
		// Reflected damage is of type PS and PS damage is never reflected, so two thorned units
		// cannot bounce damage back and forth forever.
		if (dmgObj.Originator == null || dmgObj.DamageType == DamageType.PS)
			return;
		Vector2 bouncePos = dmgObj.Originator.collider.ClosestPointOnBounds(AffectedUnit.transform.position);
		DamageObject thornsDmg = AffectedUnit.CreateDamageObj(dmgObj.Originator, bouncePos, 0f, DamageType.PS);
		// At least 1 damage is always reflected.
		thornsDmg.OriginalDmg = Mathf.Max(1, Utility.FloatToInt((dmgObj.OriginalDmg + dmgObj.AdditionalDmg) * ReflectPercent));
		AffectedUnit.DealDamageToTargetInDmgObj(thornsDmg);
	}
}
