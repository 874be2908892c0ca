/*
 * Holds the data for one damage event and computes the elemental adjustment added to an attack
 * value.
 */
using UnityEngine;


public class DamageObject {
	public Vector2 WorldPos;
	public UnitEntity Originator;
	public UnitEntity Target;
	public DamageType DamageType;
	public int OriginalDmg;
	public int AdditionalDmg;
	public ElementEnum? Element;

	public static readonly float ELEMENT_BONUS_MULTIPLIER = 0.25f; 
	public static readonly float ELEMENT_WEAKNESS_MULTIPLIER = 0.25f;
	/// <summary>
	/// Favoured matchups (Dark and Light either way, Water→Fire, Fire→Nature, Nature→Water) add a
	/// quarter of atk, and Fire→Water, Nature→Fire and Water→Nature subtract a quarter. All other
	/// pairs give 0. Flooring rounds the penalty away from zero, so an atk of 101 gives +25 or −26.
	/// </summary>
	public static int CalculateAdditionalDamageFromElemToElem(int atk, ElementEnum from, ElementEnum to) {
		if ((from == ElementEnum.Dark && to == ElementEnum.Light)
				|| (from == ElementEnum.Light && to == ElementEnum.Dark)
				|| (from == ElementEnum.Water && to == ElementEnum.Fire)
				|| (from == ElementEnum.Fire && to == ElementEnum.Nature)
				|| (from == ElementEnum.Nature && to == ElementEnum.Water)
				) {
			return Mathf.FloorToInt(atk * ELEMENT_BONUS_MULTIPLIER);
		}

		if (from == ElementEnum.Fire && to == ElementEnum.Water
				|| (from == ElementEnum.Nature && to == ElementEnum.Fire)
				|| (from == ElementEnum.Fire && to == ElementEnum.Water)
				|| (from == ElementEnum.Water && to == ElementEnum.Nature)
				) {
			return Mathf.FloorToInt(-atk * ELEMENT_WEAKNESS_MULTIPLIER);
		}

		return 0;
	}
}
