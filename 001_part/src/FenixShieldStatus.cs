/*
 * Gives a unit a counter-strike. Whenever it deals or receives PA damage, it creates PS damage
 * with AtkPercent against the other unit and shows a pooled shield effect at the contact point,
 * which is recycled after 0.7 seconds. The effect prefab is loaded and pooled once and shared by
 * all instances through a static field. The duration ticks at turn end.
 */
using Newtonsoft.Json;
using UnityEngine;

public class FenixShieldStatus : StatusData {
	public float AtkPercent;

	public override string Description { get { return "Deal an additional " + AtkPercent.ToString("#0.#%") + " of this unit's ATK as damage when striking or when struck by enemies."; } }
	public override string ShortForm { get { return "FENIX"; } }

	public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Positive; } }

	[JsonIgnore]
	private static GameObject _fireShieldPrefab;

	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false) {
		base.Initialise(affectedUnit, originator, reinitFromSave);
		if (_fireShieldPrefab == null) {
			_fireShieldPrefab = Resources.Load<GameObject>("statusFx/FenixShieldEffect");
			ObjectPoolManager.CreatePool(_fireShieldPrefab, 5);
		}
		// Removing each handler before adding it leaves exactly one subscription of each, even if
		// Initialise runs again on the same unit.
		AffectedUnit.AfterTakingDamage -= HandleAfterTakingDamage;
		AffectedUnit.AfterDamageTarget -= HandleAfterDamageTarget;
		AffectedUnit.AfterTakingDamage += HandleAfterTakingDamage;
		AffectedUnit.AfterDamageTarget += HandleAfterDamageTarget;
	}

	public override void CleanUp () {
		AffectedUnit.AfterTakingDamage -= HandleAfterTakingDamage;
		AffectedUnit.AfterDamageTarget -= HandleAfterDamageTarget;
		base.CleanUp();
	}

	private void HandleAfterTakingDamage (DamageObject dmgObj) {
		// Only PA hits react. The counter is dealt as PS, so it cannot set off another counter
		// through these handlers.
		if (dmgObj.Originator == null || dmgObj.DamageType != DamageType.PA)
			return;
		Vector3 dir = (AffectedUnit.transform.position - dmgObj.Originator.transform.position).normalized;
		// The effect faces along the line from the other unit to this one, rotated by 90 degrees.
		// It sits on the point of this unit's collider bounds nearest the other unit, shifted -6
		// on z.
		float rot_z = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
		Vector3 pos = AffectedUnit.ColliderCast.ClosestPointOnBounds(dmgObj.Originator.transform.position) + new Vector3(0, 0, -6.0f);
		GameObject shield = ObjectPoolManager.InstantiateGO(_fireShieldPrefab.gameObject, pos, Quaternion.Euler(new Vector3(0, 0, rot_z + 90.0f)));
		DamageObject atkDmgObj = AffectedUnit.CreateDamageObj(dmgObj.Originator, pos, AtkPercent, DamageType.PS);
		AffectedUnit.DealDamageToTargetInDmgObj(atkDmgObj);
		ObjectPoolManager.RecycleToPool(shield, 0.7f);
	}

	private void HandleAfterDamageTarget (DamageObject dmgObj) {
		if (dmgObj.Target == null || dmgObj.DamageType != DamageType.PA)
			return;
		Vector3 dir = (AffectedUnit.transform.position - dmgObj.Target.transform.position).normalized;
		float rot_z = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
		Vector3 pos = AffectedUnit.ColliderCast.ClosestPointOnBounds(dmgObj.Target.transform.position) + new Vector3(0, 0, -6.0f);
		GameObject shield = ObjectPoolManager.InstantiateGO(_fireShieldPrefab.gameObject, pos, Quaternion.Euler(new Vector3(0, 0, rot_z + 90.0f)));
		// The effect is parented to the damage's Originator, so it follows that unit until it is
		// recycled.
		shield.transform.parent = dmgObj.Originator.transform;
		DamageObject atkDmgObj = AffectedUnit.CreateDamageObj(dmgObj.Target, pos, AtkPercent, DamageType.PS);
		AffectedUnit.DealDamageToTargetInDmgObj(atkDmgObj);
		ObjectPoolManager.RecycleToPool(shield, 0.7f);
	}

	public override void UpdateTurnEnd () {
		base.UpdateDuration();
	}
}
