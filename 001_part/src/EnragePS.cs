/*
 * Makes a creep unit boost its chosen stats once its HP falls below a threshold, which is checked
 * at the end of each of its turns. Init pools one effect object. The first qualifying turn end
 * spawns and activates that effect and sets _activated. Every qualifying turn end reapplies the
 * modifiers for one turn.
 */
using UnityEngine;

public class EnragePS : PassiveSkillBase
{
	/// <summary>
	/// A flags field, so several stats can be chosen at once and are passed to the helper together.
	/// </summary>
	[BitMask(typeof(ModifierTypeEnum))]
	public ModifierTypeEnum Modifiers;

	public float PercentHpToActivate;

	public float BasePercentBonus;

	public EnrageEffect EnrageEffectPrefab;

	private bool _activated;

	private EnrageEffect _enrageEffect;

	public float PercentGainPerLvl = 10f;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return string.Concat(new string[]
		{
			ModifierTypeHelper.ToString(this.Modifiers),
			" is increased by ",
			(this.BasePercentBonus + this.PercentGainPerLvl * (float)(skillLvl - 1)).ToString("#0.#%"),
			" when it's HP is below ",
			this.PercentHpToActivate.ToString("#0.#%"),
			"."
		});
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		this._activated = false;
		ObjectPoolManager.CreatePool(this.EnrageEffectPrefab.gameObject, 1, false);
		CreepUnit creepUnit = unitEntity as CreepUnit;
		// Only creep units get the handler. On any other unit the skill only creates the pool.
		if (creepUnit != null)
		{
			this._unitEntity.AfterTurnEnds += delegate(UnitEntity a)
			{
				// The float casts avoid integer division. CurHp 300 of TotHp 1000 gives 0.3, which
				// activates at a threshold of 0.35.
				if (1f * (float)unitEntity.CurHp / (float)unitEntity.TotHp < this.PercentHpToActivate)
				{
					if (!this._activated)
					{
						GameObject obj = ObjectPoolManager.InstantiateGO(this.EnrageEffectPrefab.gameObject);
						this._enrageEffect = obj.GetComponent<EnrageEffect>();
						this._enrageEffect.CasterUnit = this._unitEntity;
						this._enrageEffect.Activate();
						this._activated = true;
					}
					// A one-turn modifier reapplied at each qualifying turn end, so the boost
					// lasts only while HP stays under the threshold.
					ModifierTypeHelper.SetStatusOnTarget(unitEntity, this.Modifiers, unitEntity, base.name, this.BasePercentBonus + this.PercentGainPerLvl * (float)(this._skillLvl - 1), 1);
				}
			};
		}
	}
}
