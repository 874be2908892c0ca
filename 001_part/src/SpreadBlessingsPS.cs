/*
 * At each turn change this skill may copy one of its unit's own positive statuses onto a random
 * other teammate. The chance grows with skill level. Init seeds a per-unit random generator and
 * subscribes to turn changes and to the unit's removal. ActivationCoroutine collects candidate
 * statuses and picks a teammate, returning before any visuals if either is missing. It then plays
 * the aura transfer and adds a deep copy of one status to the target. HandleOnDeath removes both
 * subscriptions.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Prefix: PS => Passive Skill
public class SpreadBlessingsPS : PassiveSkillBase
{
    public float PercentChance;
    public float PercentGainPerLvl;

    public UnitEntitySSAuraAnimationEffect AuraEffect;

    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "At the start of every turn, this unit has a " + (PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " chance to spread a random positive status on itself to a random teammate.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        CoreGameManager.Instance.OnTurnChanged += HandleOnTurnChanged;
        unitEntity.OnRemoveFromGame += HandleOnDeath;
    }

    private void HandleOnTurnChanged()
    {
        // The chance is PercentChance + PercentGainPerLvl*(_skillLvl-1). For example, 0.2 + 0.05
        // gives 25% at level 2.
        if (_random.Range(0.0f, 1.0f) < PercentChance + PercentGainPerLvl * (_skillLvl - 1))
        {
            CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivationCoroutine());
        }
    }

    private IEnumerator ActivationCoroutine()
    {
        List<StatusData> positiveStatuses = new List<StatusData>();
        for (int i = _unitEntity.StatusControl.Statuses.Count - 1; i >= 0; --i)
        {
            // A candidate must be positive, named and not have Duration -1. Statuses with duration
            // -1 are never copied.
            if (_unitEntity.StatusControl.Statuses[i] != null &&
                _unitEntity.StatusControl.Statuses[i].Name != null &&
                _unitEntity.StatusControl.Statuses[i].BuffType == StatusData.BuffTypeEnum.Positive &&
                _unitEntity.StatusControl.Statuses[i].Duration != -1)
            {
                positiveStatuses.Add(_unitEntity.StatusControl.Statuses[i]);
            }
        }

        if (positiveStatuses.Count == 0)
        {
            yield break;
        }

        UnitEntity target = null;
        UnitEntity[] teamUnits = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);

        int randomIdx = _random.Range(0, teamUnits.Length);
        for (int i = 0; i < teamUnits.Length; ++i)
        {
            int unitIdx = (i + randomIdx) % teamUnits.Length;
            // Unlike the stat-boost skills, this scan skips the caster. The scan begins at a
            // random slot and wraps.
            if (target == null && teamUnits[unitIdx] != null && teamUnits[unitIdx] != _unitEntity)
            {
                target = teamUnits[unitIdx];
                break;
            }
        }

        if (target == null)
        {
            yield break;
        }

        // aura visual animation
        UnitEntitySSAuraAnimationEffect effect = ObjectPoolManager.InstantiateGO(AuraEffect.gameObject).GetComponent<UnitEntitySSAuraAnimationEffect>();
        effect.CasterUnit = _unitEntity;
        effect.Activate();
        float auraDelay = 0.0f;
        // Holds the aura on the caster for about 0.5 seconds, then waits 1.5 times the transfer
        // tween length.
        while (auraDelay <= 0.5f)
        {
            yield return null;
            auraDelay += Time.fixedDeltaTime;
        }

        effect.TransferToUnitTween(target);
        float timer = 0.0f;
        while (timer <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
        {
            yield return null;
            timer += Time.fixedDeltaTime;
        }
        effect.Deactivate();

        // deep copy
        JsonSerializerSettings settings = new JsonSerializerSettings();
        // TypeNameHandling.All writes the concrete status type into the JSON. The round trip
        // therefore rebuilds the same subclass with its own fields, not a bare StatusData.
        settings.TypeNameHandling = TypeNameHandling.All;
        StatusData status = positiveStatuses[_random.Range(0, positiveStatuses.Count)];
        StatusData newStatus = JsonConvert.DeserializeObject<StatusData>(JsonConvert.SerializeObject(status, Formatting.None, settings), settings);
        // The copy is renamed to this skill's name, so StatusControl tracks it under this skill
        // and not under the source.
        newStatus.Name = name;
        // Remaining is saved before Add and written back after it. The copy keeps the source's
        // remaining turns whatever Add sets.
        int remaining = newStatus.Remaining;
        target.StatusControl.Add(newStatus, _unitEntity);
        newStatus.Remaining = remaining;
    }

    private void HandleOnDeath(UnitEntity unit)
    {
        CoreGameManager.Instance.OnTurnChanged -= HandleOnTurnChanged;
        _unitEntity.OnRemoveFromGame -= HandleOnDeath;
    }
}
