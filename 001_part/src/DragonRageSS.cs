/*
 * Gives the current active player unit a seeded chance, on each strike against an enemy, to fire
 * its friend skill again, up to a level-scaled number of times. It can also add a bonus to the
 * unit's FSMultiplier. Activate fixes the chance, the cap and the target unit, then subscribes to
 * that unit's BeforeStrikeHit and to the player turn end. Deactivate undoes each of these through
 * the stored unit, so it must run after Activate.
 */
using UnityEngine;

public class DragonRageSS : SpecialSkillBase
{
	public float BasePercentChance;
	public float PercentChanceGrowth;
	public float DmgPercentBonusBase;
	public float DmgPercentBonusGain;
	public int BaseNumOfActivations;
	public float ActivationIncreasePerLvl;

	UnityRandom _random;
	float _chanceToActivate;

	WanJiaQiu _skillActiveOnUnit;
	int _maxNumOfActivations;
	int _curNumOfActivations;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		// The shown chance is capped at 100%; the cap is applied only here.
		float percentChance = Mathf.Min(BasePercentChance + PercentChanceGrowth * (skillLvl-1), 1f);
		// For example, base 2 with 0.5 per level at level 4 gives 2 + 1.5 = 3.5, which is floored
		// to 3 triggers.
		float numActivations = Mathf.FloorToInt(BaseNumOfActivations + ActivationIncreasePerLvl * (skillLvl-1));
		
		string bonusDmgStr = string.Empty;
		if (DmgPercentBonusBase > 0)
		{
			bonusDmgStr = " +" + (DmgPercentBonusBase + DmgPercentBonusGain * (skillLvl-1)).ToString("#0.#%") + " additional damage to support skill.";
		}

		return "Active unit gains a "+percentChance.ToString("#0.#%")+" chance to activate it's support skill when attacking enemies (Max. "+numActivations+" times)." + bonusDmgStr;
	}

	public override void Activate ()
	{
		CoreGameInputController.Instance.EnableUserInput = false;

		// If the caster is not the active unit, input stays off until the aura tween wait
		// finishes. Otherwise input is turned back on at once.
		if (_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit)
		{
			_auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);
			
			CoreGameFixedUpdateController.Instance.AddFixedEnumerator(
				this.WaitForAuraCompleteFixedEnum());
		}
		else
		{
			CoreGameInputController.Instance.EnableUserInput = true;
		}

		// Seeding with the unit index plus the match seed makes the roll sequence repeat for the
		// same setup.
		_random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
		_chanceToActivate = BasePercentChance + PercentChanceGrowth * (_skillLvl-1);
		_maxNumOfActivations = Mathf.FloorToInt(BaseNumOfActivations + ActivationIncreasePerLvl * (_skillLvl-1));
		_curNumOfActivations = 0;

		// The unit is stored so that Deactivate unhooks from this same unit even if the active
		// unit changes before the turn ends.
		_skillActiveOnUnit = CoreGameManager.Instance.CurActivePlayerUnit;
		_skillActiveOnUnit.BeforeStrikeHit += this.HandleCollisionWithEnemy;

		// Deactivate subtracts the same expression, so _skillLvl must not change while the skill
		// is active or the multiplier drifts.
		_skillActiveOnUnit.StatusControl.Parameters.FSMultiplier += DmgPercentBonusBase + DmgPercentBonusGain * (_skillLvl-1);

		CoreGameManager.Instance.OnPlayerTurnEnd += this.Deactivate;
	}

	System.Collections.IEnumerator WaitForAuraCompleteFixedEnum()
	{
		float t = 0f;
		while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
		{
			yield return null;
			t += Time.fixedDeltaTime;
		}

		CoreGameInputController.Instance.EnableUserInput = true;
	}

	public override void Deactivate ()
	{
		_curNumOfActivations = 0;
		_skillActiveOnUnit.BeforeStrikeHit -= this.HandleCollisionWithEnemy;

		_skillActiveOnUnit.StatusControl.Parameters.FSMultiplier -= DmgPercentBonusBase + DmgPercentBonusGain * (_skillLvl-1);

		CoreGameManager.Instance.OnPlayerTurnEnd -= this.Deactivate;

		base.Deactivate();
	}

	void HandleCollisionWithEnemy(DamageObject dmgObj)
	{
		// Both the roll and the cap must pass. The count goes back to 0 in Deactivate.
		if (_random.Range(0f,1f) < _chanceToActivate && _curNumOfActivations < _maxNumOfActivations)
		{
			// The unit's flag is cleared before each triggered call.
			CoreGameManager.Instance.CurActivePlayerUnit.IsFriendshipSkillActivated = false;
			CoreGameManager.Instance.CurActivePlayerUnit.ActivateFriendSkill(null);

			_curNumOfActivations++;
		}
	}
}
