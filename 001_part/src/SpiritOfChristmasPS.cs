/*
 * At each turn change this skill may raise one random stat of a random teammate for a few turns.
 * The chance grows with skill level. Init sets up a snow-effect pool and a random generator seeded
 * from the unit index plus the game seed. It then subscribes to turn changes and to the unit's
 * removal. A successful roll sets _isActive and queues ActivationCoroutine. That coroutine plays
 * the aura transfer, spawns snow over the target, applies the status and clears _isActive.
 * HandleOnDeath removes both subscriptions.
 */
using System.Collections;
using UnityEngine;

// Prefix: PS => Passive Skill
public class SpiritOfChristmasPS : PassiveSkillBase
{
    public float PercentChance;
    public float PercentGainPerLvl;
    public float PercentStatBoost;
    public int Duration;

    public UnitEntitySSAuraAnimationEffect AuraEffect;
    public ParticleAnimationEffect SnowEffect;

    private UnityRandom _random;
    private bool _isActive = false;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // The chance is PercentChance plus PercentGainPerLvl for each level above 1. For example,
        // 0.1 + 0.02*2 gives 12% at level 3.
        return "At the start of every turn, this unit has a " + (PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") +
            " chance to boost a random stat of one random teammate by " + PercentStatBoost.ToString("#0.#%") +
            " for " + Duration + " turns.";
    }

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
        ObjectPoolManager.CreatePool(SnowEffect.gameObject, 1, true);
        // Seeding from UnitIdx plus the setup seed gives each unit its own sequence that repeats
        // for the same seed.
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        CoreGameManager.Instance.OnTurnChanged += HandleOnTurnChanged;
        unitEntity.OnRemoveFromGame += HandleOnDeath;
    }

    private void HandleOnTurnChanged()
    {
        // This uses the same level formula as GetDescription, but reads _skillLvl.
        if (_random.Range(0.0f, 1.0f) < PercentChance + PercentGainPerLvl * (_skillLvl - 1))
        {
            // IsActive stays true from the roll until the coroutine finishes.
            _isActive = true;
            CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivationCoroutine());
        }
    }

    private IEnumerator ActivationCoroutine()
    {
        UnitEntity target = null;
        UnitEntity[] teamUnits = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);

        // The scan starts at a random slot and wraps with modulo, so the first non-null unit after
        // that slot is chosen. The caster itself can be chosen.
        int randomIdx = _random.Range(0, teamUnits.Length);
        for (int i = 0; i < teamUnits.Length; ++i)
        {
            int unitIdx = (i + randomIdx) % teamUnits.Length;
            if (target == null && teamUnits[unitIdx] != null)
            {
                target = teamUnits[unitIdx];
                break;
            }
        }

        // aura visual animation
        UnitEntitySSAuraAnimationEffect effect = ObjectPoolManager.InstantiateGO(AuraEffect.gameObject).GetComponent<UnitEntitySSAuraAnimationEffect>();
        effect.CasterUnit = _unitEntity;
        effect.Activate();
        float auraDelay = 0.0f;
        // Lets the aura play for about 0.5 seconds on the caster before it moves to the target.
        while (auraDelay <= 0.5f)
        {
            yield return null;
            auraDelay += Time.fixedDeltaTime;
        }

        effect.TransferToUnitTween(target);
        float timer = 0.0f;
        // Waits 1.5 times the transfer tween length, in fixed steps, before the aura is turned
        // off.
        while (timer <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
        {
            yield return null;
            timer += Time.fixedDeltaTime;
        }

        if (effect != null)
        {
            effect.Deactivate();
        }

        // With no target, only the flag is cleared and no snow or status is applied.
        if (target == null)
        {
            _isActive = false;
            yield break;
        }

        // The snow spawns 110 units above the top of the target's sprite.
        GameObject go = ObjectPoolManager.InstantiateGO(SnowEffect.gameObject, target.transform.position + new Vector3(0.0f, target.Sprite.bounds.extents.y + 110.0f, 0.0f), Quaternion.identity);
        ParticleAnimationEffect snow = go.GetComponent<ParticleAnimationEffect>();
        // Fades in over 0.3 seconds. The next call fades it to 0.3 alpha after a 1.2-second delay.
        SolvaraGoKit.TweenTk2dInstancesAlphaRecursively(snow.gameObject, 0.3f, 0.0f, 1.0f, null, 0.0f);
        SolvaraGoKit.TweenTk2dInstancesAlphaRecursively(snow.gameObject, 0.3f, 1.0f, 0.3f, null, 1.2f);
        snow.Activate();

        // Results 0–3 pick ATK, DEF, SPD or REC. Any other value falls back to ATK.
        switch (_random.Range(0, 4))
        {
            case 0:
                ModifierTypeHelper.SetStatusOnTarget(target, ModifierTypeEnum.ATK, _unitEntity, name, PercentStatBoost, Duration);
                break;
            case 1:
                ModifierTypeHelper.SetStatusOnTarget(target, ModifierTypeEnum.DEF, _unitEntity, name, PercentStatBoost, Duration);
                break;
            case 2:
                ModifierTypeHelper.SetStatusOnTarget(target, ModifierTypeEnum.SPD, _unitEntity, name, PercentStatBoost, Duration);
                break;
            case 3:
                ModifierTypeHelper.SetStatusOnTarget(target, ModifierTypeEnum.REC, _unitEntity, name, PercentStatBoost, Duration);
                break;
            default:
                ModifierTypeHelper.SetStatusOnTarget(target, ModifierTypeEnum.ATK, _unitEntity, name, PercentStatBoost, Duration);
                break;
        }

        _isActive = false;
    }

    private void HandleOnDeath(UnitEntity unit)
    {
        // Both handlers are removed so a removed unit no longer rolls on later turns.
        CoreGameManager.Instance.OnTurnChanged -= HandleOnTurnChanged;
        _unitEntity.OnRemoveFromGame -= HandleOnDeath;
    }
}
