/*
 * Gives each hit this unit lands on a creep a chance to add one coin. It shows a coin-drop effect
 * and toasts at most once per turn.
 */
using UnityEngine;

// Prefix: PS => Passive Skill
public class SwiftHandsPS : PassiveSkillBase
{
    public float PercentageChance = 0.3f;
    public float ChanceGain = 0.06f;

    private UnityRandom _random;
    /// <summary>
    /// This counter is static and shared by all instances. Every Init resets it to 0, and the cap
    /// of 201 coins applies to all of them together.
    /// </summary>
    private static int _amtSoFar = 0;
    private int MaxAmt = 201;
    private int _toastOnTurn = -1;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return (PercentageChance + ChanceGain * (skillLvl - 1)).ToString("#0.#%") + " chance to cause enemy to drop a coin when attacking.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
        _amtSoFar = 0;
        unitEntity.AfterDamageTarget += (DamageObject obj) =>
        {
            CreepUnit creep = obj.Target as CreepUnit;
            // The coin needs a creep target, room under the cap and a roll below PercentageChance
            // + ChanceGain*(skillLvl-1). For example, 0.3 + 0.06*2 gives 0.42 at level 3.
            if (_amtSoFar < MaxAmt && creep != null && _random.Range(0.0f, 1.0f) < PercentageChance + ChanceGain * (skillLvl - 1))
            {
                CoreGameManager.Instance.AddCoins(1);
                _amtSoFar++;
                creep.DropCurrencyEffect(1, CurrencyDropEffect.CurrencyType.Coin);

                // _toastOnTurn keeps this from toasting more than once a turn per instance.
                if (_toastOnTurn != CoreGameManager.Instance.TurnNumber)
                {
                    _toastOnTurn = CoreGameManager.Instance.TurnNumber;
                    UIToastController.Instance.CreateTextToast(_unitEntity.transform.position, "SWIFT HANDS", 
                        SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
                }
            }
        };
    }
}
