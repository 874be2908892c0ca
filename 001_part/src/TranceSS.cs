/*
 * Grants the current active player unit a status built from the caster's stats for the flagged
 * Modifiers, scaled by level and lasting Duration turns. The coroutine blocks input and tweens the
 * aura over when the caster is not the active unit. It then applies the status and the boost
 * effect, deactivates at once, and re-enables input only after the effect's particle duration. Its
 * waits use WaitForSeconds rather than counting fixed steps.
 */
using UnityEngine;
using System.Collections;

public class TranceSS : SpecialSkillBase
{
	/// <summary>
	/// Several modifier types can be flagged at once, and all of them are passed together.
	/// </summary>
	[BitMask(typeof(ModifierTypeEnum))]
	public ModifierTypeEnum Modifiers;
    public float BasePercentBonus = 0.1f;
	public float PercentGainPerLvl = 0.1f;
	public int Duration = 1;
	public PowerBoostEffect PowerBoostPrefab;

    public override string GetDescription(int skillLvl, bool creepVersion = false) 
	{
		return "Channels a mystical beam that causes the active unit to gain " + (BasePercentBonus + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of this unit's " + ModifierTypeHelper.ToString(Modifiers) + " for " + Duration + (Duration > 1 ? " turns." : " turn.");
	}

	public override void Activate() 
    {
		base.Activate();
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivationCoroutine());
	}

	IEnumerator ActivationCoroutine() 
    {
		CoreGameInputController.Instance.EnableUserInput = false;
		if(_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit)
		{
			_auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);
			yield return new WaitForSeconds(UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f);
		}

		float effectDuration = 0;
		ModifierTypeHelper.SetStatusOnTargetUsingCasterStats(CoreGameManager.Instance.CurActivePlayerUnit, Modifiers, _unitEntity, base.name, BasePercentBonus + (PercentGainPerLvl * (_skillLvl - 1)), Duration);
		GameObject effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, CoreGameManager.Instance.CurActivePlayerUnit.transform.position);
		PowerBoostEffect effect = effectGO.GetComponent<PowerBoostEffect>();
		effectGO.transform.parent = CoreGameManager.Instance.CurActivePlayerUnit.transform;
		effect.Play(CoreGameManager.Instance.CurActivePlayerUnit, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
		effectDuration = effect.AuraParticleSys.duration;

		// Deactivate runs before the wait; the status already applied is what lasts for Duration.
		Deactivate();

		yield return new WaitForSeconds(effectDuration);

		CoreGameInputController.Instance.EnableUserInput = true;
	}
}
