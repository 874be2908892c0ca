/// <summary>
/// Makes this unit a Machine: ordinary healing no longer restores it, only repairs do. It repairs
/// itself by a share of its REC at the start of each of its turns.
/// </summary>
public class MachinePS : PassiveSkillBase
{
	public float PercentOfRec = 0.2f;

	public float PercentGainPerLvl = 0.02f;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Machine: can only be repaired, not healed. Repairs itself for " + (PercentOfRec + PercentGainPerLvl * (float)(skillLvl - 1)).ToString("#0.#%") + " of its REC each turn.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		unitEntity.StatusControl.Parameters.Machine = true;
		unitEntity.AfterUpdateNewTurn += HandleAfterUpdateNewTurn;
	}

	/// <summary>
	/// Every team updates its units at its own turn start, so this runs once per turn of the
	/// unit's side.
	/// </summary>
	private void HandleAfterUpdateNewTurn()
	{
		if (_unitEntity == null || _unitEntity.CurHp <= 0)
		{
			return;
		}
		_unitEntity.RecoverHealth(_unitEntity, this, Utility.FloatToInt(_unitEntity.TotRec * (PercentOfRec + PercentGainPerLvl * (float)(_skillLvl - 1))));
	}
}
