/*
 * Heals the currently active player unit, whichever unit owns the skill, by a level-scaled share
 * of the owner's REC. The heal is applied at once, with no effect object. IsActive is not
 * overridden here, so activity follows the base class.
 */
using UnityEngine;

/// <summary>
/// friendship skill specifically only for player units.
/// </summary>
public class HealingTouchFS : FriendshipSkillBase
{
    public float PercentageHeal;
    public float PercentGainPerLvl;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // The description uses the skillLvl argument, while Activate uses the level stored by
        // Init.
        return "Recover HP equal to " + (PercentageHeal + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
	}

    public override void Activate()
    {
        base.Activate();

        if (ActivateSkillSfx != null) {
            tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
        }
        
        WanJiaQiu userPlayer = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
        // Heal = TotRec × (base + gain × (level−1)) × FSMultiplier; e.g. 200 × 0.5 × 1 = 100.
        // Fester is not checked here.
        int recoveryAmt =
			Utility.FloatToInt((
				_unitEntity.TotRec * (PercentageHeal + PercentGainPerLvl * (_skillLvl - 1)))
			* _unitEntity.StatusControl.Parameters.FSMultiplier);
        userPlayer.RecoverHealth(_unitEntity, this, recoveryAmt);
    }
}
