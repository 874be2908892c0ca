/*
 * Applies a timed stat debuff to enemies, either to every unit on the opposing team or to the
 * single nearest one. Activate queues ActivateEnumerator on the fixed-update controller. The
 * enumerator plays the aura effect and waits in fixed-time steps so the visuals finish before the
 * debuff lands. It then spawns a pooled sap effect on each target and applies a negative modifier
 * through SetStatusOnTarget. _isActive stays true for the whole enumerator, so IsActive reports
 * the skill as busy until the last wait ends. Init must run first, because it creates the random
 * source and the sap-effect pool that the enumerator uses.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Creates an enchant effect which debuffs the target's ATK or DEF or SPD or MP or ALL
/// </summary>
public class CrippleFS : FriendshipSkillBase
{

    #region Private Fields
    /// <summary>
    /// Bitmask of ModifierTypeEnum flags; several stats can be combined and all of them are passed
    /// as one value to ModifierTypeHelper.
    /// </summary>
    [BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;

    public float PercentageDebuff;
    public float PercentGainPerLvl;
    public bool MassCast;
    public int TurnDuration;
    public UnitEntitySSAuraAnimationEffect EnchantEffect;
    public PowerSapEffect PowerNerfEffect;

    /// <summary>
    /// Seeded in Init from the unit index plus the setup seed, so the cooldown slot picked for SPD
    /// debuffs repeats for the same seed and unit.
    /// </summary>
    private UnityRandom _random;

    private bool _isActive;
    #endregion
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // Debuff shown for a level: with PercentageDebuff 0.2, PercentGainPerLvl 0.05 and skillLvl
        // 3, the value is 0.2 + 0.05 * 2 = 0.3, printed as "30%"; a TurnDuration of 1 uses the
        // singular "turn.".
        return "Weaken "+(MassCast ? "all enemies " : "an enemy's ")+ ModifierTypeHelper.ToString(Modifiers)+ " by "+(PercentageDebuff + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")+ " for "+TurnDuration+(TurnDuration>1?" turns.":" turn.");
    }



    #region Implementation of FriendshipSkillBase
    public override bool IsActive
    {
        get
        {
            return _isActive;
        }
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
        // Five sap effects are pre-created; a mass cast takes one from the pool for each live
        // enemy.
        ObjectPoolManager.CreatePool(PowerNerfEffect.gameObject, 5);
    }

    public override void Activate()
    {
        // _isActive is not set here; the enumerator sets it on its first step.
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    private IEnumerator ActivateEnumerator()
    {
        _isActive = true; 
        // The opposing-team array can contain null slots, and both branches skip them.
        var enemyUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
        if (MassCast) //Apply debuff to all enemies
        {
            UnitEntitySSAuraAnimationEffect effect = ObjectPoolManager.InstantiateGO(EnchantEffect.gameObject).GetComponent<UnitEntitySSAuraAnimationEffect>();
            effect.CasterUnit = _unitEntity;
            effect.Activate();
            float timer = 0.0f;
            // Waits about half a second of fixed time before the aura moves. The timer grows by
            // fixedDeltaTime on each step and only exits once it passes 0.5, so with a step of
            // 0.02 this takes about 26 steps.
            while (timer <= 0.5f)
            {
                yield return null;
                timer += Time.fixedDeltaTime;
            }
            effect.TransferToAllEnemiesTween();
            timer = 0;
            // Waits 1.5 times the transfer tween length so the aura reaches the enemies before the
            // debuff is applied.
            while (timer <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
            {
                yield return null;
                timer += Time.fixedDeltaTime;
            }
            for (int i = 0; i < enemyUnits.Length; i++)
            {
                if (enemyUnits[i] == null) continue;
                if (PowerNerfEffect!=null)
                {

                    PowerSapEffect powerNerfFSEffect = ObjectPoolManager.InstantiateGO(PowerNerfEffect.gameObject).GetComponent<PowerSapEffect>();
                    powerNerfFSEffect.transform.parent = enemyUnits[i].transform;
                    powerNerfFSEffect.transform.localPosition = new Vector3(0, 0, -1);
                    powerNerfFSEffect.Color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(ElementEnum.Dark);
                    powerNerfFSEffect.Activate();
                }
                SetStatusOnTarget(enemyUnits[i]);
            }
            timer = 0.0f;
            while (timer <= 0.5f)
            {
                yield return null;
                timer += Time.fixedDeltaTime;
            }
            // Unity's overloaded null check covers an effect object that was destroyed during the
            // waits.
            if (effect!=null)
            effect.Deactivate();
        }
        else //Transfer from this unit to the nearest enemy and then apply effects
        {
            UnitEntity enemyTarget = null;
            // Infinity as the start value lets the first live enemy always win the first
            // comparison.
            float enemyTargetDistSqr = Mathf.Infinity;
            for (int i = 0; i < enemyUnits.Length; i++)
            {
                if (enemyUnits[i] != null)
                {
                    // Ranking value is the squared centre distance minus the squared radius. For
                    // example, a distance of 300 and a radius of 100 give 90000 - 10000 = 80000,
                    // so larger units rank as nearer.
                    float distSqr = (_unitEntity.transform.position - enemyUnits[i].transform.position).sqrMagnitude - (enemyUnits[i].Radius * enemyUnits[i].Radius);
                    if (distSqr < enemyTargetDistSqr)
                    {
                        enemyTarget = enemyUnits[i];
                        enemyTargetDistSqr = distSqr;
                    }
                }
            }
            // If no live enemy exists, no effect plays and the method falls through to clearing
            // _isActive.
            if (enemyTarget)
            {
                UnitEntitySSAuraAnimationEffect effect = ObjectPoolManager.InstantiateGO(EnchantEffect.gameObject).GetComponent<UnitEntitySSAuraAnimationEffect>();
                effect.CasterUnit = _unitEntity;
                effect.Activate();
                if (ActivateSkillSfx != null) tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);

                float timer = 0.0f;
                while (timer <= 0.5f)
                {
                    yield return null;
                    timer += Time.fixedDeltaTime;
                }
                // The transfer tween and its wait are skipped when the target is the caster
                // itself.
                if (enemyTarget != _unitEntity)
                {
                    effect.TransferToUnitTween(enemyTarget);
                    timer = 0;
                    while (timer <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
                    {
                        yield return null;
                        timer += Time.fixedDeltaTime;
                    }
                }
                if (PowerNerfEffect != null)
                {

                    PowerSapEffect powerNerfFSEffect = ObjectPoolManager.InstantiateGO(PowerNerfEffect.gameObject).GetComponent<PowerSapEffect>();
                    powerNerfFSEffect.transform.parent = enemyTarget.transform;
                    powerNerfFSEffect.transform.localPosition = new Vector3(0, 0, -1);
                    powerNerfFSEffect.Color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(ElementEnum.Dark);
                    powerNerfFSEffect.Activate();
                }
                SetStatusOnTarget(enemyTarget);
                timer = 0.0f;
                while (timer <= 0.5f)
                {
                    yield return null;
                    timer += Time.fixedDeltaTime;
                }
                if (effect!=null)
                effect.Deactivate();
            }
        }
        _isActive = false;
    }

    private void SetStatusOnTarget(UnitEntity enemyTarget)
    {
        // The value is negated to turn the configured percentage into a debuff: at skillLvl 3 with
        // 0.2 and 0.05 it passes -0.3.
        ModifierTypeHelper.SetStatusOnTarget(enemyTarget, Modifiers, _unitEntity, this.name, -PercentageDebuff - PercentGainPerLvl * (_skillLvl - 1), TurnDuration);
        // An SPD debuff also calls IncreaseAtkCd on creep targets with -1 and a randomly chosen
        // index below the number of the creep's FSSkills. Non-creep targets only get the modifier.
        if (ModifierTypeHelper.Contains(Modifiers, new[] { ModifierTypeEnum.SPD }))
        {
            var creep = enemyTarget as CreepUnit;
            if (creep)
            {
                creep.IncreaseAtkCd(-1, _random.Range(0, creep.FSSkills.Length));
            }
        }
    }
    #endregion

}
