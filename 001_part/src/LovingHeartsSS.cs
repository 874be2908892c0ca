/*
 * While active, gives each wall bounce of the caster a level-scaled chance to drop a 'Heal'
 * deposit at the contact point, up to MaxHeartsSpawnable per activation. Activate resets the
 * counter, recreates the generator, subscribes to wall collisions and plays a hearts effect
 * parented to the unit; Deactivate unsubscribes.
 */
using UnityEngine;

public class LovingHeartsSS : SpecialSkillBase {

    public float BasePercentBonus;
    public float PercentGainPerLvl = 10;
    public int MaxHeartsSpawnable = 5;
    public LovingHeartsEffect LovingHeartsPrefab;

    /// <summary>
    /// Deposits created in the current activation; reset in Activate so each activation can spawn
    /// up to the maximum again.
    /// </summary>
    private int _count;
    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false) {
        return (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " chance of creating a 'Heal' item when rebounding off a wall.";
    }

    public override void Activate() {
        base.Activate();

        _count = 0;
        // Recreated from the same seed on every activation rather than once in Init.
        _random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        _unitEntity.CollidedWithWall += HandleCollisionWithWall;

        var go = ObjectPoolManager.InstantiateGO(LovingHeartsPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
        go.transform.parent = _unitEntity.transform;
        var effect = go.GetComponent<LovingHeartsEffect>();
        effect.Play();
    }

    public override void Deactivate() {
        _unitEntity.CollidedWithWall -= HandleCollisionWithWall;

        base.Deactivate();
    }

    private void HandleCollisionWithWall(Vector2 collisionPos) {
        // The counter is checked before rolling, so once the cap is reached no further rolls are
        // made; e.g. with chance 0.3 about three bounces in ten drop a heart.
        if (_count < MaxHeartsSpawnable && _random.Range(0f, 1f) < BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)) {
            _count++;
            SolvaraMonoSingleton<CoreGameManager>.Instance.CreateDeposit("Heal", collisionPos);
        }
    }
}
