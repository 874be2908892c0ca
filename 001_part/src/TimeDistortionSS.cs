/*
 * Gives the current active player unit a chance, on each strike hit, to delay the struck unit. A
 * creep gets one random attack's cooldown raised by NumOfTurnsCdIncreasesBy, and a WanJiaQiu waits
 * one more turn for its special skill. Activate hooks AfterStrikeHit on that unit and
 * OnTurnChanged, so the next turn change runs Deactivate, which removes both handlers. Each unit
 * is slowed at most once per activation, as tracked in _slowedUnits.
 */
using UnityEngine;
using System.Collections.Generic;

public class TimeDistortionSS : SpecialSkillBase
{
	public float BasePercentBonus;
    public float PercentGainPerLvl = 10;
	public int NumOfTurnsCdIncreasesBy = 2;
	List<UnitEntity> _slowedUnits = new List<UnitEntity>();
    WanJiaQiu _skillActiveOnUnit;
    UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Active unit's strikes have a " + (BasePercentBonus + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " chance to slow down one attack of each enemy you strike by " + NumOfTurnsCdIncreasesBy + (NumOfTurnsCdIncreasesBy > 1 ? " turns." : " turn.");
	}

	public override void Activate()
    {
		base.Activate();
        if (_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit)
		{
			_auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);
		}

		// Reseeded on every activation from the unit index plus the match's random seed.
		_random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
		_slowedUnits.Clear();

        _skillActiveOnUnit = CoreGameManager.Instance.CurActivePlayerUnit;
        _skillActiveOnUnit.AfterStrikeHit += HandleCollisionWithEnemyUnit;

        CoreGameManager.Instance.OnTurnChanged += Deactivate;
	}

	public override void Deactivate()
    {
        _skillActiveOnUnit.AfterStrikeHit -= HandleCollisionWithEnemyUnit;
        CoreGameManager.Instance.OnTurnChanged -= Deactivate; 
		base.Deactivate();
	}

	void HandleCollisionWithEnemyUnit (DamageObject dmgObj)
	{
		if(!_slowedUnits.Contains(dmgObj.Target) &&
            (_random.Range(0,1f) < BasePercentBonus + (PercentGainPerLvl * (_skillLvl - 1))))
		{
			_slowedUnits.Add(dmgObj.Target);
			CreepUnit creepTarget = dmgObj.Target as CreepUnit;
			if(creepTarget != null)
			{
				// Creeps get one random attack delayed by the description's
				// NumOfTurnsCdIncreasesBy.
				creepTarget.IncreaseAtkCd(NumOfTurnsCdIncreasesBy, _random.Range(0, creepTarget.FSSkills.Length));
			}
            else
            {
                WanJiaQiu userTarget = dmgObj.Target as WanJiaQiu;
                if(userTarget)
                {
                    userTarget.SpecialSkillTurnsBeforeUsable++;
                }
            }
		}
	}
}
