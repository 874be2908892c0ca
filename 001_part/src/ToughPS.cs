/*
 * Runs a passive skill that shrinks support-skill hits larger than a fixed share of the unit's max
 * HP, by lowering the hit's AdditionalDmg before damage is applied.
 */
using UnityEngine;

public class ToughPS : PassiveSkillBase
{
	private int _threshold;

	private int _lastTurnActivated;

	public float PercentOfHpTrigger = 0.5f;

	public float PercentDmgDecrease = 2f;

	public float PercentGainPerLvl = 0.2f;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Support skill attacks that deal more than " + PercentOfHpTrigger.ToString("#0.#%") + " of this unit's max HP in a hit has its damage reduced by " + (PercentDmgDecrease + PercentGainPerLvl * (float)(skillLvl - 1)).ToString("#0.#%") + ".";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		// Threshold is fixed at init, e.g. 0.5 of UHp 1000 gives 500; a hit of exactly 500 is
		// not reduced.
		_threshold = Utility.FloatToInt(PercentOfHpTrigger * (float)unitEntity.UHp);
		_lastTurnActivated = -1;
		unitEntity.BeforeTakingDamage += HandleBeforeTakingDamage;
	}

	private void HandleBeforeTakingDamage(DamageObject dmgObj)
	{
		if (dmgObj.DamageType != DamageType.FS)
		{
			return;
		}
		if (dmgObj.OriginalDmg + dmgObj.AdditionalDmg > _threshold)
		{
			// The cut scales with the whole hit. For example, a factor of 0.3 on a 600 hit lowers
			// AdditionalDmg by 180.
			dmgObj.AdditionalDmg -= Utility.FloatToInt((PercentDmgDecrease + PercentGainPerLvl * (float)(_skillLvl - 1)) * (float)(dmgObj.OriginalDmg + dmgObj.AdditionalDmg));
			// The toast shows at most once per turn, though every qualifying hit is reduced.
			if (_lastTurnActivated < CoreGameManager.Instance.TurnNumber)
			{
				_lastTurnActivated = CoreGameManager.Instance.TurnNumber;
				UIToastController.Instance.CreateTextToast(dmgObj.WorldPos, "TOUGH", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
			}
		}
	}
}
