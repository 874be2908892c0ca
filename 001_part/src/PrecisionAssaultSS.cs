/*
 * Adds a bonus based on the caster's ATK to the active player unit's strikes and removes that
 * unit's speed gain from hitting enemies until the player's turn ends. Activate hooks
 * BeforeStrikeHit, saves the unit's SpeedMultPerEnemyHit and sets it to 0. Deactivate, hooked to
 * OnPlayerTurnEnd, unhooks and restores the saved value, so each Activate needs exactly one
 * matching Deactivate.
 */
using UnityEngine;

public class PrecisionAssaultSS : SpecialSkillBase
{
	public float BasePercentBonus;
	public float PercentGainPerLvl = 10;
	public PrecisionAssaultEffect PrecisionAssaultPrefab;

	int _addedAtk;
	float _speedMultPerEnemyHit;
	WanJiaQiu _affectedUnit;
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Active unit's first strike inflicts " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of the caster's ATK as damage but loses all its momentum thereafter.";
	}

	public override void Activate()
	{
		// Do transfer animation
		if (_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit)
		{
			CoreGameInputController.Instance.EnableUserInput = false;
			_auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);

			CoreGameFixedUpdateController.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f, () => {
				CoreGameInputController.Instance.EnableUserInput = true;
			}));
		}

		_affectedUnit = CoreGameManager.Instance.CurActivePlayerUnit;
		_affectedUnit.BeforeStrikeHit += HandleBeforeStrikeHit;
		// The value is saved before it is zeroed, so Deactivate restores the unit's own
		// multiplier.
		_speedMultPerEnemyHit = CoreGameManager.Instance.CurActivePlayerUnit.StatusControl.Parameters.SpeedMultPerEnemyHit;
		_affectedUnit.StatusControl.Parameters.SpeedMultPerEnemyHit = 0f;
		CoreGameManager.Instance.OnPlayerTurnEnd += Deactivate;
	}

	void HandleBeforeStrikeHit(DamageObject dmgObj)
	{
		// The bonus uses the caster's TotAtk, not the struck unit's damage. With 500 ATK and a
		// 2.0 bonus, the hit gains 1000.
		dmgObj.AdditionalDmg += ((float)_unitEntity.TotAtk * (BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1))).FloatToInt();

		// Each hit while hooked adds the bonus and plays a pooled slash effect at the impact
		// point.
		GameObject effectGO = ObjectPoolManager.InstantiateGO(PrecisionAssaultPrefab.gameObject, dmgObj.WorldPos, Quaternion.identity);
		PrecisionAssaultEffect effect = effectGO.GetComponent<PrecisionAssaultEffect>();
		Color color = UIToastController.Instance.GetElementColor(_affectedUnit.AssignedUnitData.Elem);
		// Both slash sprites take the active unit's element color but keep the left sprite's
		// existing alpha.
		color.a = effect.SlashBtnSpriteLeft.color.a;
		effect.SlashBtnSpriteLeft.color = color;
		effect.SlashBtmSpriteRight.color = color;
		effect.Play();
	}

	public override void Deactivate()
	{
		CoreGameManager.Instance.OnPlayerTurnEnd -= Deactivate;
		_affectedUnit.BeforeStrikeHit -= HandleBeforeStrikeHit;
		_affectedUnit.StatusControl.Parameters.SpeedMultPerEnemyHit = _speedMultPerEnemyHit;

		base.Deactivate();
	}
}
