/*
 * Fires beam projectiles in an evenly spaced star or, in Direct mode, aimed at chosen enemies,
 * over one or more waves. Init creates a pool big enough for every shot of every wave. Activate
 * works out a busy time from the wave and hit settings and queues ActivateFixedUpdate. In Direct
 * mode that coroutine first builds a target list once. Then each wave spawns NumberOfShots beams
 * spaced round the circle, with the first beam turned toward that wave's target. Each beam is
 * given its damage, hit count, hit delay and ActivateOthersFS flag before its Init runs.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;

public class BeamFS : FriendshipSkillBase
{
    public float Radius = 40;
    public int NumberOfHitsPerShot = 3;
    public int NumberOfShots = 8;
    public int NumberOfWaves = 1;
    public float DelayBetweenHits = 0.05f;
    public float DelayBetweenWaves = 0.5f;
    public ModifierTypeEnum DamageModifier;
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public float AngleOffset;
    public float Length;
    public bool Direct;
    public float DelayBetweenShots;
    public bool ActivateOthersFS;
    public BeamProjectileEntity BeamSpritePrefab;

    private float _activeTillTime;

    /// <summary>
    /// Direct mode with one or two shots gets its own wording; every other case falls through to
    /// the generic text. The percentage shown is the per-hit share times the hit count, so 0.2 with
    /// 3 hits reads "60%".
    /// </summary>
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        if (Direct)
        {
            if (NumberOfShots == 1)
            {
                return "Aims " + NumberOfWaves + (NumberOfWaves > 1 ? " concentrated beams of light at random enemies" : " concentrated beam of light at a random enemy") + 
                    ", damaging all enemies in its path. Deals " + (((PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)) * NumberOfHitsPerShot)).ToString("#0.#%") + 
                    " of this unit's " + DamageModifier.ToString() + " in damage.";
            }
            else if (NumberOfShots == 2)
            {
                return "Fires an energy beam at a random enemy and its opposite direction " + NumberOfWaves + (NumberOfWaves > 1 ? " times" : " time") + 
                    ", damaging all enemies in its path. Each beam deals " + (((PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)) * NumberOfHitsPerShot)).ToString("#0.#%") + 
                    " of this unit's " + DamageModifier.ToString() + " in damage.";
            }
        }
        return "Emits " + NumberOfShots + " beams of energy " + NumberOfWaves + (NumberOfWaves > 1 ? " times" : " time") + ", searing everything in its path. Each beam deals " +
        (((PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)) * NumberOfHitsPerShot)).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " as damage.";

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
        // Example: 2 waves, a 0.5 s wave delay, 3 hits and a 0.05 s hit delay give 0.5 + 2×3×0.05
        // + 0.5 = 1.3 seconds. DelayBetweenShots is not part of this sum.
        _activeTillTime = Time.time + (NumberOfWaves - 1) * DelayBetweenWaves + 
            (NumberOfWaves) * NumberOfHitsPerShot * DelayBetweenHits + 0.5f;
        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateFixedUpdate());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        // One pooled beam per shot per wave, for example 8 shots × 2 waves = 16.
        ObjectPoolManager.CreatePool(BeamSpritePrefab.gameObject, NumberOfShots * NumberOfWaves);
    }

    private IEnumerator ActivateFixedUpdate()
    {
        // Beams are spread evenly over a full turn, so 8 shots are 45° apart.
        float angleIncrements = 360f / NumberOfShots; 

        List<TargetData> targets = new List<TargetData>();
        if (Direct)
        {
            // When Length is zero or less, there is a single target: the enemy with the lowest
            // ranking value, that is, the nearest one.
            if (Length <= 0)
            {
                targets.Add(new TargetData());
                float shortestDistance = float.PositiveInfinity;
                //Get closest target
                var unitsFromTeam = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
                for (int i = 0; i < unitsFromTeam.Length; ++i)
                {
                    if (unitsFromTeam[i] != null && unitsFromTeam[i].transform != null)
                    {
                        // A ranking value rather than a true distance: squared centre distance
                        // minus squared unit radius. It is cheap to compute and can be negative
                        // for a large, close unit.
                        float distance = (_unitEntity.transform.position - unitsFromTeam[i].transform.position).sqrMagnitude - (unitsFromTeam[i].Radius * unitsFromTeam[i].Radius);
                        if (distance < shortestDistance)
                        {
                            targets[0] = new TargetData { Unit = unitsFromTeam[i] };
                            shortestDistance = distance;
                        }
                    }
                }
            }
            else
            {
                // Length is squared once so that it compares on the same squared scale as the
                // ranking value.
                float lengthSqrd = Length * Length;
                //Get all targets
                var unitsFromTeam = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
                for (int i = 0; i < unitsFromTeam.Length; ++i)
                {
                    if (unitsFromTeam[i] != null && unitsFromTeam[i].transform != null)
                    {
                        float distance = (_unitEntity.transform.position - unitsFromTeam[i].transform.position).sqrMagnitude - (unitsFromTeam[i].Radius * unitsFromTeam[i].Radius);
                        if (distance < lengthSqrd)
                        {
                            targets.Add(new TargetData { Unit = unitsFromTeam[i], TargetDistance = distance });
                        }
                    }
                }

                //Sort farthest to closest
                if (targets.Count > 1)
                {
                    // Sorts by descending ranking value, so wave 0 aims at the farthest enemy
                    // within Length and later waves aim at closer ones.
                    targets.Sort((TargetData x, TargetData y) =>
                    {
                        return y.TargetDistance.CompareTo(x.TargetDistance);
                    });
                }
                else if (targets.Count == 0)//Set default
                {
                    // If nothing is in range, the first enemy slot is used. If that slot is null,
                    // the aim step later ends the coroutine.
                    targets.Add(new TargetData { Unit = unitsFromTeam[0] });
                }
            }
        }

        for (int waveNum = 0; waveNum < NumberOfWaves; ++waveNum)
        {
            float delay = 0;
            if (waveNum > 0)
            {
                while (delay <= DelayBetweenWaves)
                {
                    yield return null;
                    delay += Time.fixedDeltaTime;
                }
            }

            // Stops all remaining waves once the owner has been destroyed.
            if (_unitEntity == null)
                break;

            if (ActivateSkillSfx != null)
            {
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            }

            // Non-direct beams start at AngleOffset and step round the circle. In Direct mode the
            // first beam's aimed angle replaces that start, and the remaining beams are spaced
            // from it.
            float angle = AngleOffset;
            for (int currBulletNum = 0; currBulletNum < NumberOfShots; ++currBulletNum)
            {
                if (Direct && currBulletNum == 0)
                {
                    if (targets.Count <= 0)
                        yield break;

                    // Waves cycle through the targets in sorted order. With 3 targets and 5 waves
                    // the order is 0, 1, 2, 0, 1.
                    var targetIdx = waveNum % targets.Count;
                    // If the chosen unit has been destroyed since the list was built, the whole
                    // coroutine ends.
                    if (targets[targetIdx].Unit == null)
                        yield break;

                    Vector2 targetDir = targets[targetIdx].Unit.transform.position - _unitEntity.transform.position;
                    // Same signed-angle conversion as the aim step: unsigned angle from up,
                    // negated when the target is to the right.
                    angle = Vector2.Angle(targetDir, Vector2.up);
                    if (targetDir.x > 0)
                        angle *= -1f;
                }

                // The rotation about Z sets the beam's direction. The fields below are assigned
                // before Init, which receives the radius, damage type and Length.
                var instance = ObjectPoolManager.InstantiateGO(BeamSpritePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler(0, 0, angle));
                BeamProjectileEntity beam = instance.GetComponent<BeamProjectileEntity>();
                if (OnInitialiseFSProjectile != null)
                    OnInitialiseFSProjectile(beam);
                beam.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity);
                beam.NumberOfHits = NumberOfHitsPerShot;
                beam.DelayBetwHits = DelayBetweenHits;
                    beam.ActivateOthersFS = ActivateOthersFS;
                beam.Init(_unitEntity, Radius, DamageType.FS, Length);
                angle += angleIncrements;

                // An optional stagger between beams within a wave. It reuses the delay counter,
                // whose wait ends once the summed fixed steps exceed DelayBetweenShots.
                if (DelayBetweenShots > 0)
                {
                    delay = 0;
                    while (delay <= DelayBetweenShots)
                    {
                        yield return null;
                        delay += Time.fixedDeltaTime;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pairs a unit with its ranking value for the Length-limited sort. In nearest-target mode
    /// TargetDistance stays zero.
    /// </summary>
    private struct TargetData
    {
        public UnitEntity Unit;
        public float TargetDistance;
    }
}
