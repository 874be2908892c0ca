/*
 * Lowers the stats selected in Modifiers on the enemy closest to the caster, by a fraction that
 * grows with level, for Duration turns. Activate hands a coroutine to the fixed-update controller.
 * The coroutine picks the target and blocks user input while the aura tweens over to it. It then
 * applies a negative status through ModifierTypeHelper, plays hit feedback and a pooled sap
 * effect, deactivates the skill and turns input back on.
 */
using UnityEngine;
using System.Collections;
using Random = UnityEngine.Random;

public class CrippleSS : SpecialSkillBase
{
	[BitMask(typeof(ModifierTypeEnum))]
	public ModifierTypeEnum Modifiers;

	public PowerSapEffect PowerNerfEffect;

	public float BasePercentBonus = 0.1f; // +10%
	public float PercentGainPerLvl = 0.1f; // +10%
	public int Duration = 1; // 1 turn

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		// The fraction grows linearly from level 1. With the defaults, level 3 gives 0.1 + 0.1 × 2
		// = 0.3, which is shown as "30%".
		return "Reduce nearest enemy's " + ModifierTypeHelper.ToString(Modifiers) +
		" by " + (BasePercentBonus + PercentGainPerLvl * (skillLvl-1)).ToString("#0.#%") + 
		" for " + Duration + ((Duration > 1) ? " turns." : " turn.");
	}

	public override void Activate()
	{
		base.Activate();

		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(this.ActivationCoroutine());
	}

	private IEnumerator ActivationCoroutine()
	{
		UnitEntity enemyTarget = null;
		float enemyTargetDistSqr = float.PositiveInfinity;

		var enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
		
		for (int i = 0; i < enemyUnits.Length; i++)
		{
			if (enemyUnits[i] != null)
			{
				// This is the squared centre distance minus the squared radius. For example, a foe
				// 10 units away with radius 3 scores 100 − 9 = 91, so a larger unit ranks closer
				// at the same distance. Null slots in the team array are skipped.
				float dist = (_unitEntity.transform.position - enemyUnits[i].transform.position).sqrMagnitude - (enemyUnits[i].Radius * enemyUnits[i].Radius);
				if (dist < enemyTargetDistSqr)
				{
					enemyTarget = enemyUnits[i];
					enemyTargetDistSqr = dist;
				}
			}
		}

		// If there is no enemy, the coroutine ends here, before input is disabled, so the input
		// state is left untouched.
		if (enemyTarget == null)
		{
			yield break;
		}

		CoreGameInputController.Instance.EnableUserInput = false;
		
		_auraEffect.TransferToUnitTween(enemyTarget);
		{
			float t = 0f;
			// Waits for 1.5× the aura transfer tween, counted in fixed steps, so the status lands
			// after the aura has arrived.
			while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
			{
				yield return null;
				t += Time.fixedDeltaTime;
			}
		}

		// Uses the same level formula as the description, negated, so the status lowers the
		// selected stats instead of raising them.
		ModifierTypeHelper.SetStatusOnTarget(
			enemyTarget, 
			Modifiers, 
			_unitEntity, 
			this.name, 
			-(BasePercentBonus + PercentGainPerLvl * (_skillLvl-1)), 
			Duration
		);

		tk2dUIAudioManager.Instance.Play(UIToastController.Instance.GetHitSfx);
		enemyTarget.AnimateShake();

		if (PowerNerfEffect != null)
		{
			GameObject go = ObjectPoolManager.InstantiateGO(PowerNerfEffect.gameObject);
			PowerSapEffect pse = go.GetComponent<PowerSapEffect>();
			pse.transform.parent = enemyTarget.transform;
			pse.transform.localPosition = new Vector3(0, 0, -1);
			pse.Color = UIToastController.Instance.GetElementColor(ElementEnum.Dark);
			pse.Activate();
		}

		this.Deactivate();

		// Input comes back only after Deactivate has run.
		CoreGameInputController.Instance.EnableUserInput = true;
	}	
}
