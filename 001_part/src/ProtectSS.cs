/*
 * Special skill that, for a number of turns that grows with skill level, sends damage aimed at a
 * team's units to the casting unit instead. Activate records the start turn, plays a power-boost
 * effect on the caster and hooks each unit of the team returned by GetOpposingTeamIdx. The hook
 * rewrites each damage object's target before the hit lands. A turn-change handler unhooks them
 * all once the duration has passed, and a per-unit handler unhooks a unit that leaves the game
 * early.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class ProtectSS : SpecialSkillBase
{
    public PowerBoostEffect PowerBoostPrefab;
    public int Duration = 1;
    public int DurationGain = 1;

    private int _turnActivated;
    private List<UnitEntity> affectedUnits;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // Duration 1 with gain 1 at level 3 gives 1 + 1 * 2 = 3 turns; HandleRemoveAllListeners
        // ends the effect with the same formula.
        return "Protect all allies for " + (Duration + DurationGain * (skillLvl - 1)) + " turns, taking all incoming damage in their place.";
    }

    public override void Activate()
    {
        // This is the start turn that HandleRemoveAllListeners counts elapsed turns from.
        _turnActivated = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;

        // The boost effect is parented to the caster so it follows the caster while it plays.
        GameObject effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
        PowerBoostEffect effect = effectGO.GetComponent<PowerBoostEffect>();

        effectGO.transform.parent = _unitEntity.transform;
        effect.Play(_unitEntity, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);

        UnitEntity[] unitArr = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
        affectedUnits = new List<UnitEntity>(unitArr.Length);

        for (int i = 0; i < unitArr.Length; ++i)
        {
            if (unitArr[i] != null)
            {
                unitArr[i].BeforeDamageTarget += HandleRedirectDamage;
                unitArr[i].OnRemoveFromGame += HandleRemoveListener;

                affectedUnits.Add(unitArr[i]);
            }
        }

        // This runs on every turn change and only unsubscribes itself once the duration has run
        // out.
        SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged += HandleRemoveAllListeners;              
    }

    private void HandleRedirectDamage(DamageObject dmgObj)
    {
        //destination and position of damageObj is now to player
        dmgObj.Target = _unitEntity;

        // The hit point moves to the spot on the caster's collider bounds nearest the attacker, so
        // the hit shows on the caster.
        Vector2 pos = (Vector2)dmgObj.Target.collider.ClosestPointOnBounds(dmgObj.Originator.transform.position);
        dmgObj.WorldPos = pos;
    }

    //remove all listeners when all stuff are removed
    private void HandleRemoveAllListeners()
    {
        // If the skill was activated on turn 5 with 3 turns, this passes on turn 8, because 8 - 5
        // >= 3.
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber - _turnActivated >= Duration + DurationGain * (_skillLvl - 1))
        {
            for (int index = 0; index < affectedUnits.Count; ++index)
            {
                if (affectedUnits[index] != null)
                {
                    affectedUnits[index].BeforeDamageTarget -= HandleRedirectDamage;
                }
            }
            affectedUnits.Clear();
            SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged -= HandleRemoveAllListeners;

            if (_auraEffect != null)
                _auraEffect.Deactivate();
        }
    }

    private void HandleRemoveListener(UnitEntity unit)
    {
        // This lets a unit that leaves the game mid-effect stop routing damage to the caster
        // before the turn-based cleanup runs.
        unit.BeforeDamageTarget -= HandleRedirectDamage;
        unit.OnRemoveFromGame -= HandleRemoveListener;
    }
}
