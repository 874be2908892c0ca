/*
 * Boosts a limited number of strikes. On activation it moves the aura to the current active player
 * unit if needed, counts the allowed boosted strikes and hooks BeforeDamageTarget on the boosted
 * unit. Each hooked call adds the level-scaled share of OriginalDmg to AdditionalDmg and shows a
 * toast, until the count runs out. The first call after that deactivates the skill. Deactivate
 * runs the stored unhook delegate once and then clears it.
 */
using UnityEngine;

public class StrikingCharmSS : SpecialSkillBase 
{
	public AttributeEnum AttributeType;
	public int BaseCriticalHits = 1;
	public float BaseDamageIncrease = 0.25f;
	public float DamageGainPerLvl = 0.01f;
	public int BlessingIncreaseHitCount = 3;
	public int MaxHitCount = 3;
	int _totalCriticalHits;
	System.Action _unhookBeforeDamage;

	public override string GetDescription(int skillLvl, bool creepVersion = false) 
	{
		return "Active unit's first " + BaseCriticalHits + " strikes will deal " + (BaseDamageIncrease + (DamageGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " damage. No. of strikes increase with every " + BlessingIncreaseHitCount + " " + AttributeType.ToString().ToUpper() + " blessings. (Max "+MaxHitCount+")";
	}

	public override void Activate() 
    {
		base.Activate();

		if(_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit)
		{
			_auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);
		}

        // One more strike for every BlessingIncreaseHitCount blessings of the caster's AttributeType
        // (in AttributeEnum's order); a creep has none.
        WanJiaQiu caster = _unitEntity as WanJiaQiu;
        int[] blessings = caster == null ? new int[4] : new[] { caster.AssignedUserUnitData.HpBless, caster.AssignedUserUnitData.AtkBless, caster.AssignedUserUnitData.SpdBless, caster.AssignedUserUnitData.RecBless };
        // Integer division: 7 blessings with BlessingIncreaseHitCount 3 give 2 extra, capped at
        // MaxHitCount, so BaseCriticalHits 1 yields 3 strikes.
        _totalCriticalHits = BaseCriticalHits + Mathf.Min(blessings[(int)AttributeType] / BlessingIncreaseHitCount, MaxHitCount); 
		// A player unit's cast boosts the active unit; a creep's cast keeps boosting its own strikes.
		UnitEntity activeUnit = _unitEntity as WanJiaQiu != null ? CoreGameManager.Instance.CurActivePlayerUnit : _unitEntity;
		activeUnit.BeforeDamageTarget += HandleBeforeDamageTarget;
		// The lambda captures activeUnit, so unhooking targets the same unit even if the active
		// player unit changes later.
		_unhookBeforeDamage = () => { activeUnit.BeforeDamageTarget -= HandleBeforeDamageTarget; };
	}

	public override void Deactivate()
	{
		if(_unhookBeforeDamage != null)
		{
			_unhookBeforeDamage();
			_unhookBeforeDamage = null;
		}
		base.Deactivate();	
	}

	private void HandleBeforeDamageTarget(DamageObject dmgObj)
	{
		if(_totalCriticalHits > 0)
		{
			_totalCriticalHits--;
			// Example: OriginalDmg 400 at level 5 with 0.25 + 0.01 × 4 = 0.29 adds 116.
			dmgObj.AdditionalDmg += Utility.FloatToInt(dmgObj.OriginalDmg * (BaseDamageIncrease + (DamageGainPerLvl * (_skillLvl - 1))));
			UIToastController.Instance.CreateTextToast(dmgObj.WorldPos, "STRIKING CHARM", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.5f);
		}
		else
			Deactivate();
	}
}
