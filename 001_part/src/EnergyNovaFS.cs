/*
 * Releases a damaging wave around the caster. Activate spawns a pooled WaveProjectileEntity at the
 * caster and lets the callback initialise it. It then sets the hit count and delay and passes the
 * ATK fraction to Init. IsActive depends only on time and stays true for one second after each
 * activation, whatever the wave itself does.
 */
using UnityEngine;

/// <summary>
/// Releases a wave of energy which damages surrounding enemies.
/// </summary>
public class EnergyNovaFS : FriendshipSkillBase
{
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public WaveProjectileEntity WaveProjectilePrefab;
    public int NumberOfHits;
    public float DelayBetweenHits = 0.05f;
    private GameObject waveGO;
    private float _activeTillTime;

    #region Implementation of FriendshipSkillBase
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // Fraction at skillLvl 3 with 0.5 and 0.1 per level is 0.5 + 0.1 * 2 = 0.7, printed as
        // "70%".
        return "Releases a wave of energy which deals " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK in damage to surrounding enemies."; 
    }

    public override bool IsActive
    {
        get
        {
            return Time.time < _activeTillTime;
        }
    }

    public override void Activate()
    {
        base.Activate();
        // The fixed one-second window is what IsActive compares against.
        _activeTillTime = Time.time + 1;
        if (ActivateSkillSfx != null) tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
        waveGO = ObjectPoolManager.InstantiateGO(WaveProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
        WaveProjectileEntity wp = waveGO.GetComponent<WaveProjectileEntity>();
        // The callback runs before NumOfHits and DelayBetwHits are assigned, so these two fields
        // replace any values it set.
        if (OnInitialiseFSProjectile != null) OnInitialiseFSProjectile(wp);
        wp.NumOfHits = NumberOfHits;
        wp.DelayBetwHits = DelayBetweenHits;
        // A null colour is passed here, while DeathNovaFS passes the element colour.
        wp.Init(_unitEntity, 28f, 1f, false, null, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1));
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        // Five waves are pooled, so several activations can overlap.
        ObjectPoolManager.CreatePool(WaveProjectilePrefab.gameObject, 5);
    }
    #endregion
}
