/*
 * For one player turn, makes the active player unit heal each distinct ally it collides with.
 * Activate blocks input, moves the aura onto the active unit and, after 1.5 tween durations,
 * attaches a power-boost effect. It also subscribes a collision handler and hooks Deactivate to
 * the end of the player turn. Deactivate removes both hooks and clears the record of healed
 * allies.
 */
using System.Collections.Generic;
using UnityEngine;

public class HealingStrikeSS : SpecialSkillBase {

    public float BasePercentHeal;
    public float PercentGainPerLvl;
    public PowerBoostEffect PowerBoostPrefab;

    private WanJiaQiu _skillActiveOnUnit;
    /// <summary>
    /// Holds allies already healed during this activation, so repeat bumps into the same ally heal
    /// nothing more; Deactivate empties it.
    /// </summary>
    private List<UnitEntity> _uniqueUnitsBumped = new List<UnitEntity>();

    public override string GetDescription(int skillLvl, bool creepVersion = false) {
        return "Active unit's strikes heal allies by " + (BasePercentHeal + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC for every unique ally it bumps into for 1 turn.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl) {
        base.Init(unitEntity, skillLvl);

        // Non-player casters only get an error log; the skill is still initialised.
        var entity = unitEntity as WanJiaQiu;
        if (entity == null) {
            Debug.LogError("HealingStrikeSS is User unit only skill");
            return;
        }
    }

    public override void Activate() {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        _auraEffect.TransferToUnitTween(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit);

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f, () => {
            //create power boost effect
            var go = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.transform.position, Quaternion.identity);
            var effect = go.GetComponent<PowerBoostEffect>();
            go.transform.parent = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.transform;
            effect.Play(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);

            //activate SS logic
            _skillActiveOnUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
            _skillActiveOnUnit.CollidedWithUserUnit += HandleCollisionWithUserUnit;
            // Deactivate is tied to the turn-end event, which gives the one-turn lifetime stated
            // in the description.
            SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd += Deactivate;

            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
        }));
    }

    public override void Deactivate() {
        _skillActiveOnUnit.CollidedWithUserUnit -= HandleCollisionWithUserUnit;
        SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd -= Deactivate;

        _uniqueUnitsBumped.Clear();

        base.Deactivate();
    }

    private void HandleCollisionWithUserUnit(UnitEntity unit, Vector2 pos) {
        // Null units and allies already in the list are ignored.
        if (unit == null || _uniqueUnitsBumped.Contains(unit)) return;

        // Heal is the caster's total REC times the level percentage, floored, e.g. TotRec 250 at
        // 0.15 gives 37.5, which floors to 37.
        int hpRestored = Mathf.FloorToInt(_unitEntity.TotRec * (BasePercentHeal + PercentGainPerLvl * (_skillLvl - 1)));
        unit.RecoverHealth(_unitEntity, this, hpRestored);

        _uniqueUnitsBumped.Add(unit);
    }
}
