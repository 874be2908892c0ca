/*
 * Spawns one cone projectile per wave and parents it to the caster, with per-hit damage taken from
 * a level-scaled share of attack. Activate sets the activity window and hands ActivateEnumerator
 * to the fixed-update controller, which advances it once per yield, and Init must run first to
 * build the pool. With AimAtNearest, each wave rotates toward the closest opposing unit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConeFS : FriendshipSkillBase
{
    public int NumberOfWaves = 1;
    public int NumberOfHitsPerShot = 8;
    public float DelayBetweenHits = 0.02f;
    public float DelayBetweenWaves = 0.2f;
    public float PercentageOfUnitAttack = 0f;
    public float PercentGainPerLvl = 0f;
    public float AngleOffset = 0;
    public bool AimAtNearest = false;
    public ConeProjectileEntity ConePrefab;
    public bool ActivateOthersFS = false;
    private float _activeTillTime = 0f;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // The hit count shown is waves times hits per wave, so 1 wave of 8 hits reads 8.
        return string.Format("Unleashes a conical breath of elemental fire that inflicts {0} rapid bouts of damage to enemies caught in the flames, each dealing {1} of this unit's ATK in damage."
            , NumberOfWaves * NumberOfHitsPerShot
            , (PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%"));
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

        // No padding is added here, so the defaults give 1 × 0.2 + 8 × 0.02 = 0.36 s.
        _activeTillTime = Time.time + ((NumberOfWaves * DelayBetweenWaves) + ((NumberOfHitsPerShot) * (DelayBetweenHits)));
        
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(ConePrefab.gameObject, NumberOfWaves, true);
    }

    IEnumerator ActivateEnumerator()
    {
        for (int waveNum = 0; waveNum < NumberOfWaves; waveNum++)
        {
            if (_unitEntity == null)
                break;

            if(AimAtNearest)
            {
                int opposingTeam = SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);

                UnitEntity[] targets = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(opposingTeam);

                // The nearest unit is found by squared distance with null slots skipped. If none
                // remains, no further waves fire.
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

                Vector2 dir = nearest.transform.position - _unitEntity.transform.position;
                // The result is written to the AngleOffset field, so it carries over to later
                // waves and later activations until it is overwritten. Vector2.Angle is unsigned,
                // so a target to the right has its angle negated: straight right gives 90 and then
                // -90.
                AngleOffset = Vector2.Angle(dir, Vector2.up);
                if (dir.x > 0)
                {
                    AngleOffset = -AngleOffset;
                }
            }

            if (ActivateSkillSfx != null)
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);

            GameObject go = ObjectPoolManager.InstantiateGO(ConePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler(0f, 0f, AngleOffset));
            ConeProjectileEntity cone = go.GetComponent<ConeProjectileEntity>();
            // Parenting makes the cone follow the caster while its hits play out.
            cone.transform.parent = _unitEntity.transform;
            // The percent is per hit, so a base of 0.5 with a gain of 0.1 at level 3 gives 0.7 of
            // attack.
            cone.PercentOfUnitAtk = PercentageOfUnitAttack + ((_skillLvl - 1) * PercentGainPerLvl);
            cone.NumberOfHits = NumberOfHitsPerShot;
            cone.DelayBetwHits = DelayBetweenHits;
            cone.ActivateOthersFS = ActivateOthersFS;
            cone.Init(_unitEntity);

            if (OnInitialiseFSProjectile != null)
                OnInitialiseFSProjectile((FriendshipSkillEntity)cone);


            // The gap also follows the last wave, so the enumerator runs past the final spawn by
            // about DelayBetweenWaves.
            if (DelayBetweenWaves > 0)   // Time between waves
            {
                float elapsed = 0f;
                while (elapsed <= DelayBetweenWaves)
                {
                    yield return null;
                    elapsed += Time.fixedDeltaTime;
                }
            }
        }
    }
}
