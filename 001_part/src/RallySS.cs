/*
 * Special skill that gives every unit on the caster's team a timed status on the chosen modifier
 * types and plays a power-boost effect on each of them. The coroutine first plays the aura
 * transfer tween and waits for it. It then applies the status and spawns an effect for each unit,
 * deactivates the skill, and keeps input off until the effect's particle duration has passed.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections;
public class RallySS : SpecialSkillBase
{
    /// <summary>
    /// The bit-mask attribute lets several modifier types be combined in this one field.
    /// </summary>
    [BitMaskAttribute(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;
    public float BasePercent;
    public float PercentGainPerLvl = 10f;
    public int Duration = 1;
    public PowerBoostEffect PowerBoostPrefab;

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        // This fills a pool of five power-boost effects, which the coroutine draws from at one per
        // unit.
        ObjectPoolManager.CreatePool(PowerBoostPrefab.gameObject, 5, false);
    }

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {   
        // Damage modifiers read as "deal X more" and other modifiers read as "gain X". With a
        // BasePercent of 0.2 at level 1, the value prints as 20%.
        if (ModifierTypeHelper.Contains(Modifiers, ModifierTypeEnum.DMG))
            return "All teammates deal " + (BasePercent + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " more " + ModifierTypeHelper.ToString(Modifiers) + " for " + Duration + (Duration > 1 ? " turns." : " turn.");
        else
            return "All teammates gain " + (BasePercent + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " " + ModifierTypeHelper.ToString(Modifiers) + " for " + Duration + (Duration > 1 ? " turns." : " turn.");
    }

    public override void Activate()
    {
        base.Activate();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivationCoroutine());
    }

    private IEnumerator ActivationCoroutine()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        float t = 0f;

        _auraEffect.TransferToAllAllyTween();
        t = 0f;
        // The wait is 1.5 times the transfer tween so the aura reaches the allies before the buffs
        // appear.
        while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        float effectDuration = 0f;
        UnitEntity[] units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
        for (int i = 0; i < units.Length; ++i)
        {
            if (units[i] != null)
            {
                // The status is applied under this skill's object name, with the level-scaled
                // percent and Duration counted in turns.
                ModifierTypeHelper.SetStatusOnTarget(units[i], Modifiers, _unitEntity, name, BasePercent + PercentGainPerLvl * (_skillLvl - 1), Duration);

                GameObject go = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, units[i].transform.position, Quaternion.identity);
                PowerBoostEffect effect = go.GetComponent<PowerBoostEffect>();

                go.transform.parent = units[i].transform;
                effect.Play(units[i], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
                // Each effect overwrites this value, so the wait below uses the last spawned
                // effect's particle duration. With no units it stays 0 and the wait lasts a single
                // step.
                effectDuration = effect.AuraParticleSys.duration;
            }
        }

        Deactivate();

        t = 0f;
        while (t <= effectDuration)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }
}
