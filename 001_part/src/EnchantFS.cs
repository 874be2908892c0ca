/*
 * Applies a timed stat buff to allies, either to the whole team or to one chosen target. Activate
 * sets _isActive and queues ActivateEnumerator on the fixed-update controller. The enumerator
 * first chooses the target. A creep caster prefers bosses and units that would benefit, while
 * other casters pick at random. It then plays the aura, waits for the transfer and applies a
 * positive modifier through ModifierTypeHelper. _isActive is cleared at the end of the enumerator
 * on every path, including when no target is found.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates an enchant effect which buffs the target's ATK or DEF or SPD or MP or ALL
/// </summary>
public class EnchantFS : FriendshipSkillBase
{
    #region Private Fields
    /// <summary>
    /// Bitmask of ModifierTypeEnum flags, all applied together in one SetStatusOnTarget call.
    /// </summary>
    [BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum EnchantType;
    public float PercentageBoost;
    public float PercentGainPerLvl;
    public int TurnDuration;
    public bool MassCast;

    /// <summary>
    /// CastOnSelf forces a single-target cast onto the caster. CanCastOnSelf only lets a non-creep
    /// caster include itself in the random pool.
    /// </summary>
    public bool CastOnSelf = false;
    public bool CanCastOnSelf;

    public UnitEntitySSAuraAnimationEffect EnchantEffect;

    private UnityRandom _random;

    private bool _isActive;
    #endregion
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // Boost shown for a level: with 0.2 and 0.05 at skillLvl 3 it prints "30%", and a duration
        // of 1 uses "turn.".
        return "Strengthen "+(MassCast ? "all allies " : "an ally's ")+ ModifierTypeHelper.ToString(EnchantType)+ " by "+(PercentageBoost + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")+" for "+TurnDuration+(TurnDuration>1?" turns.":" turn.");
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
    }

    public override void Activate()
    {
        // Set before queuing, so IsActive is already true when Activate returns.
        _isActive = true;
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    private IEnumerator ActivateEnumerator()
    {
        // Targets come from the caster's own team, and the array may hold null slots.
        var targets = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
        UnitEntity enchantTarget = null;
        if (!MassCast)
        {
            if (CastOnSelf)
            {
                enchantTarget = _unitEntity;
            }
            else
            {
                var unitOnSelf = _unitEntity as CreepUnit;
                if (unitOnSelf)
                {
                    //main logic of enchant buff
                    var validTargets = new List<UnitEntity>();
                    // Once a boss is seen, earlier non-boss picks are dropped and only bosses are
                    // added. For example, [creepA, boss, creepB] leaves only the boss as a
                    // candidate.
                    bool hasBossUnit = false;
                    for (var i = 0; i < targets.Length; i++)
                    {
                        if (targets[i] == null) continue;
                        // Every ally here is treated as a CreepUnit.
                        CreepUnit friendlyCreep = targets[i] as CreepUnit;
                        if (friendlyCreep.IsBoss)
                        {
                            if (!hasBossUnit)
                            {
                                validTargets.Clear();
                            }
                            hasBossUnit = true;
                            validTargets.Add(friendlyCreep);
                        }
                        else
                        {
                            if (!hasBossUnit)
                            {
                                // For SPD, an ally qualifies only if at least one attack cooldown
                                // is above 1.
                                if (ModifierTypeHelper.Contains(EnchantType, new[] { ModifierTypeEnum.SPD }))
                                {
                                    //only enchant units that still have an attack on cooldown
                                    for (var j = 0; j < friendlyCreep.AttackSkillsCooldown.Length; j++)
                                    {
                                        if (friendlyCreep.AttackSkillsCooldown[j] > 1)
                                        {
                                            validTargets.Add(friendlyCreep);
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Allies whose only skill is an EnchantFS or a CrippleFS are
                                    // skipped for non-SPD buffs.
                                    if (friendlyCreep.FSSkills.Length == 1 && (friendlyCreep.FSSkills[0] as EnchantFS != null || friendlyCreep.FSSkills[0] as CrippleFS != null))
                                    {
                                        continue;
                                    }
                                    validTargets.Add(friendlyCreep);
                                }
                            }
                        }
                    }
                    if (validTargets.Count > 0)
                    {
                        // An empty candidate list leaves enchantTarget null, and then neither cast
                        // branch runs.
                        enchantTarget = validTargets[_random.Range(0, validTargets.Count)];
                    }
                }
                else
                {
                    //not enhanced for friend pets
                    var validTargets = new List<UnitEntity>(5);
                    // For a non-creep caster, any live ally qualifies; the caster itself qualifies
                    // only with CanCastOnSelf.
                    for (var i = 0; i < targets.Length; i++)
                    {
                        if (targets[i] == null) continue;
                        if (targets[i] == _unitEntity)
                        {
                            if (CanCastOnSelf) validTargets.Add(targets[i]);
                        }
                        else
                        {
                            validTargets.Add(targets[i]);
                        }
                    }
                    if (validTargets.Count > 0)
                    {
                        enchantTarget = validTargets[_random.Range(0, validTargets.Count)];
                    }
                }
            }
        }
        // A mass cast buffs every live ally, including the caster, and ignores the target chosen
        // above.
        if (MassCast)//Apply enchant to all allies
        {
            UnitEntitySSAuraAnimationEffect effect = ObjectPoolManager.InstantiateGO(EnchantEffect.gameObject).GetComponent<UnitEntitySSAuraAnimationEffect>();
            effect.CasterUnit = _unitEntity;
            effect.Activate();
            float timer = 0.0f;
            while (timer <= 0.5f)
            {
                yield return null;
                timer += Time.fixedDeltaTime;
            }
            effect.TransferToAllAllyTween();
            timer = 0;
            while (timer <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration*1.5f)
            {
                yield return null;
                timer += Time.fixedDeltaTime;
            }
            for (int i = 0; i < targets.Length; i++)
            {
                if (targets[i] == null) continue;
                // The value stays positive here, unlike the negated value in CrippleFS.
                ModifierTypeHelper.SetStatusOnTarget(targets[i], EnchantType, _unitEntity, this.name, PercentageBoost + PercentGainPerLvl * (_skillLvl - 1), TurnDuration);
            }
            timer = 0.0f;
            while (timer <= 0.5f)
            {
                yield return null;
                timer += Time.fixedDeltaTime;
            }
            if (effect!=null)
            effect.Deactivate();
        }
        else if(enchantTarget) //Transfer from this unit to target which may or may not be this unit and then apply effects
        {
            // This branch runs only with a chosen target, which may be the caster itself.
            UnitEntitySSAuraAnimationEffect effect = ObjectPoolManager.InstantiateGO(EnchantEffect.gameObject).GetComponent<UnitEntitySSAuraAnimationEffect>();
            effect.CasterUnit = _unitEntity;
            effect.Activate();
            float timer = 0.0f;
            while(timer <= 0.5f)
            {
                yield return null;
                timer += Time.fixedDeltaTime;
            }
            // The transfer, its wait and the activation sound happen only when the target is
            // another unit, so a self-cast plays no sound.
            if (enchantTarget != _unitEntity && enchantTarget != null)
            {
                effect.TransferToUnitTween(enchantTarget);
                if (ActivateSkillSfx != null) tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
                timer = 0;
                while (timer <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration*1.5f)
                {
                    yield return null;
                    timer += Time.fixedDeltaTime;
                }
            }

            ModifierTypeHelper.SetStatusOnTarget(enchantTarget, EnchantType, _unitEntity, this.name, PercentageBoost + PercentGainPerLvl * (_skillLvl - 1), TurnDuration);

            timer = 0.0f;
            while (timer <= 0.5f)
            {
                yield return null;
                timer += Time.fixedDeltaTime;
            }
            if (effect!=null)
            effect.Deactivate();
        }
        _isActive = false;
    }
    #endregion

}
