/*
 * Throws homing glaives at opposing units, one per wave. Activate sets a half-second active window
 * and schedules a coroutine that widens that window to cover all waves. For each wave the
 * coroutine waits DelayBetweenWaves, picks a target and spawns a pooled projectile angled off the
 * target line, alternating sides. IsActive depends only on that time window, not on the
 * projectiles themselves.
 */
using System.Collections;
using UnityEngine;

public class ReturningGlaivesFS : FriendshipSkillBase
{
    public float Speed;
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public float AngleFromCenter;
    public ReturningBezierWaveProjectileEntity ReturningBezierWaveSpritePrefab;

    public float Scale = 1f;
    public int NumberOfWaves = 1;
    public float DelayBetweenWaves = 0.5f;

    float _activeTillTime;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Shoots " + NumberOfWaves + " glaives which home to random enemies and return, each dealing " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK in damage to all enemies in their path.";
    }

    public override bool IsActive
    {
        get
        {
            return (Time.time < _activeTillTime);
        }
    }

    public override void Activate()
    {
        base.Activate();
        _activeTillTime = Time.time + 0.5f;
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        // The pool is sized to one object per wave.
        ObjectPoolManager.CreatePool(ReturningBezierWaveSpritePrefab.gameObject, NumberOfWaves);
    }

    IEnumerator ActivateCoroutine()
    {
        // Example: 3 waves, DelayBetweenWaves 0.5 and Speed 1 give 1.0 + 2 = 3 seconds from when
        // the coroutine starts. This replaces the 0.5 seconds set by Activate.
        _activeTillTime = Time.time + ((NumberOfWaves - 1) * DelayBetweenWaves) + (Speed*2);
        for (int waveNum = 0; waveNum < NumberOfWaves; waveNum++)
        {
            if (waveNum > 0)
            {
                float t = 0f;
                while (t <= DelayBetweenWaves)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }

            // A missing caster stops further waves; glaives already thrown are left as they are.
            if(_unitEntity == null)
            {
                break;
            }
            
            //need to get who to target first
            //get from which team
            UnitEntity[] _targetUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
            //choose the first one that is furthest from unit entity
            UnitEntity target = null;
            UnitEntity bufferTarget = null;
            // Scans from a random index, wrapping around, and takes the first unit more than 375
            // away at once. Otherwise the farthest unit seen becomes the fallback; for example,
            // units at 200 and 300 give the one at 300.
            int randOffs = UnityRandom.Instance.Range(0, _targetUnits.Length);
            for (int i = 0; i < _targetUnits.Length; i++)
            {
                int curEnumeration = (randOffs + i) % _targetUnits.Length;
                if (_targetUnits[curEnumeration] != null && _targetUnits[curEnumeration].transform != null)
                {
                    if((_targetUnits[curEnumeration].transform.position - this._unitEntity.transform.position).magnitude > 375f)
                    {
                        target = _targetUnits[curEnumeration];
                        break;
                    }
                    if(bufferTarget == null || bufferTarget.transform == null || (_targetUnits[curEnumeration].transform.position - this._unitEntity.transform.position).magnitude > (bufferTarget.transform.position - this._unitEntity.transform.position).magnitude)
                    {
                        bufferTarget = _targetUnits[curEnumeration];
                    }
                }
            }

            if(target == null || target.transform == null)
            {
                target = bufferTarget;
            }

            //Someone could pass so that both target units would return null
            if (target == null || target.transform == null)
            {
                // Ending here drops any remaining waves, while the time window set above still
                // runs out on its own.
                yield break;
            }

            if (ActivateSkillSfx != null)
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);

            Vector2 targetDir = target.transform.position - _unitEntity.transform.position;
            Vector3 targetDirNormalised = targetDir.normalized;
            // Same signed-angle rule as elsewhere: the unsigned angle from up, negated for targets
            // to the right, acts as a z rotation toward the target.
            float angle = Vector2.Angle(targetDir, Vector2.up);
            if (targetDir.x > 0)
            {
                angle *= -1;
            }

            // Even waves turn by +AngleFromCenter and odd waves by the negative, so consecutive
            // glaives leave on opposite sides. The same signed value goes to the spawn rotation
            // and to Init.
            Vector2 facing = (Vector2)(Quaternion.AngleAxis(waveNum%2 == 0 ? AngleFromCenter : -AngleFromCenter, Vector3.forward) * (targetDirNormalised));
            
            GameObject go = ObjectPoolManager.InstantiateGO(ReturningBezierWaveSpritePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler(0, 0, angle + (waveNum % 2 == 0 ? AngleFromCenter : -AngleFromCenter)));
            ReturningBezierWaveProjectileEntity bezierWave = go.GetComponent<ReturningBezierWaveProjectileEntity>();

            // The hook is called before Init here.
            if (OnInitialiseFSProjectile != null)
            {
                OnInitialiseFSProjectile(bezierWave);
            }
            bezierWave.Init(_unitEntity, target, facing, Speed, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity), Scale, (waveNum % 2 == 0 ? AngleFromCenter : -AngleFromCenter), true);
        }
    }
}
