/*
 * Runs a passive skill that reflects part of every incoming hit back at its source as
 * support-skill-type damage, with a toast at most once per turn. Init also attaches a looping
 * thorns particle effect, sized and coloured for the unit.
 */
using UnityEngine;

public class VindictivePS : PassiveSkillBase
{
	public float PercentageDamage;

	public float DamageGain;

	public ParticleSystem ThornsEffect;

	private int _toastLastShownTurn;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Reflects " + (PercentageDamage + DamageGain * (float)(skillLvl - 1)).ToString("#0.#%") + " of all damage taken.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		_toastLastShownTurn = -1;
		unitEntity.BeforeTakingDamage += delegate(DamageObject obj)
		{
			// Reflected damage is PS type, and PS hits are skipped, so a reflection is never
			// reflected back.
			if (!(obj.Originator == null) && obj.DamageType != DamageType.PS)
			{
				Vector2 bouncePos = obj.Originator.collider.ClosestPointOnBounds(unitEntity.transform.position);
				DamageObject damageObject = unitEntity.CreateDamageObj(obj.Originator, bouncePos, 0f, DamageType.PS);
				// Reflection is at least 1. For example, 400 incoming at 0.1 reflects 40.
				damageObject.OriginalDmg = Mathf.Max(1, Utility.FloatToInt((float)(obj.OriginalDmg + obj.AdditionalDmg) * (PercentageDamage + DamageGain * (float)(skillLvl - 1))));
				unitEntity.DealDamageToTargetInDmgObj(damageObject);
				if (CoreGameManager.Instance.TurnNumber > _toastLastShownTurn)
				{
					_toastLastShownTurn = CoreGameManager.Instance.TurnNumber;
					UIToastController.Instance.CreateTextToast(unitEntity.transform.position, "VINDICTIVE", SolvaraColor.GetElementColor1(unitEntity.AssignedUnitData.Elem), SolvaraColor.GetElementColor2(unitEntity.AssignedUnitData.Elem), 0.8f);
				}
			}
		};
		GameObject gameObject = ObjectPoolManager.InstantiateGO(ThornsEffect.gameObject, unitEntity.transform.position, Quaternion.identity);
		ParticleSystem thornsParticles = gameObject.GetComponent<ParticleSystem>();
		thornsParticles.startSize = unitEntity.Radius * 2.85f;
		thornsParticles.startColor = UIToastController.Instance.GetElementColor(unitEntity.AssignedUnitData.Elem);
		thornsParticles.transform.parent = unitEntity.transform;
		// The small z offset places the thorns relative to the unit's sprite.
		thornsParticles.transform.localPosition = new Vector3(0f, 0f, 0.1f);
		thornsParticles.Play();
	}
}
