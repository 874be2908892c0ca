/// <summary>
/// Lets the active player unit poison whatever it strikes for the rest of the player turn. Activate
/// moves the aura to the current active unit if needed, hooks that unit's AfterStrikeHit and
/// registers Deactivate on OnPlayerTurnEnd. Deactivate undoes both. Each hit either adds a
/// PoisonStatus keyed by this skill's name and owner, or refreshes the one already there.
/// </summary>
public class VenomSS : SpecialSkillBase {
	/// <summary>
	/// Stores the unit that received the handler, so Deactivate unhooks that same unit even if the
	/// active unit has changed.
	/// </summary>
	private WanJiaQiu _skillActiveOnUnit;

	public int BaseDurationTurns = 2;
	public float DurationGainPerLvl = 0.5f;

	public override string GetDescription (int skillLvl, bool creepVersion = false) {
		// Odd levels drop to the even level below, so with a gain of 0.5 the product is a whole
		// number. Level 3 gives 2 + 1 = 3 turns, and level 4 gives 2 + 2 = 4 turns.
		return "Active unit's attacks cause enemies to become poisoned (5% of Max. HP per turn) for "
			+ (BaseDurationTurns + Utility.FloatToInt(skillLvl % 2 == 1 ? (skillLvl - 1) * DurationGainPerLvl : skillLvl * DurationGainPerLvl))
			+ " turns.";
	}

	public override void Activate () {
		if (_unitEntity != SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit) {
			// Input stays off while the aura moves and is re-enabled after 1.5 times the tween
			// duration.
			SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
			_auraEffect.TransferToUnitTween(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit);
			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(
				UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f, () => SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true));
		}
		_skillActiveOnUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
		_skillActiveOnUnit.AfterStrikeHit += HandleDamageTarget;
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd += Deactivate;
	}

	public override void Deactivate () {
		_skillActiveOnUnit.AfterStrikeHit -= HandleDamageTarget;
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd -= Deactivate;
		base.Deactivate();
	}

	private void HandleDamageTarget (DamageObject dmgObj) {
		PoisonStatus status = dmgObj.Target.StatusControl.Find<PoisonStatus>(name, _unitEntity);
		if (status == null) {
			status = new PoisonStatus();
			status.Name = name;
			status.Duration = BaseDurationTurns + Utility.FloatToInt(_skillLvl % 2 == 1 ? (_skillLvl - 1) * DurationGainPerLvl : _skillLvl * DurationGainPerLvl);
			status.OriginatorElem = _unitEntity.AssignedUnitData.Elem;
			dmgObj.Target.StatusControl.Add(status, _unitEntity);
			SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, "POISON", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem],
				SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
		} else {
			// An existing poison is refreshed in place, with no new status and no toast, so
			// repeated hits never stack it.
			status.Name = name;
			status.Duration = BaseDurationTurns + Utility.FloatToInt(_skillLvl % 2 == 1 ? (_skillLvl - 1) * DurationGainPerLvl : _skillLvl * DurationGainPerLvl);
			status.Remaining = BaseDurationTurns + Utility.FloatToInt(_skillLvl % 2 == 1 ? (_skillLvl - 1) * DurationGainPerLvl : _skillLvl * DurationGainPerLvl);
		}
	}
}
