/*
 * Changes a unit's maximum HP through HpBonus and HpMult while keeping current HP at the same
 * fraction of the maximum. ApplyParameters and RemoveParameters both read that fraction first,
 * then change the shared parameters, then rescale CurHp. ResetValue runs remove and then apply, so
 * only the new amount stays. For a WanJiaQiu, the fraction and the maximum come from its team's
 * totals in CoreGameManager, recomputed with CalculateTeamIdxMaxHp. The duration ticks at turn
 * end.
 */
using UnityEngine;

public class HPBoostStatus : StatusData {
	public int AddedHP;
	public float AddedHPMult;

	public override string Description { get { return (AddedHP != 0 ? (AddedHP > 0 ? "+" : string.Empty) + AddedHP + " HP" : (AddedHPMult > 0 ? "+" : string.Empty) + AddedHPMult.ToString("0.#%") + " HP" ); } }
	public override string ShortForm { get { return "HP"; } }

	public override BuffTypeEnum BuffType { get { return (AddedHP < 0 || AddedHPMult < 0 ? BuffTypeEnum.Negative : BuffTypeEnum.Positive); } }

	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false) {
		base.Initialise(affectedUnit, originator, reinitFromSave);
		// This step is skipped on reinitFromSave, so neither the parameters nor CurHp change then.
		// CleanUp still removes the amounts.
		if (!reinitFromSave) {
			ApplyParameters();
		}
	}

	public void ResetValue (int amt) {
		RemoveParameters();
		AddedHP = amt;
		AddedHPMult = 0;
		ApplyParameters();
	}

	public void ResetValue (float amt) {
		RemoveParameters();
		AddedHP = 0;
		AddedHPMult = amt;
		ApplyParameters();
	}

	public override void CleanUp () {
		RemoveParameters();
		base.CleanUp();
	}

	public override void UpdateTurnEnd () {
		base.UpdateDuration();
	}

	/// <summary>
	/// Example for an ordinary unit: CurHp 33 of TotHp 100 gives a fraction of 0.33. If TotHp
	/// becomes 150, CurHp is set to floor(49.5) = 49.
	/// </summary>
	private void ApplyParameters () {
		WanJiaQiu wan = AffectedUnit as WanJiaQiu;
		if (wan != null) {
			float wanHpMultBefore = 1;
			// Team index 1 reads the Team1 totals, and any other index reads the Team2 totals.
			if (wan.TeamIndex == 1) {
				wanHpMultBefore = (float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP / SolvaraMonoSingleton<CoreGameManager>.Instance.Team1MaxHP;
			} else {
				wanHpMultBefore = (float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team2CurHP / SolvaraMonoSingleton<CoreGameManager>.Instance.Team2MaxHP;
			}
			AffectedUnit.StatusControl.Parameters.HpBonus += AddedHP;
			AffectedUnit.StatusControl.Parameters.HpMult += AddedHPMult;
			// The team maximum is recalculated after the parameter change and before scaling, or
			// the old maximum would be used.
			SolvaraMonoSingleton<CoreGameManager>.Instance.CalculateTeamIdxMaxHp(wan.TeamIndex);
			if (wan.TeamIndex == 1) {
				int teamHp = Mathf.FloorToInt(wanHpMultBefore * SolvaraMonoSingleton<CoreGameManager>.Instance.Team1MaxHP);
				AffectedUnit.CurHp = teamHp;
			} else {
				int teamHp = Mathf.FloorToInt(wanHpMultBefore * SolvaraMonoSingleton<CoreGameManager>.Instance.Team2MaxHP);
				AffectedUnit.CurHp = teamHp;
			}
		} else {
			// The fraction is read before the parameter change, so it is taken against the old
			// maximum.
			float unitHpMultBefore = (float)AffectedUnit.CurHp / AffectedUnit.TotHp;
			AffectedUnit.StatusControl.Parameters.HpBonus += AddedHP;
			AffectedUnit.StatusControl.Parameters.HpMult += AddedHPMult;
			int unitHp = Mathf.FloorToInt(unitHpMultBefore * AffectedUnit.TotHp);
			AffectedUnit.CurHp = unitHp;
		}
	}

	/// <summary>
	/// Mirrors ApplyParameters with the amounts subtracted, again keeping the HP fraction and
	/// flooring the result.
	/// </summary>
	private void RemoveParameters () {
		WanJiaQiu wan = AffectedUnit as WanJiaQiu;
		if (wan != null) {
			float wanHpMultBefore = 1;
			if (wan.TeamIndex == 1) {
				wanHpMultBefore = (float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP / SolvaraMonoSingleton<CoreGameManager>.Instance.Team1MaxHP;
			} else {
				wanHpMultBefore = (float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team2CurHP / SolvaraMonoSingleton<CoreGameManager>.Instance.Team2MaxHP;
			}
			AffectedUnit.StatusControl.Parameters.HpBonus -= AddedHP;
			AffectedUnit.StatusControl.Parameters.HpMult -= AddedHPMult;
			SolvaraMonoSingleton<CoreGameManager>.Instance.CalculateTeamIdxMaxHp(wan.TeamIndex);
			if (wan.TeamIndex == 1) {
				int teamHp = Mathf.FloorToInt(wanHpMultBefore * SolvaraMonoSingleton<CoreGameManager>.Instance.Team1MaxHP);
				AffectedUnit.CurHp = teamHp;
			} else {
				int teamHp = Mathf.FloorToInt(wanHpMultBefore * SolvaraMonoSingleton<CoreGameManager>.Instance.Team2MaxHP);
				AffectedUnit.CurHp = teamHp;
			}
		} else {
			float unitHpMultBefore = (float)AffectedUnit.CurHp / AffectedUnit.TotHp;
			AffectedUnit.StatusControl.Parameters.HpBonus -= AddedHP;
			AffectedUnit.StatusControl.Parameters.HpMult -= AddedHPMult;
			int unitHp = Mathf.FloorToInt(unitHpMultBefore * AffectedUnit.TotHp);
			AffectedUnit.CurHp = unitHp;
		}
	}
}
