/*
 * Emits NumberOfTendrils pooled tendrils from the caster, one per wait interval. Each tendril is
 * aimed at the nearest enemy, found again for that tendril, with ±8° of jitter. Damage comes from
 * DamageModifier through ModifierTypeHelper. Init must run before Activate, because it creates the
 * pool and the seeded random source. IsActive covers the timed window, then scans the tracked
 * tendrils and clears the list once all are inactive.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TendrilFS : FriendshipSkillBase {

	public float PercentageOfUnitAttack = 1f;
	public float PercentGainPerLvl = 0.1f;
    public int NumberOfTendrils = 7;
    public float DelayBetweenTendrils = 0.1f;
    public int Length = 250;
    
    public TendrilEntity TendrilPrefab;
    public ModifierTypeEnum DamageModifier;
    public bool ActivateOthersFS;

    private List<TendrilEntity> _curTendrils = new List<TendrilEntity>();
    private UnityRandom _random;
    
	private bool _isActive;
    public override bool IsActive
    {
        get
        {
            // Reading this property can clear _curTendrils.
            if (Time.time < _activeTillTime)
            {
                return true;
            }
            // The loop either returns true on an active tendril or clears the list at the last
            // index, which ends it. For example, with 3 tendrils all inactive, the list is cleared
            // at index 2 and the getter returns false.
            while (_curTendrils.Count > 0)
            {
                for (int i = 0; i < _curTendrils.Count; i++)
                {
                    if (_curTendrils[i].gameObject.activeSelf)
                    {
                        return true;
                    }
                    if (i == _curTendrils.Count - 1)
                    {
                        _curTendrils.Clear();
                    }
                }
            }
            return false;
        }
    }
    public override float CreepNextAttackInSameTurnTimeDelay
    {
        get
        {
            return 0.7f + DelayBetweenTendrils * NumberOfTendrils;
        }
    }

    private float _activeTillTime;
    private TweenFlow _flow;

	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		return "Emits " + NumberOfTendrils.ToString() + " short tendrils of light from its body targeted at the nearest enemy, damaging all enemies hit for " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl -1)).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + ".";
	}

	public override void Activate ()
	{
		base.Activate();
		// The same window is reported by CreepNextAttackInSameTurnTimeDelay.
		_activeTillTime = Time.time + 0.7f + DelayBetweenTendrils * NumberOfTendrils;

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(TendrilPrefab.gameObject, NumberOfTendrils, false);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    }

    private IEnumerator ActivateEnumerator()
    {
        for (int i = 0; i < NumberOfTendrils; i++)
        {
            UnitEntity enemyTarget = null;
            float enemyTargetDistSqr = Mathf.Infinity;
            UnitEntity[] enemyUnits;

			enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
			for (int enemyIdx = 0; enemyIdx < enemyUnits.Length; enemyIdx++)
			{
				// Skips the entry when the caster or the enemy, or either one's transform, is
				// gone.
				if (_unitEntity == null || _unitEntity.transform == null || enemyUnits[enemyIdx] == null || enemyUnits[enemyIdx].transform == null)
					continue;

				float distSqr = (_unitEntity.transform.position - enemyUnits[enemyIdx].transform.position).sqrMagnitude;
				// As in the nearest-target search of the other skills, subtracting the squared
				// radius favours large enemies.
				distSqr -= enemyUnits[enemyIdx].Radius * enemyUnits[enemyIdx].Radius;
				if (distSqr < enemyTargetDistSqr)
				{
					enemyTarget = enemyUnits[enemyIdx];
					enemyTargetDistSqr = distSqr;
				}
			}

			// Ends the coroutine with no enemy left; tendrils already spawned stay tracked.
			if (enemyTarget == null || enemyTarget.transform == null)
            {
                yield break;
            }

            float angle = 0f;
			Vector2 targetDir = enemyTarget.transform.position - _unitEntity.transform.position;
			// The angle is measured from +y and negated for targets to the right, so rotating up
			// by it about z points at the target. A target straight to the right gives 90, then
			// −90, and rotating up by −90 points along +x.
			angle = Vector2.Angle(targetDir, Vector2.up);
			if (targetDir.x > 0f)
			{
				angle *= -1f;
			}

            if (ActivateSkillSfx != null)
            {
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            }

            Vector2 facing = Quaternion.AngleAxis(angle + _random.Range(-8f, 8f), Vector3.forward) * Vector3.up;
            GameObject go = ObjectPoolManager.InstantiateGO(TendrilPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
            // The sprite's rotation is random and separate from the aim: even tendrils get 0–90°,
            // odd ones 90–180°.
            go.transform.localEulerAngles = new Vector3(0f, 0f, i % 2 == 0 ? _random.Range(0f, 90f) : _random.Range(90f, 180f));
            TendrilEntity tendril = go.GetComponent<TendrilEntity>();

            if (OnInitialiseFSProjectile != null)
            {
                OnInitialiseFSProjectile(tendril);
            }

            tendril.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity);
            tendril.ActivateOthersFS = ActivateOthersFS;
            // The reach grows with the caster's radius.
            tendril.Init(_unitEntity, facing, Length + _unitEntity.Radius);

            _curTendrils.Add(tendril);
			// The wait also follows the last tendril, so the coroutine ends one interval after the
			// final spawn.
			float t = 0;
			while (t <= DelayBetweenTendrils)
			{
				yield return null;
				t += Time.fixedDeltaTime;
			}
        }
    }
}
