/*
 * Gives the caster's first few hits a damage bonus and poison, until the player's turn ends. When
 * the active unit is not the caster, Activate tweens the aura to it and blocks input for 1.5 times
 * the tween length. Activate also resets the hit counter and hooks the caster's BeforeDamageTarget
 * and OnPlayerTurnEnd. Deactivate removes both hooks.
 */
using UnityEngine;

public class PoisonDaggerSS : SpecialSkillBase
{
	public float PercentGainPerLvl = 10;

	public float BaseAtkPercentBonus;

	public int PoisonDuration = 1;
	public int NumOfEnemyRicochets = 1;

	int _count;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Active unit's first " + NumOfEnemyRicochets + " strike(s) will have a damage increase of " + (BaseAtkPercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " and also cause your target to become poisoned.";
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

		_count = 0;
		_unitEntity.BeforeDamageTarget += HandleBeforeDamageTarget;
		CoreGameManager.Instance.OnPlayerTurnEnd += Deactivate;
	}

	public override void Deactivate()
	{
		_unitEntity.BeforeDamageTarget -= HandleBeforeDamageTarget;
		CoreGameManager.Instance.OnPlayerTurnEnd -= Deactivate;

		base.Deactivate();
	}

	void HandleBeforeDamageTarget(DamageObject dmgObj)
	{
		// Hits up to NumOfEnemyRicochets gain the bonus and poison. The next hit gets neither and
		// deactivates the skill: with the default of 1, the first hit is boosted and the second
		// ends the skill.
		if (_count < NumOfEnemyRicochets)
		{
			_count++;
			// For example, 300 original damage with a 0.2 bonus adds 60.
			dmgObj.AdditionalDmg += ((float)dmgObj.OriginalDmg * (BaseAtkPercentBonus + PercentGainPerLvl * (_skillLvl - 1))).FloatToInt();

			PoisonStatus pStatus = dmgObj.Target.StatusControl.Find<PoisonStatus>(this.name, _unitEntity);
			// If non existent, add a new status
			if (pStatus == null)
			{
				pStatus = new PoisonStatus();
				pStatus.Name = this.name;
				pStatus.Duration = PoisonDuration;
				// OriginatorElem is set from the caster's element, not the target's.
				pStatus.OriginatorElem = _unitEntity.AssignedUnitData.Elem;

				dmgObj.Target.StatusControl.Add(pStatus, _unitEntity);
			}
			// Existing status. reset the timer
			else
			{
				// A refresh restarts the poison for PoisonDuration turns and keeps the
				// OriginatorElem it was first given.
				pStatus.Name = this.name;
				pStatus.Duration = PoisonDuration;
				pStatus.Remaining = PoisonDuration;
			}

			UIToastController.Instance.CreateTextToast(dmgObj.WorldPos, "POISON DAGGER", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);

		}
		else
		{
			Deactivate();
		}
	}
}
