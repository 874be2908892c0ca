/*
 * Lobs one or more catapult projectiles from the caster at the closest opposing unit, and the
 * splash radius and damage grow with that unit's distance. Activate opens a time window and hands
 * ActivateEnumerator to the fixed-update controller, which advances it once per fixed step. Each
 * shot takes a CatapultEntity from the pool that Init creates and records it in _curEntities.
 * IsActive stays true while the window is open or while any recorded projectile's GameObject is
 * still active.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class CatapultFS : FriendshipSkillBase
{
    public int NumberOfShots = 1;
    public float DelayBetweenShots = 0.7f;
    public float MinRadius = 65f;
    public float MaxRadius = 250f;
    public float MinDamageMultiplier = 1f;
    public float MaxDamageMultiplier = 2f;
    public float MinRadiusRange = 100f;
    public float MaxRadiusRange = 350f;
    public float PercentageOfUnitAttack = 0f;
    public float PercentGainPerLvl = 0f;
    public CatapultEntity CatapultPrefab;

    private float _activeTillTime = 0f;
    private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // The percent uses the format #0.#%, so a base of 1.0 with a gain of 0.1 at level 3 gives
        // 1.2 and shows as 120%.
        return string.Format("Lob {0}{1} at the nearest enemy, dealing {2} of ATK as damage. Damage and area increases with distance travelled."
                             , NumberOfShots, NumberOfShots > 1 ? " projectiles" : " projectile"
                             , (PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%"));
    }

    public override bool IsActive
    {
        get
        {
            if (Time.time < _activeTillTime)
                return true;
            
            for(int i = 0; i < _curEntities.Count; i++)
            {
                if(_curEntities[i].gameObject.activeSelf)
                    return true;
            }

            // This is reached only when no recorded projectile is active, so the list is reset
            // once the activation has fully ended.
            _curEntities.Clear();
            return false;
        }
    }

    public override void Activate()
    {
        base.Activate();
        // The window covers every shot delay plus half a second of padding, so one shot at 0.7 s
        // gives Time.time + 1.2.
        _activeTillTime = Time.time + ((NumberOfShots * DelayBetweenShots) + 0.5f);

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(CatapultPrefab.gameObject, 2);
    }

    IEnumerator ActivateEnumerator()
    {
        int opposingTeam = SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);

        UnitEntity[] targets = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(opposingTeam);

        // The linear scan keeps the unit with the smallest squared distance, which avoids a square
        // root. Null slots are skipped, and a tie keeps the earlier unit because the comparison is
        // strict.
        UnitEntity nearest = null;
        float lastNearestSqrMagnitude = float.MaxValue;
        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i] == null)
                continue;

            float curSqrMagnitude = (targets[i].transform.position - _unitEntity.transform.position).sqrMagnitude;

            if (curSqrMagnitude < lastNearestSqrMagnitude)
            {
                nearest = targets[i];
                lastNearestSqrMagnitude = curSqrMagnitude;
            }
        }

        if (nearest == null)
            yield break;

        float minRangeSqr = (MinRadiusRange * MinRadiusRange)+(_unitEntity.Radius * _unitEntity.Radius);
        float maxRangeSqr = (MaxRadiusRange * MaxRadiusRange)+(_unitEntity.Radius * _unitEntity.Radius);
        // Lerp clamps its factor to 0..1. With MinRadiusRange 100, MaxRadiusRange 350 and a caster
        // radius of 0, minRangeSqr is 10000 and maxRangeSqr is 122500. A target 250 away (62500)
        // gives (62500 - 10000) / 122500 ≈ 0.43, so the radius is about 65 + 0.43 × 185 ≈ 144. A
        // target nearer than 100 gives a negative factor and the minimum radius.
        float radius = Mathf.Lerp(MinRadius, MaxRadius, (lastNearestSqrMagnitude - minRangeSqr) / maxRangeSqr);
        // Damage is the level-scaled attack percentage times a multiplier lerped by the same
        // factor, so the 0.43 example gives about 1.43 times the percentage.
        float damage = (PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl - 1))) * Mathf.Lerp(MinDamageMultiplier, MaxDamageMultiplier, (lastNearestSqrMagnitude - minRangeSqr) / maxRangeSqr);

        for (int bulletNum = 0; bulletNum < NumberOfShots; bulletNum++)
        {
            if (!_unitEntity)
                yield break;

            // For a WanJiaQiu caster, every shot after the first picks the nearest target again
            // from the caster's current position and recomputes radius and damage. The targets
            // array is still the snapshot taken before the first shot. Other casters reuse the
            // first target and values for every shot.
            if( bulletNum > 0 && _unitEntity as WanJiaQiu != null)
            {
                nearest = null;
                lastNearestSqrMagnitude = float.MaxValue;
                for (int i = 0; i < targets.Length; i++)
                {
                    if (targets[i] == null)
                        continue;

                    float curSqrMagnitude = (targets[i].transform.position - _unitEntity.transform.position).sqrMagnitude;

                    if (curSqrMagnitude < lastNearestSqrMagnitude)
                    {
                        nearest = targets[i];
                        lastNearestSqrMagnitude = curSqrMagnitude;
                    }
                }

                if (nearest == null)
                    yield break;

                minRangeSqr = (MinRadiusRange * MinRadiusRange) + (_unitEntity.Radius * _unitEntity.Radius);
                maxRangeSqr = (MaxRadiusRange * MaxRadiusRange) + (_unitEntity.Radius * _unitEntity.Radius);
                radius = Mathf.Lerp(MinRadius, MaxRadius, (lastNearestSqrMagnitude - minRangeSqr) / maxRangeSqr);
                damage = (PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl - 1))) * Mathf.Lerp(MinDamageMultiplier, MaxDamageMultiplier, (lastNearestSqrMagnitude - minRangeSqr) / maxRangeSqr);
            }

            if (nearest == null)
                yield break;

            GameObject go = ObjectPoolManager.InstantiateGO(CatapultPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
            CatapultEntity catapult = go.GetComponent<CatapultEntity>();
            catapult.Init(_unitEntity, nearest.transform.position, damage, radius, MinRadius);

            if (ActivateSkillSfx != null)
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);

            if (OnInitialiseFSProjectile != null)
                OnInitialiseFSProjectile((FriendshipSkillEntity)catapult);

            // The projectile is recorded so that IsActive stays true until its GameObject is
            // deactivated.
            _curEntities.Add(catapult);

            // Each yield counts as one fixed step, and the loop exits only once elapsed exceeds
            // the delay, so the wait runs slightly past it. The wait also follows the last shot.
            if (DelayBetweenShots > 0)   // Time between shots
            {
                float elapsed = 0f;
                while (elapsed <= DelayBetweenShots)
                {
                    yield return null;
                    elapsed += Time.fixedDeltaTime;
                }
            }


        }

        
    }
}
