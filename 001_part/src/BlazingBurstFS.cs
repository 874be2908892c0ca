/*
 * Sets off a series of pooled explosions centred on the owner, and can also trigger the friend
 * skills of teammates inside the blast at each burst. Activate sets a busy time, queues
 * ActivateEnumerator and does the first teammate trigger at once; later triggers happen inside the
 * enumerator after each shot delay. For creep owners, Init also hooks turn changes so that a
 * warning indicator appears around the creep when this skill's cooldown entry is 1. It also hooks
 * the creep's removal so the indicator is cleaned up then.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;

public class BlazingBurstFS : FriendshipSkillBase
{
    public float Radius = 40;
    public int NumberOfHitsPerShot = 3;
    public int NumberOfShots = 8;
    public float DelayBetweenHits = 0.05f;
    public float DelayBetweenShots = 0.05f;
    public ModifierTypeEnum DamageModifier;
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public bool ActivateOtherFS;
    public LayerMask SphereCastLayer;
    public ExplosionEntity ExplosionPrefab;
    public int VisualIntensity = 1;
    public WarningIndicatorEntity WarningIndicatorPrefab;

    /// <summary>
    /// The warning indicator shown around a creep owner, created in HandleOnTurnChange and cleaned
    /// up after the bursts or on removal.
    /// </summary>
    private WarningIndicatorEntity curEntity;
    private float _activeTillTime;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Ignites the surrounding air in a small radius " + NumberOfShots + (NumberOfShots > 1 ? " times" : " time") + ", dealing " +
        (NumberOfHitsPerShot * (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of this unit's " + ModifierTypeHelper.ToString(DamageModifier) + " in damage to each enemy caught in the explosion." +
            (ActivateOtherFS ? " Teammates in the radius have their support skills triggered." : string.Empty);
    }
    
    public override bool IsActive
    {
        get
        {
            //Used for AI controller (do not activate until it's finished)
            return Time.time < _activeTillTime;
        }
    }

    public override void Activate()
    {
        base.Activate();
        // Example: 8 shots × 0.05 + 3 hits × 0.05 + 0.5 = 1.05 seconds.
        _activeTillTime = Time.time + (NumberOfShots) * DelayBetweenShots + NumberOfHitsPerShot * DelayBetweenHits + 0.5f;
        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
        ActivateFSWithinRadius();
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(ExplosionPrefab.gameObject, 10);
        // Player-owned instances return here without the turn and removal handlers.
        CreepUnit creepOwner = unitEntity as CreepUnit;
        if (creepOwner == null)
            return;

        creepOwner.OnRemoveFromGame += HandleOnDeath;
        CoreGameManager.Instance.OnTurnChanged += HandleOnTurnChange;
    }

    void OnDestroy()
    {
        // Unsubscribes from turn changes only while a manager reference still exists.
        if (CoreGameManager.Reference)
            CoreGameManager.Reference.OnTurnChanged -= HandleOnTurnChange;
    }

    void HandleOnTurnChange()
    {
        CreepUnit creepOwner = _unitEntity as CreepUnit;
        int fsIdx = -1;

        if (!creepOwner)
            return;

        // Finds this skill's slot by equality so that the matching cooldown entry can be read.
        for (int i = 0; i < creepOwner.FSSkills.Length; ++i)
        {
            if (creepOwner.FSSkills[i].Equals(this))
            {
                fsIdx = i;
                break;
            }
        }
        if (fsIdx < 0)
            return;

        // The indicator is shown only when this skill's cooldown entry is exactly 1; any other
        // value leaves things unchanged.
        if (creepOwner.AttackSkillsCooldown[fsIdx] != 1)
            return;

        if (curEntity == null && _unitEntity)
        {
            Vector3 pos = _unitEntity.transform.position;
            pos.z++;
            curEntity = Instantiate(WarningIndicatorPrefab, pos, Quaternion.identity) as WarningIndicatorEntity;
            // Example: the blast radius plus the creep's half-diagonal. Radius 40 with creep
            // radius 30 and half height 40 gives 40 + 50 = 90, and the sprite is sized to 2.11
            // times that on each axis.
            float dim = Radius + Mathf.Sqrt(creepOwner.Radius * creepOwner.Radius + creepOwner.HalfHeight * creepOwner.HalfHeight);
            curEntity.IndicatorSprite.dimensions = new Vector2(dim * 2.11f, dim * 2.11f);
            curEntity.MasksGO.SetActive(false);
            // Parented to the creep so the indicator moves with it.
            curEntity.transform.parent = creepOwner.transform;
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
        // The turn handler is removed here on removal as well as in OnDestroy.
        CoreGameManager.Instance.OnTurnChanged -= HandleOnTurnChange;
    }

    private IEnumerator ActivateEnumerator()
    {
        // The first burst fires at once. Each later burst first waits DelayBetweenShots and
        // re-triggers teammates, so together with Activate's call there is one trigger per burst.
        for (int n = 0; n < NumberOfShots; ++n)
        {
            if (n > 0)
            {
                float delay = 0;
                while (delay <= DelayBetweenShots)
                {
                    yield return null;
                    delay += Time.fixedDeltaTime;
                }
                ActivateFSWithinRadius();
            }

            if (_unitEntity == null)
                break;

            if (ActivateSkillSfx != null)
            {
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            }

            var instance = ObjectPoolManager.InstantiateGO(ExplosionPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
            var explosion = instance.GetComponent<ExplosionEntity>();
            if (OnInitialiseFSProjectile != null)
                OnInitialiseFSProjectile(explosion);
            explosion.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity);
            explosion.NumberOfHits = NumberOfHitsPerShot;
            explosion.DelayBetwHits = DelayBetweenHits;
            // The blast radius grows by the owner's size: a player unit adds its radius, and
            // otherwise the creep's half-diagonal is added, matching the indicator's size.
            float radius = Radius;
            WanJiaQiu playerUnit = _unitEntity as WanJiaQiu;
            if (playerUnit)
            {
                radius += playerUnit.Radius;
            }
            else
            {
                CreepUnit creepUnit = _unitEntity as CreepUnit;
                radius += Mathf.Sqrt(creepUnit.Radius * creepUnit.Radius + creepUnit.HalfHeight * creepUnit.HalfHeight);
            }
            explosion.Init(_unitEntity, radius, SphereCastLayer);
            explosion.VisualIntensity = VisualIntensity;
        }

        // Once all bursts are done, the creep's warning indicator is cleaned up.
        if (curEntity)
        {
            curEntity.CleanUp();
        }
    }

    /// <summary>
    /// Activates the other fs of other friendly units
    /// </summary>
    private void ActivateFSWithinRadius()
    {
        if (ActivateOtherFS)
        {
            float radius = Radius;
            WanJiaQiu playerUnit = _unitEntity as WanJiaQiu;
            if (playerUnit)
            {
                radius += playerUnit.Radius;
            }
            else
            {
                CreepUnit creepUnit = _unitEntity as CreepUnit;
                radius += Mathf.Sqrt(creepUnit.Radius * creepUnit.Radius + creepUnit.HalfHeight * creepUnit.HalfHeight);
            }
            // A sphere cast with zero distance acts as an overlap test around the owner, using the
            // same enlarged radius as the explosions.
            RaycastHit[] hits = Physics.SphereCastAll(_unitEntity.transform.position, radius, _unitEntity.transform.up, 0, SphereCastLayer);
            for (int i = 0; i < hits.Length; ++i)
            {
                WanJiaQiu hitPlayerUnit = CoreGameManager.Instance.GetColliderCastPlayerUnit(hits[i].collider);
                if (hitPlayerUnit == null)
                    continue;

                // Only player units on the owner's team are triggered, and the owner is passed as
                // the source.
                if (hitPlayerUnit.TeamIndex == _unitEntity.TeamIndex)
                {
                    hitPlayerUnit.ActivateFriendSkill(_unitEntity);
                }
            }
        }
    }
}
