#if UNITY_EDITOR
#endif

using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class ModifierTypeHelper
{
	#region General Helpers
	public static bool Contains(ModifierTypeEnum types, params ModifierTypeEnum[] orTypes)
	{
		for(var i = 0; i < orTypes.Length; i++)
		{
			if((types & orTypes[i]) > 0)
			{
				return true;
			}
		}
		return false;
	}

	public static int Count(ModifierTypeEnum type)
	{
		int value = (int)type;
		int num = 0;
		while (value > 0)
		{
			num++;
			int digit = 1;
			for (; digit * 2 <= value; digit *= 2) { }		
			value -= digit;
		}
		return num;
	}

	public static string ToString(ModifierTypeEnum types)
	{
		var builder = new StringBuilder(64);
		var count = Count(types);
		var index = 0;
		if (Contains(types, ModifierTypeEnum.ATK))
		{
			index++;
			builder.Append("ATK");
			if(index < count - 1)
			{
				builder.Append(", ");
			}
			else if(index < count)
			{
				builder.Append(" and ");
			}
		}
		if (Contains(types, ModifierTypeEnum.DEF))
		{
			index++;
			builder.Append("DEF");
			if (index < count - 1)
			{
				builder.Append(", ");
			}
			else if (index < count)
			{
				builder.Append(" and ");
			}
		}
		if (Contains(types, ModifierTypeEnum.SPD))
		{
			index++;
			builder.Append("SPD");
			if (index < count - 1)
			{
				builder.Append(", ");
			}
			else if (index < count)
			{
				builder.Append(" and ");
			}
		}
		if (Contains(types, ModifierTypeEnum.REC))
		{
			index++;
			builder.Append("REC");
			if (index < count - 1)
			{
				builder.Append(", ");
			}
			else if (index < count)
			{
				builder.Append(" and ");
			}
		}
		if (Contains(types, ModifierTypeEnum.HP))
		{
			builder.Append("Max. HP");
		}
		if (Contains(types, ModifierTypeEnum.DMG))
		{
			builder.Append("damage");
		}

		return builder.ToString();
	}

	public static int CalculateDamageBasedOnModifier(ModifierTypeEnum types, float percentOfUnitStat, UnitEntity unit)
	{
		if (Contains(types, ModifierTypeEnum.ATK))
		{
			return Mathf.FloorToInt(percentOfUnitStat * unit.TotAtk);
		}
		else if (Contains(types, ModifierTypeEnum.SPD))
		{
			return Mathf.FloorToInt(percentOfUnitStat * unit.TotSpd);
		}
		else if (Contains(types, ModifierTypeEnum.REC))
		{
			return Mathf.FloorToInt(percentOfUnitStat * unit.TotRec);
		}
		else if (Contains(types, ModifierTypeEnum.HP))
		{
			var calHp = unit.TotHp;
            if (CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
            {
                if (CoreGameManager.Setup.TeamIdx == unit.TeamIndex)
                {
                    var bonusHp = (unit.AssignedUnitData.HPBase + Mathf.FloorToInt(unit.AssignedUnitData.HPGain * (unit.Level - 1))) * SolvaraMonoSingleton<ArenaService>.Instance.CalBonusHpMultiplier(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl());
                    calHp -= Mathf.FloorToInt(bonusHp);
                }
                else
                {
                    var bonusHp = (unit.AssignedUnitData.HPBase + Mathf.FloorToInt(unit.AssignedUnitData.HPGain * (unit.Level - 1))) * SolvaraMonoSingleton<ArenaService>.Instance.CalBonusHpMultiplier(CoreGameManager.Setup.OpponentLevel);
                    calHp -= Mathf.FloorToInt(bonusHp);
                }
            }
            return Mathf.FloorToInt(percentOfUnitStat * calHp);
		}
		return Mathf.FloorToInt(percentOfUnitStat * unit.TotAtk);
	}
	#endregion General Helpers

	#region Updated Status Helpers
	public static void SetStatusOnTarget(UnitEntity target, ModifierTypeEnum modifiers, UnitEntity originator, string name, float percentage, int TurnDuration)
	{
		if(target == null) { return; }
		if(Contains(modifiers, ModifierTypeEnum.ATK))
		{
			var buff = target.StatusControl.Find<AttackBoostStatus>(name, originator);
			if(buff == null || !Utility.HasSameSign(buff.AddedATKMult, percentage))
			{
				buff = new AttackBoostStatus();
				buff.Name = name;
				buff.AddedATKMult = percentage;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(percentage);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
			}
		}
		if(Contains(modifiers, ModifierTypeEnum.DEF))
		{
			var buff = target.StatusControl.Find<DefenseBoostStatus>(name, originator);
			if(buff == null || !Utility.HasSameSign(buff.AddedDmgReductionMult, percentage))
			{
				buff = new DefenseBoostStatus();
				buff.Name = name;
				buff.AddedDmgReductionMult = percentage;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(percentage);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.SPD))
		{
			var buff = target.StatusControl.Find<SpeedBoostStatus>(name, originator);
			if (buff == null || !Utility.HasSameSign(buff.AddedSPDMult, percentage))
			{
				buff = new SpeedBoostStatus();
				buff.Name = name;
				buff.AddedSPDMult = percentage;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(percentage);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
            }

            var creepUnit = target as CreepUnit;
            if (creepUnit)
            {
                creepUnit.IncreaseAtkCd(percentage > 0 ? -1 : 1, Mathf.Abs(CoreGameManager.Setup.RandomSeed + originator.UnitIdx + creepUnit.UnitIdx + SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber) % creepUnit.FSSkills.Length);
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.REC))
		{
			var buff = target.StatusControl.Find<RecoveryBoostStatus>(name, originator);
			if (buff == null || !Utility.HasSameSign(buff.AddedRECMult, percentage))
			{
				buff = new RecoveryBoostStatus();
				buff.Name = name;
				buff.AddedRECMult = percentage;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(percentage);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
			}
		}
		if(Contains(modifiers, ModifierTypeEnum.HP))
		{
			var buff = target.StatusControl.Find<HPBoostStatus>(name, originator);
			if (buff == null || !Utility.HasSameSign(buff.AddedHPMult, percentage))
			{
				buff = new HPBoostStatus();
				buff.Name = name;
				buff.AddedHPMult = percentage;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(percentage);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.DMG))
		{
			var buff = target.StatusControl.Find<DamageBoostStatus>(name, originator);
			if (buff == null || !Utility.HasSameSign(buff.AddedDMGMult, percentage))
			{
				buff = new DamageBoostStatus();
				buff.Name = name;
				buff.AddedDMGMult = percentage;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(percentage);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
			}
		}
	}

	public static void SetStatusOnTarget(UnitEntity target, ModifierTypeEnum modifiers, UnitEntity originator, string name, int amount, int TurnDuration)
	{
		if (target == null) { return; }
		if (Contains(modifiers, ModifierTypeEnum.ATK))
		{
			var buff = target.StatusControl.Find<AttackBoostStatus>(name, originator);
			if (buff == null || !Utility.HasSameSign(buff.AddedATK, amount))
			{
				buff = new AttackBoostStatus();
				buff.Name = name;
				buff.AddedATK = amount;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(amount);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.DEF))
		{
			var buff = target.StatusControl.Find<DefenseBoostStatus>(name, originator);
			if (buff == null || !Utility.HasSameSign(buff.AddedDmgReduction, amount))
			{
				buff = new DefenseBoostStatus();
				buff.Name = name;
				buff.AddedDmgReduction = amount;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(amount);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.SPD))
		{
			var buff = target.StatusControl.Find<SpeedBoostStatus>(name, originator);
			if (buff == null || !Utility.HasSameSign(buff.AddedSPD, amount))
			{
				buff = new SpeedBoostStatus();
				buff.Name = name;
				buff.AddedSPD = amount;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(amount);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
            }
            var creepUnit = target as CreepUnit;
            if (creepUnit)
            {
                creepUnit.IncreaseAtkCd(amount > 0 ? -1 : 1, Mathf.Abs(CoreGameManager.Setup.RandomSeed + originator.UnitIdx + creepUnit.UnitIdx + SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber) % creepUnit.FSSkills.Length);
            }
		}
		if (Contains(modifiers, ModifierTypeEnum.REC))
		{
			var buff = target.StatusControl.Find<RecoveryBoostStatus>(name, originator);
			if (buff == null || !Utility.HasSameSign(buff.AddedREC, amount))
			{
				buff = new RecoveryBoostStatus();
				buff.Name = name;
				buff.AddedREC = amount;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(amount);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.HP))
		{
			var buff = target.StatusControl.Find<HPBoostStatus>(name, originator);
			if (buff == null || !Utility.HasSameSign(buff.AddedHP, amount))
			{
				buff = new HPBoostStatus();
				buff.Name = name;
				buff.AddedHP = amount;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(amount);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.DMG))
		{
			var buff = target.StatusControl.Find<DamageBoostStatus>(name, originator);
			if (buff == null || !Utility.HasSameSign(buff.AddedDMG, amount))
			{
				buff = new DamageBoostStatus();
				buff.Name = name;
				buff.AddedDMG = amount;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(amount);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
			}
		}
	}

	public static void SetStatusOnTargetUsingCasterStats(UnitEntity target, ModifierTypeEnum modifiers, UnitEntity originator, string name, float percent, int TurnDuration)
	{
		if (target == null) { return; }
		if (Contains(modifiers, ModifierTypeEnum.ATK))
		{
			var buff = target.StatusControl.Find<AttackBoostStatus>(name, originator);
			var amount = Mathf.FloorToInt(percent * originator.TotAtk);
			if (buff == null || !Utility.HasSameSign(buff.AddedATK, amount))
			{
				buff = new AttackBoostStatus();
				buff.Name = name;
				buff.AddedATK = amount;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(amount);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.DEF))
		{
			var buff = target.StatusControl.Find<DefenseBoostStatus>(name, originator);
			if (buff == null || !Utility.HasSameSign(buff.AddedDmgReductionMult, percent))
			{
				buff = new DefenseBoostStatus();
				buff.Name = name;
				buff.AddedDmgReductionMult = percent;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(percent);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.SPD))
		{
			var buff = target.StatusControl.Find<SpeedBoostStatus>(name, originator);
			var amount = Mathf.FloorToInt(percent * originator.TotSpd);
			if (buff == null || !Utility.HasSameSign(buff.AddedSPD, amount))
			{
				buff = new SpeedBoostStatus();
				buff.Name = name;
				buff.AddedSPD = amount;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(amount);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
			}

			var creepUnit = target as CreepUnit;
			if (creepUnit)
			{
				creepUnit.IncreaseAtkCd(amount > 0 ? -1 : 1, Mathf.Abs(CoreGameManager.Setup.RandomSeed + originator.UnitIdx + creepUnit.UnitIdx + SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber) % creepUnit.FSSkills.Length);
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.REC))
		{
			var buff = target.StatusControl.Find<RecoveryBoostStatus>(name, originator);
			var amount = Mathf.FloorToInt(percent * originator.TotRec);
			if (buff == null || !Utility.HasSameSign(buff.AddedREC, amount))
			{
				buff = new RecoveryBoostStatus();
				buff.Name = name;
				buff.AddedREC = amount;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(amount);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.HP))
		{
			var buff = target.StatusControl.Find<HPBoostStatus>(name, originator);
			var amount = Mathf.FloorToInt(percent * originator.TotHp);
			if (buff == null || !Utility.HasSameSign(buff.AddedHP, amount))
			{
				buff = new HPBoostStatus();
				buff.Name = name;
				buff.AddedHP = amount;
				buff.Duration = TurnDuration;
				target.StatusControl.Add(buff, originator);
			}
			else
			{
				buff.ResetValue(amount);
				buff.Duration = TurnDuration;
				buff.Remaining = TurnDuration;
			}
		}
	}

	public static void RemoveStatusOnTarget(UnitEntity target, ModifierTypeEnum modifiers, UnitEntity originator, string name)
	{
		if (target == null) { return; }
		if (Contains(modifiers, ModifierTypeEnum.ATK))
		{
			var buff = target.StatusControl.Find<AttackBoostStatus>(name, originator);
			if (buff != null)
			{
				buff.Duration = 0;
				buff.Remaining = 0;
				target.StatusControl.Remove(buff);
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.DEF))
		{
			var buff = target.StatusControl.Find<DefenseBoostStatus>(name, originator);
			if (buff != null)
			{
				buff.Duration = 0;
				buff.Remaining = 0;
				target.StatusControl.Remove(buff);
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.SPD))
		{
			var buff = target.StatusControl.Find<SpeedBoostStatus>(name, originator);
			if (buff != null)
			{
				buff.Duration = 0;
				buff.Remaining = 0;
				target.StatusControl.Remove(buff);
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.REC))
		{
			var buff = target.StatusControl.Find<RecoveryBoostStatus>(name, originator);
			if (buff != null)
			{
				buff.Duration = 0;
				buff.Remaining = 0;
				target.StatusControl.Remove(buff);
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.HP))
		{
			var buff = target.StatusControl.Find<HPBoostStatus>(name, originator);
			if (buff != null)
			{
				buff.Duration = 0;
				buff.Remaining = 0;
				target.StatusControl.Remove(buff);
			}
		}
		if (Contains(modifiers, ModifierTypeEnum.DMG))
		{
			var buff = target.StatusControl.Find<DamageBoostStatus>(name, originator);
			if (buff != null)
			{
				buff.Duration = 0;
				buff.Remaining = 0;
				target.StatusControl.Remove(buff);
			}
		}
	}
	#endregion Updated Status Helpers
}
