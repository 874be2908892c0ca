/*
 * Heals one unit by a level-scaled share of the caster's REC, applied when a pooled heal effect
 * finishes. A player-owned skill heals the active player unit; any other owner heals the creep
 * with the lowest HP ratio and skips machines. IsActive stays true from Activate until the
 * effect's completion callback, which applies the heal.
 */
using UnityEngine;

public class HealFS : FriendshipSkillBase
{
    public float PercentageHeal;
    public float PercentGainPerLvl;
    public HealTargetEffect HealEffectPrefab;
	bool _isActive;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Recovers health equal to " + (PercentageHeal + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC.";
	}

	public override bool IsActive
	{
		get { return _isActive; }
	}

	public override void Activate()
	{
		base.Activate();
		_isActive = true;

		UnitEntity target = null;
		if (_unitEntity as WanJiaQiu)
		{
			//player
			target = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
		}
		else
		{
			//creep
			float lowestHpRatio = 1;
			var units = SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits;
			for (int i = 0; i < units.Count; ++i) {
				if (units[i] == null || units[i].StatusControl.Parameters.Machine) {
					continue;
				}
				float hpRatio = ((float)units[i].CurHp) / ((float)units[i].TotHp);
				// The first eligible creep is always taken, and after that only a strictly lower
				// ratio replaces it; e.g. 50/100 (0.5) loses to 30/120 (0.25).
				if (target == null || hpRatio < lowestHpRatio) {
					target = units[i];
					lowestHpRatio = hpRatio;
				}
			}
		}

		if (target == null) {
			_isActive = false;
			return;
		}
		
		int recoveryAmt;
		{
			recoveryAmt = Utility.FloatToInt(
				(_unitEntity.TotRec * (PercentageHeal + PercentGainPerLvl * (_skillLvl - 1)) * _unitEntity.StatusControl.Parameters.FSMultiplier));
		}
		
		if (target.StatusControl.Parameters.FesterStack > 0 || _unitEntity.StatusControl.Parameters.FesterStack > 0)
		{
			recoveryAmt = 0;
		}
		
		if (ActivateSkillSfx != null) {
			tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
		}
		GameObject go = ObjectPoolManager.InstantiateGO(HealEffectPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
		HealTargetEffect instance = go.GetComponent<HealTargetEffect>();
		// recoveryAmt is fixed at cast time; the callback checks target again because it may be
		// destroyed while the effect plays.
		instance.Play(_unitEntity, target, () => {
			_isActive = false;
			if (target) {
				target.RecoverHealth(_unitEntity, this, recoveryAmt);
			}
		});
	}


	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
	}
}
