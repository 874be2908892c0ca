/*
 * Lets the active player unit poison enemies for 3 turns on its next few strikes. Activate works
 * out the hit budget and hooks AfterStrikeHit on the active unit. Each hit adds or refreshes a
 * poison status until the budget is spent. The skill also ends at the end of the player turn.
 */
using UnityEngine;

public class EnvenomSS : SpecialSkillBase 
{
	public int BasePoisonHits = 1;
	public float GainPerLvl = 0.5f;

	int _totalPoisonHits;
	
	WanJiaQiu _skillActiveOnUnit;
	
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		// Odd levels use level − 1 and even levels use level. With GainPerLvl 0.5 and base 1,
		// levels 1 to 4 give 1, 2, 2 and 3 hits.
		return "Active unit's first " +
			(BasePoisonHits + 
			Utility.FloatToInt(
					(skillLvl % 2 == 1) ? 
					(((skillLvl-1) * GainPerLvl)) :
					(skillLvl * GainPerLvl))) +
			" attacks will cause enemies to become poisoned (" +
			"5% of Max. HP per turn) for 3 turns.";
	}
	
	public override void Activate()
	{
		// Input is blocked only while the aura travels to another unit, and the timed callback
		// turns it back on.
		if (_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit)
		{
			CoreGameInputController.Instance.EnableUserInput = false;
			
			_auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);

			CoreGameFixedUpdateController.Instance.AddFixedEnumerator(
				Utility.WaitForSecondsCallBackCoroutine(
					UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f, 
					delegate {
						CoreGameInputController.Instance.EnableUserInput = true;
					}
				)
			);
		}

		_totalPoisonHits = 
			BasePoisonHits + 
			Utility.FloatToInt(
					(_skillLvl % 2 == 1) ? 
					(((_skillLvl-1) * GainPerLvl)) :
					(_skillLvl * GainPerLvl));
		
		_skillActiveOnUnit = CoreGameManager.Instance.CurActivePlayerUnit;
		_skillActiveOnUnit.AfterStrikeHit += this.HandleStrikeHit;

		CoreGameManager.Instance.OnPlayerTurnEnd += this.Deactivate;
	}
	
	public override void Deactivate ()
	{
		_skillActiveOnUnit.AfterStrikeHit -= this.HandleStrikeHit;

		CoreGameManager.Instance.OnPlayerTurnEnd -= this.Deactivate;
		
		base.Deactivate ();
	}

	void HandleStrikeHit(DamageObject dmgObj)
	{
		if (_totalPoisonHits > 0)
		{
			// Looks for poison placed by this skill and this caster. An existing one is reset to a
			// full 3 turns instead of stacking.
			PoisonStatus ps = dmgObj.Target.StatusControl.Find<PoisonStatus>(this.name, _unitEntity);
			if (ps == null)
			{
				ps = new PoisonStatus();
				ps.Name = this.name;
				ps.Duration = 3;
				ps.OriginatorElem = _unitEntity.AssignedUnitData.Elem;

				dmgObj.Target.StatusControl.Add(ps, _unitEntity);
			}
			else
			{
				ps.Name = this.name;
				ps.Duration = 3;
				ps.Remaining = 3;
			}
			
			// Each hit spends one charge, whether the poison was new or refreshed.
			_totalPoisonHits--;
		}

		// This check sits outside the branch, so a budget that is already zero ends the skill on
		// the first hit.
		if (_totalPoisonHits <= 0)
		{
			this.Deactivate();
		}
	}
}
