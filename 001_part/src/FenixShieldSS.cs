/*
 * Puts a Fenix Shield status on one allied unit for Duration turns, with a strength that is a
 * level-scaled fraction of ATK. A coroutine run by the fixed-update controller picks the target.
 * If the caster is a player unit, the target is the active unit; otherwise it is the best
 * candidate from the caster's own team. The coroutine waits for the aura tween if the target is
 * another unit, then adds or refreshes the status and deactivates the skill. On the player side
 * only, it then turns input back on.
 */
using UnityEngine;
using System.Collections;

public class FenixShieldSS : SpecialSkillBase
{
	public float BasePercentDamage = 1f;
	public float PercentGainPerLvl = 0.2f;
	public int Duration = 1;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		if (creepVersion)
		{
			return "An ally gains 'Fenix Shield', dealing " +
				(BasePercentDamage + PercentGainPerLvl * (skillLvl-1)).ToString("#0.#%") +
				" of its ATK in damage when struck by enemies, for " + 
				Duration + ((Duration > 1) ? " turns." : " turn.");
		}
		else
		{
			return "Active unit gains 'Fenix Shield', dealing " +
				(BasePercentDamage + PercentGainPerLvl * (skillLvl-1)).ToString("#0.#%") +
				" of its ATK in damage when striking or when struck by enemies, for " + 
				Duration + ((Duration > 1) ? " turns." : " turn.");
		}
	}
	
	public override void Activate ()
	{
		base.Activate ();
		
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(this.ActivationCoroutine());
	}
	
	IEnumerator ActivationCoroutine()
	{
		float t = 0f;
		
		UnitEntity target = null;
		float percent = 0;
		
		WanJiaQiu userUnit = _unitEntity as WanJiaQiu; 
		if (userUnit != null)
		{
			// Only the player side blocks input during the cast.
			target = CoreGameManager.Instance.CurActivePlayerUnit;
			CoreGameInputController.Instance.EnableUserInput = false;
		}
		else
		{
			var units = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
			var possibleTargets = new System.Collections.Generic.List<UnitEntity>();
			
			bool sortForBoss = false;
			
			for (int i = 0; i < units.Length; i++)
			{
				if (units[i] == null)
				{
					continue;
				}
				
				// Once a boss is seen, the non-bosses collected so far are dropped, and only
				// bosses are collected from then on.
				CreepUnit creep = units[i] as CreepUnit;
				if (creep.IsBoss)
				{
					if (!sortForBoss)
					{
						possibleTargets.Clear();
					}
					
					sortForBoss = true;
					possibleTargets.Add(creep);
				}
				else if (!sortForBoss)
				{
					possibleTargets.Add(creep);
				}
			}
			
			// Sorts by highest TotHp first. Ties go to the unit whose health ratio is nearest
			// 0.67; for example, of two 1000-HP units, the one at 700 HP (0.03 off) beats the one
			// at 500 HP (0.17 off).
			possibleTargets.Sort(
				delegate(UnitEntity x, UnitEntity y) {
					
					int totHpComp = y.TotHp.CompareTo(x.TotHp); if (totHpComp != 0) return totHpComp;
					
					return Mathf.Abs(x.CurHp / (float)x.TotHp - 0.67f)
						.CompareTo(Mathf.Abs(y.CurHp / (float)y.TotHp - 0.67f));
				});
			
			if (possibleTargets.Count > 0)
			{
				target = possibleTargets[0];
			}
		}
		
		// With no candidate, the coroutine ends here.
		if (target == null)
		{
			yield break;
		}
		
		// If not already targeting self
		if (target != _unitEntity)
		{
			_auraEffect.TransferToUnitTween(target);
			
			t = 0f;
			while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
			{
				yield return null;
				t += Time.fixedDeltaTime;
			}
		}

		// Unity's null check also reports a unit that was destroyed during the wait as null.
		if (target == null)
		{
			this.Deactivate();
			if (userUnit != null)
			{
				CoreGameInputController.Instance.EnableUserInput = true;
			}
			yield break;
		}

		percent = BasePercentDamage + PercentGainPerLvl * (_skillLvl-1);

		FenixShieldStatus fss = target.StatusControl.Find<FenixShieldStatus>(this.name, _unitEntity);
		if (fss == null)
		{
			fss = new FenixShieldStatus();
			fss.Name = this.name;
			fss.AtkPercent = percent;
			fss.Duration = Duration;
	
			target.StatusControl.Add(fss, _unitEntity);
		}
		else
		{
			// An existing shield from this skill and this caster is overwritten and its remaining
			// turns are reset, rather than a second one being stacked.
			fss.AtkPercent = percent;
			fss.Duration = Duration;
			fss.Remaining = Duration;
		}

		this.Deactivate();

		if (userUnit != null)
		{
			CoreGameInputController.Instance.EnableUserInput = true;
		}
	}
}
