/// <summary>
/// Runs a passive skill that may poison whatever this unit strikes. Init seeds a random source from
/// the unit index and game seed, and hooks AfterStrikeHit. Each hit rolls against the chance for
/// the level passed to Init. On success it adds a new poison status on the target, or, if this
/// skill's poison from this unit is already there, resets its duration and remaining turns; a toast
/// follows every success.
/// </summary>
public class VenomousPS : PassiveSkillBase
{
	private UnityRandom _random;

	public float PercentChance = 20f;

	public float ChanceGain = 3f;

	public int Duration = 3;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return (PercentChance + ChanceGain * (float)(skillLvl - 1)).ToString("#0.#%") + " chance to poison enemies for upon striking for " + Duration + ((Duration > 1) ? " turns." : " turn.");
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
		unitEntity.AfterStrikeHit += delegate(DamageObject obj)
		{
			if (_random.Range(0f, 1f) < PercentChance + ChanceGain * (float)(skillLvl - 1))
			{
				PoisonStatus poisonStatus = obj.Target.StatusControl.Find<PoisonStatus>(base.name, _unitEntity);
				if (poisonStatus == null)
				{
					poisonStatus = new PoisonStatus
					{
						Name = base.name,
						Duration = Duration,
						OriginatorElem = _unitEntity.AssignedUnitData.Elem
					};
					obj.Target.StatusControl.Add(poisonStatus, _unitEntity);
				}
				else
				{
					poisonStatus.Name = base.name;
					poisonStatus.Duration = Duration;
					poisonStatus.Remaining = Duration;
				}
				UIToastController.Instance.CreateTextToast(obj.WorldPos, "POISON", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.75f);
			}
		};
	}
}
