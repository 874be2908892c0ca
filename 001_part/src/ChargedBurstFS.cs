/*
 * Detonates a series of explosions centred on the caster, and for creep casters shows one circular
 * warning a turn ahead. Init builds the explosion pool and, for a CreepUnit, hooks turn changes
 * and removal. HandleOnTurnChange creates the indicator in curEntity when this skill's cooldown
 * slot reads 1. ActivateEnumerator, which the fixed-update controller drives after Activate, fires
 * NumberOfShots explosions and then cleans up that indicator. HandleOnDeath removes the indicator
 * and the turn hook if the creep leaves play first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChargedBurstFS : FriendshipSkillBase
{
    public int NumberOfHitsPerShot = 3;
    public int NumberOfShots = 8;
    public float DelayBetweenHits = 0.05f;
    public float DelayBetweenShots = 0.05f;
    public float Radius = 40f;
    public ModifierTypeEnum DamageModifier;
    public float PercentageOfUnitAttack = 0f;
    public float PercentGainPerLvl = 0f;
    public bool ActivateOtherFS = false;
    public LayerMask SphereCastLayer;
    public ExplosionEntity ExplosionPrefab;
    public WarningIndicatorEntity WarningIndicatorPrefab;
    private WarningIndicatorEntity curEntity;
    private float _activeTillTime = 0f;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // The percent shown is the per-hit percentage times the hits per shot, and the text for
        // DamageModifier is filled in from ModifierTypeHelper.
        return string.Format("Ignites the surrounding air in a small radius {0} time{1}, dealing {2} of this unit's {3} in damage to each enemy caught in the explosion."
            , NumberOfShots, NumberOfShots > 1 ? "s" : ""
            , (NumberOfHitsPerShot * (PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl - 1)))).ToString("#0.#%")
            , ModifierTypeHelper.ToString(DamageModifier));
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
        // The defaults give 8 × 0.05 + 3 × 0.05 + 0.5 = 1.05 s of activity.
        _activeTillTime = Time.time + ((NumberOfShots * DelayBetweenShots) + ((NumberOfHitsPerShot) * (DelayBetweenHits))) + 0.5f;

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        ObjectPoolManager.CreatePool(ExplosionPrefab.gameObject, 10);

        CreepUnit cU = unitEntity as CreepUnit;
        if (cU == null)
            return;

        cU.OnRemoveFromGame += HandleOnDeath;

        SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged += HandleOnTurnChange;
    }

    void OnDestroy()
    {
        if (SolvaraMonoSingleton<CoreGameManager>.Reference)
        {
            SolvaraMonoSingleton<CoreGameManager>.Reference.OnTurnChanged -= HandleOnTurnChange;
        }
    }

    void HandleOnTurnChange()
    {
        CreepUnit cU = _unitEntity as CreepUnit;

        // need to check cd
        int fsIdx = -1;
        if (!cU)
            return;

        for (int i = 0; i < cU.FSSkills.Length; i++)
        {
            if (cU.FSSkills[i].Equals(this))
            {
                fsIdx = i;
                break;
            }
        }

        if (fsIdx < 0)
            return;

        if (cU.AttackSkillsCooldown[fsIdx] != 1)
            return;

        // Only one indicator exists at a time, so a curEntity that is still held blocks a new one.
        if (curEntity == null && _unitEntity)
        {
            Vector3 indicatorPos = _unitEntity.transform.position;
            indicatorPos.z++;

            curEntity = (WarningIndicatorEntity)Instantiate(WarningIndicatorPrefab, indicatorPos, Quaternion.identity);
            float diameter = Radius;
            if (cU != null)
            {
                // The reach adds the distance from the creep's centre to the corner of its radius
                // and half-height box. With Radius 40, a creep radius of 30 and a half height of
                // 40, √(900 + 1600) = 50 is added for a reach of 90, and the sprite is 90 × 2.11 ≈
                // 190 across.
                diameter += Mathf.Sqrt(cU.Radius * cU.Radius + cU.HalfHeight * cU.HalfHeight);
            }
            curEntity.IndicatorSprite.dimensions = new Vector2(diameter * 2.11f, diameter * 2.11f);
            curEntity.MasksGO.SetActive(false);
            curEntity.transform.parent = cU.transform;

            // run sequence charge then fire
            curEntity.Activate(0.2f, 0.35f);
        }
    }

    void HandleOnDeath(UnitEntity unit)
    {
        if (curEntity)
        {
            curEntity.transform.parent = null;
            curEntity.CleanUp();
        }

        SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged -= HandleOnTurnChange;
    }

    IEnumerator ActivateEnumerator()
    {
        CreepUnit creep = _unitEntity as CreepUnit;

        for (int i = 0; i < NumberOfShots; i++)
        {
            // Every explosion after the first waits until the elapsed fixed time exceeds
            // DelayBetweenShots, and no wait follows the last one.
            if (i > 0)
            {
                float elapsed = 0f;
                while (elapsed <= DelayBetweenShots)
                {
                    yield return null;
                    elapsed += Time.fixedDeltaTime;
                }
            }

            if (_unitEntity == null)
                break;

            if (ActivateSkillSfx != null)
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);

            GameObject go = ObjectPoolManager.InstantiateGO(ExplosionPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
            ExplosionEntity explosion = go.GetComponent<ExplosionEntity>();

            if (OnInitialiseFSProjectile != null)
                OnInitialiseFSProjectile((FriendshipSkillEntity)explosion);

            // Damage comes from ModifierTypeHelper using DamageModifier, the level-scaled
            // percentage and the caster, and it is computed again for each shot.
            explosion.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier, PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl - 1)), _unitEntity);
            explosion.NumberOfHits = NumberOfHitsPerShot;
            explosion.DelayBetwHits = DelayBetweenHits;

            // This is the same reach as the indicator uses, so the blast matches the warning; a
            // caster that is not a creep uses Radius alone.
            float diameter = Radius;
            if (creep != null)
            {
                diameter += Mathf.Sqrt(creep.Radius * creep.Radius + creep.HalfHeight * creep.HalfHeight);
            }

            explosion.Init(_unitEntity, diameter, SphereCastLayer);
        }

        // The indicator is cleaned up after the last explosion, or after an early stop when the
        // caster is gone.
        if (curEntity)
            curEntity.CleanUp();
    }
}
