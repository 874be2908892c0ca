/*
 * Grants a Thorns status that reflects a level-scaled share of damage. A WanJiaQiu caster targets
 * the current active player unit and blocks input during the cast. Any other caster picks a creep
 * from its own team, bosses only when one is present, ordered by highest TotHp. The aura is
 * tweened to the target first. Then the status is added, or its duration is refreshed, and a boost
 * effect is parented to the target. The skill deactivates after the effect's particle duration.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ThornsShieldSS : SpecialSkillBase 
{
	public float Percentage;
	public float PercentGainPerLvl;
	public int Duration = 1;
	public PowerBoostEffect PowerBoostPrefab;

	//Use the same for both; choose the best unit (if more than 1 are of the same 'Hp'/stat power then choose by the condition)
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        if (creepVersion)
        {
			return "An ally gains 'Thorns' status for " + Duration + (Duration > 1 ? " turns" : " turn") + ", reflecting " + (Percentage + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " damage back at its foe.";

        }
		return "Active unit gains 'Thorns' status for " + Duration + (Duration > 1 ? " turns" : " turn") + ", reflecting " + (Percentage + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " damage back at its foe.";
    }

	public override void Activate() 
    {
		base.Activate();
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivationCoroutine());
	}

	IEnumerator ActivationCoroutine() 
    {
        float t = 0;

		UnitEntity target = null;
		
		WanJiaQiu userUnit = _unitEntity as WanJiaQiu;
		if(userUnit != null)
		{
			target = CoreGameManager.Instance.CurActivePlayerUnit;
			CoreGameInputController.Instance.EnableUserInput = false;
		}
		else
		{
            UnitEntity[] teamUnits = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
			List<UnitEntity> evalList = new List<UnitEntity>();
			bool bossPresent = false;
            for (int i = 0; i < teamUnits.Length; ++i)
            {
                if(teamUnits[i] == null){
					continue;
				}
				CreepUnit unit = teamUnits[i] as CreepUnit;
				// The first boss found clears the non-boss candidates gathered so far; after that
				// only bosses are added.
				if(unit.IsBoss)
				{
					if(!bossPresent)
						evalList.Clear();
					bossPresent = true;
					evalList.Add(unit);
				}
				else if(!bossPresent)
				{
					evalList.Add(unit);
				}
			}
			evalList.Sort(delegate(UnitEntity x, UnitEntity y) {
				// Highest TotHp first; ties go to the unit whose HP to TotHp ratio is closest
				// to 0.67.
				int result = y.TotHp.CompareTo(x.TotHp);
				if(result != 0)
					return result;
				
				// Example: with equal TotHp of 1000, CurHp 700 (0.70, off by 0.03) sorts ahead of
				// CurHp 500 (0.50, off by 0.17).
				return (Mathf.Abs((float)x.CurHp/(float)x.TotHp - 0.67f).CompareTo(Mathf.Abs((float)y.CurHp/(float)y.TotHp - 0.67f)));
			});

			if(evalList.Count > 0)
				target = evalList[0];
		}

		// Without a target the coroutine ends here without calling Deactivate.
		if(target == null)
			yield break;

		//First transfer the aura to the selected unit
		if(target != _unitEntity)
		{
			_auraEffect.TransferToUnitTween(target);
			t = 0;
			// Waits 1.5 times the aura tween's duration, so the status lands after the aura
			// arrives.
			for(;t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f; t += Time.fixedDeltaTime) yield return null;
		}

		//check for null unit 
		if(target == null)
		{
			Deactivate();
			if(userUnit != null)
				CoreGameInputController.Instance.EnableUserInput = true;
			yield break;
		}

		// Looks up an existing status by this skill's name and caster, so a recast refreshes its
		// duration instead of adding a second one.
		ThornsStatus status = target.StatusControl.Find<ThornsStatus>(base.name, _unitEntity);
		if(status == null)
		{
			status = new ThornsStatus();
            status.Name = base.name;
            // Example: Percentage 0.2 and PercentGainPerLvl 0.05 at level 3 reflect 0.3.
            float percent = Percentage + (PercentGainPerLvl * (_skillLvl - 1));
			status.ReflectPercent = percent;
			status.Duration = Duration;
            target.StatusControl.Add(status, _unitEntity);
		}
		else
		{
			status.Duration = Duration;
            status.Remaining = Duration;
		}

		GameObject effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, target.transform.position);
		PowerBoostEffect effect = effectGO.GetComponent<PowerBoostEffect>();
		// Parented so the effect moves with the target.
		effectGO.transform.parent = target.transform;
		effect.Play(target, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);

		float effectDuration = effect.AuraParticleSys.duration;
		for(t = 0; t <= effectDuration; t += Time.fixedDeltaTime) yield return null;

        Deactivate();

		if(userUnit != null)
			CoreGameInputController.Instance.EnableUserInput = true;
		yield break;
	}
}
