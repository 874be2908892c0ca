/*
 * Makes the active player unit's next strikes apply a fester status, which stops the enemy from
 * healing, for StatusNumTurns turns. The number of effective strikes is a level-based count plus a
 * bonus from the caster's chosen attribute and level. Activate hooks AfterStrikeHit on the active
 * unit and the player turn end. Deactivate unhooks both through the stored unit.
 */
using UnityEngine;

public class FesterSS : SpecialSkillBase 
{
	public int BaseFesterHits = 1;
	public float GainPerLvl = 0.5f;
	
	public int StatusNumTurns = 3;
	
	public AttributeEnum AttributeType;
	int _hitsLeft;
	
	WanJiaQiu _skillActiveOnUnit;
	
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		// Uses the same odd/even level rule as Activate, but leaves out the attribute bonus.
		return "Active unit's first " +
			(BaseFesterHits + 
			Utility.FloatToInt(
					(skillLvl % 2 == 1) ? 
					(((skillLvl-1) * GainPerLvl)) :
					(skillLvl * GainPerLvl))) +
			" attacks will prevent enemy from healing. " +
			"No. of effective strikes increase with " + 
			AttributeType.ToString().ToUpper() + " and unit level.";
	}
	
	public override void Activate()
	{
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
		
		_hitsLeft = 
			BaseFesterHits + 
			Utility.FloatToInt(
					(_skillLvl % 2 == 1) ? 
					(((_skillLvl-1) * GainPerLvl)) :
					(_skillLvl * GainPerLvl));
		
		// For example, base 1 with GainPerLvl 0.5 at level 2 gives 2 hits. An ATK-type caster with
		// UAtk 600 at level 30 adds 600 / 150 + 30 / 30 = 5, for 7 in total.
		_hitsLeft += this.CalculateAdditionalHits();
		
		_skillActiveOnUnit = CoreGameManager.Instance.CurActivePlayerUnit;
		_skillActiveOnUnit.AfterStrikeHit += this.HandleCollisionWithEnemyUnit;
		
		CoreGameManager.Instance.OnPlayerTurnEnd += this.Deactivate;
	}
	
	public override void Deactivate ()
	{
		_skillActiveOnUnit.AfterStrikeHit -= this.HandleCollisionWithEnemyUnit;
		
		CoreGameManager.Instance.OnPlayerTurnEnd -= this.Deactivate;
		
		base.Deactivate ();
	}
	
	void HandleCollisionWithEnemyUnit(DamageObject dmgObj)
	{
		// A strike with no target is ignored and spends no charge.
		if (dmgObj.Target == null)
		{
			return;
		}

		if (_hitsLeft > 0)
		{
			_hitsLeft--;
			
			// Finds any fester status on the target, whatever its source.
			FesterStatus fs = dmgObj.Target.StatusControl.Find<FesterStatus>();
			if (fs == null)
			{
				fs = new FesterStatus();
				fs.Name = name;
				fs.Duration = StatusNumTurns;
				dmgObj.Target.StatusControl.Add(fs, _unitEntity);
			}
			else if (fs.Remaining <= 1)
			{
				// Only a status in its last turn is refreshed, and one with more time left is kept
				// as it is. Either way, the strike still spends a charge and shows the toast.
				fs.Remaining = StatusNumTurns;
				fs.Duration = StatusNumTurns;
				fs.Name = name;
			}

			// show skill name on unit being hit
			UIToastController.Instance.CreateTextToast(dmgObj.WorldPos, "FESTER", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
		}
		
		// A zero budget ends the skill on the first strike that has a target.
		if (_hitsLeft <= 0)
		{
			this.Deactivate();
		}
	}
	
	/// <summary>
	/// Each attribute is divided by its own divisor and added to level / 30. Any other attribute
	/// type gives no bonus.
	/// </summary>
	int CalculateAdditionalHits()
	{
		switch(AttributeType)
		{
		case AttributeEnum.ATK:
			return Utility.FloatToInt((_unitEntity.UAtk / 150f) + (_unitEntity.Level / 30f));
		case AttributeEnum.HP:
			return Utility.FloatToInt((_unitEntity.UHp / 700f) + (_unitEntity.Level / 30f));
		case AttributeEnum.REC:
			return Utility.FloatToInt((_unitEntity.URec / 200f) + (_unitEntity.Level / 30f));
		case AttributeEnum.SPD:
			return Utility.FloatToInt((_unitEntity.USpd / 370f) + (_unitEntity.Level / 30f));
		}
		
		return 0;
	}
}
