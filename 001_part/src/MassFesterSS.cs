/*
 * Stops healing on every enemy for a level-scaled number of turns. Activate queues a fixed-step
 * coroutine. The coroutine blocks input, plays a pooled slash effect and a toast, and waits half
 * of the effect's particle duration. It then gives each present enemy a FesterStatus, shakes it,
 * calls Deactivate and restores input. GetDescription and the coroutine compute the turn count
 * with the same formula, so the text matches the applied duration.
 */
using UnityEngine;
using System.Collections;

public class MassFesterSS : SpecialSkillBase
{
	public ParticleAnimationEffect FesterSlashEffect;

	public int BaseFesterTurns = 1;
	public float GainPerLvl = 0.5f;
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		// Odd levels scale from skillLvl - 1 and even levels from skillLvl, so with GainPerLvl 0.5
		// both products are whole numbers. With BaseFesterTurns 1, levels 1, 2, 3 and 4 give 1, 2,
		// 2 and 3 turns.
		return string.Format("All enemies are prevented from healing for {0} turns.", (BaseFesterTurns + (skillLvl % 2 == 1 ? ((skillLvl - 1) * GainPerLvl).FloatToInt() : (skillLvl * GainPerLvl).FloatToInt())));
	}

	public override void Activate()
	{
		base.Activate();

		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivationCoroutine());
	}

	IEnumerator ActivationCoroutine()
	{
		CoreGameInputController.Instance.EnableUserInput = false;

		float t = 0f;
		Vector3 instantiatePos = new Vector3(550, 930, _unitEntity.transform.position.z - 1);
		
		GameObject effectGO = ObjectPoolManager.InstantiateGO(FesterSlashEffect.gameObject, instantiatePos, Quaternion.identity);
		ParticleAnimationEffect effect = effectGO.GetComponent<ParticleAnimationEffect>();
		effect.Activate();

		UIToastController.Instance.CreateTextToast(_unitEntity.transform.position, "MASS FESTER", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);

		float effectDuration = effect.ParticleSys.duration;
		// Time advances by fixedDeltaTime on each yielded step, so the fester lands midway through
		// the slash effect.
		while (t <= effectDuration / 2f)
		{
			yield return null;
			t += Time.fixedDeltaTime;
		}
	
		tk2dUIAudioManager.Instance.Play(UIToastController.Instance.GetHitSfx);
		UnitEntity[] units = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
		for (int i = 0; i < units.Length; i++)
		{
			if (units[i] != null)
			{
				FesterStatus festStatus = units[i].StatusControl.Find<FesterStatus>();
				if (festStatus == null)
				{
					festStatus = new FesterStatus();
					festStatus.Name = this.name;
					festStatus.Duration = BaseFesterTurns + (_skillLvl % 2 == 1 ? ((_skillLvl - 1) * GainPerLvl).FloatToInt() : (_skillLvl * GainPerLvl).FloatToInt());
					units[i].StatusControl.Add(festStatus, _unitEntity);
				}
				else if (festStatus.Remaining <= 1)
				{
					// An existing fester is refreshed only when at most one turn remains. A longer
					// one is left as it is, but the unit is still shaken.
					festStatus.Remaining = BaseFesterTurns + (_skillLvl % 2 == 1 ? ((_skillLvl - 1) * GainPerLvl).FloatToInt() : (_skillLvl * GainPerLvl).FloatToInt());
					festStatus.Duration = BaseFesterTurns + (_skillLvl % 2 == 1 ? ((_skillLvl - 1) * GainPerLvl).FloatToInt() : (_skillLvl * GainPerLvl).FloatToInt());
					festStatus.Name = this.name;
				}
				units[i].AnimateShake();
			}
		}

		Deactivate();

		CoreGameInputController.Instance.EnableUserInput = true;
	}
}
