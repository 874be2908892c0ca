/*
 * Each wave throws two glaives on curved paths from the owner toward one enemy, mirrored either
 * side of the aim line by AngleFromCenter. Init creates two pooled glaives per wave. Activate sets
 * a half-second busy window and queues ActivateCoroutine. When the coroutine first runs it
 * replaces that window with one based on the wave delays and Speed. Then, wave by wave, it picks a
 * target, plays the sound and spawns the pair.
 */
using System.Collections;
using UnityEngine;
using System;

public class BezierGlaivesFS : FriendshipSkillBase
{
    public float Scale = 1;
    public int NumberOfWaves = 1;
    public float DelayBetweenWaves = 0.5f;
    public float Speed;
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public float AngleFromCenter;
    public BezierWaveProjectileEntity BezierWaveSpritePrefab;
    
    private float _activeTillTime;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // Two glaives per wave, so 3 waves read "Shoots 6 glaives".
        return "Shoots " + NumberOfWaves * 2 + " glaives on curved trajectories each dealing " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") +
            " of this unit's ATK in damage to all enemies in their path.";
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
        _activeTillTime = Time.time + 0.5f;
        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        // Two pooled glaives per wave, matching the pair spawned each wave.
        ObjectPoolManager.CreatePool(BezierWaveSpritePrefab.gameObject, 2 * NumberOfWaves);
    }

    IEnumerator ActivateCoroutine()
	{
        // Replaces Activate's busy time once the coroutine starts, and Speed is added directly to
        // the time. For example, 3 waves with a 0.5 s delay and Speed 1 give 1 + 1 = 2 seconds.
        _activeTillTime = Time.time + (NumberOfWaves - 1) * DelayBetweenWaves + Speed;
        for (int waveNum = 0; waveNum < NumberOfWaves; ++waveNum)
        {
            if (waveNum > 0)
            {
                var delay = 0f;
                // Summed fixed steps must exceed DelayBetweenWaves before the next pair is thrown.
                while (delay <= DelayBetweenWaves)
                {
                    yield return null;
                    delay += Time.fixedDeltaTime;
                }
            }

            // Ends the remaining waves once the owner is gone.
            if (_unitEntity == null)
                break;

            //Target farthest target away
            UnitEntity[] targetUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
            UnitEntity target = null;
            UnitEntity bufferTarget = null;
            // Scanning starts at a random index with wrap-around. The first enemy found more than
            // 375 units away is taken at once; otherwise the farthest enemy seen is kept in
            // bufferTarget.
            int rand  = UnityRandom.Instance.Range(0, targetUnits.Length);
            for (int i = 0; i < targetUnits.Length; ++i)
            {
                int enumerationNum = (rand + i) % targetUnits.Length;
                if (targetUnits[enumerationNum] != null && targetUnits[enumerationNum].transform != null)
                {
                    // Example: enemies at 200 and 400 units give the 400 one straight away. With
                    // only 200 and 300, no early pick happens and the buffer ends up holding the
                    // 300 one.
                    if ((targetUnits[enumerationNum].transform.position - _unitEntity.transform.position).magnitude > 375)
                    {
                        target = targetUnits[enumerationNum];
                        break;
                    }
                    else if (bufferTarget == null || bufferTarget.transform == null ||
                        (targetUnits[enumerationNum].transform.position - _unitEntity.transform.position).magnitude > (bufferTarget.transform.position - _unitEntity.transform.position).magnitude)
                    {
                        bufferTarget = targetUnits[enumerationNum];
                    }
                }
            }
            // When nobody is beyond 375 units, the farthest valid enemy is used instead.
            if (target == null)
                target = bufferTarget;
            if (target == null)
                yield break;

            if (ActivateSkillSfx != null)
            {
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            }

            //Direction to fire bezier glaive
            Vector2 targetDir = target.transform.position - _unitEntity.transform.position;
            Vector3 targetDirNormalised = targetDir.normalized;
            // Signed angle from up, used for the sprite rotation, while targetDirNormalised gives
            // the travel direction.
            float angle = Vector2.Angle(targetDir, Vector2.up);
            if (targetDir.x > 0)
                angle *= -1f;

            //Main Glaive
            Vector2 facing = Quaternion.AngleAxis(AngleFromCenter, Vector3.forward) * targetDirNormalised;
            var instance = ObjectPoolManager.InstantiateGO(BezierWaveSpritePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler(0, 0, angle + AngleFromCenter));
            BezierWaveProjectileEntity bezierWave = instance.GetComponent<BezierWaveProjectileEntity>();
            if (OnInitialiseFSProjectile != null)
                OnInitialiseFSProjectile(bezierWave);
            bezierWave.Init(_unitEntity, target, facing, Speed, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, (PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1)), _unitEntity), Scale, AngleFromCenter, true);

            //Left Glaive
            facing = Quaternion.AngleAxis(-AngleFromCenter, Vector3.forward) * targetDirNormalised;
            instance = ObjectPoolManager.InstantiateGO(BezierWaveSpritePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler(0, 0, angle - AngleFromCenter));
            bezierWave = instance.GetComponent<BezierWaveProjectileEntity>();
            if (OnInitialiseFSProjectile != null)
                OnInitialiseFSProjectile(bezierWave);
            bezierWave.Init(_unitEntity, target, facing, Speed, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, (PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1)), _unitEntity), Scale, -AngleFromCenter, true);
        }
	}
}
