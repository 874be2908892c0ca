using UnityEngine;

/// <summary>
/// Attack grows by a fixed amount after every ricochet past the first hit, and the bonus is removed
/// on deactivation.
/// </summary>
public class ChainDamageSS : SpecialSkillBase {
  public float BaseAtkPercentBonus;
  public float PercentGainPerLvl = 0.1f;

  private int _count;
  private int _addedAttack;

  public override string GetDescription(int skillLvl, bool creepVersion = false) {
    return "Attack increases by " + (BaseAtkPercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " after each enemy ricochet.";
  } // end GetDescription()

  public override void Activate() {
    base.Activate(); // Set as Active
    // The increment is computed once from ATK at activation so later gains do not compound.
    _addedAttack = Utility.FloatToInt(_unitEntity.UAtk * (BaseAtkPercentBonus + PercentGainPerLvl * (_skillLvl - 1)));
    _count = 0;

    // Listen for hits on targets
    _unitEntity.AfterStrikeHit += HandleCollisionWithEnemyUnit;
  } // end Activate()

  public override void Deactivate() {
    // reset the unit attack 
    _unitEntity.StatusControl.Parameters.AtkBonus -= _addedAttack * Mathf.Max(_count - 1, 0);

    // unregister to the event handler
    _unitEntity.AfterStrikeHit -= HandleCollisionWithEnemyUnit;

    base.Deactivate(); // Set as inactive
  } // end Deactivate()

  private void HandleCollisionWithEnemyUnit(DamageObject dmgObj) {
    // The first hit adds nothing; the bonus starts from the second.
    if (_count > 0) {
      _unitEntity.StatusControl.Parameters.AtkBonus += _addedAttack;
    }
    _count++;
  } // end HandleCollisionWithEnemyUnit()
} // end ChainDamageSS
