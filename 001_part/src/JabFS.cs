/*
 * Fires a series of pooled jab entities at the nearest enemy from a fixed-update coroutine, one
 * per delay step. Each jab is placed and angled toward the target, and only jabs whose target lies
 * within reach carry a damage object. Creep owners get extra reach from their radius and keep
 * their first target; player units pick the nearest enemy again for every shot. After the last jab
 * the routine polls until all jabs are inactive and then clears _curSlashes, which works with the
 * time window to drive IsActive.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class JabFS : FriendshipSkillBase
{
    public int NumberOfShots = 7;
    public float DelayBetweenShots = .1f;
    public int Range = 250;
    public float PercentageOfUnitAttack = 1;
    public float PercentGainPerLvl = .1f;
    public float AdditionalCreepRadiusToRangeMult = 0.5f;
    static readonly float _rangeOffsetHalf = 0;
    private UnityRandom _random;
    bool _isActive;
    float _activeTillTime;
    TweenFlow _flow;
    public JabEntity StabSinglePrefab;
    List<JabEntity> _curSlashes = new List<JabEntity>();

	public override bool IsActive
	{
		get { return Time.time < _activeTillTime || _curSlashes.Count > 0; }
	}

	public override float CreepNextAttackInSameTurnTimeDelay {
		get {
			// Same span as the activity window set in Activate; e.g. 7 shots at 0.1 s give 0.7 +
			// 0.7 = 1.4 s.
			return 0.7f + DelayBetweenShots * NumberOfShots;
		}
	}

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Stabs " + NumberOfShots + " times at the nearest enemy for " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK.";
	}

	public override void Activate()
	{
		base.Activate();
		_activeTillTime = Time.time + 0.7f + DelayBetweenShots * NumberOfShots;
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		ObjectPoolManager.CreatePool(StabSinglePrefab.gameObject, NumberOfShots, false);
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
	}

	IEnumerator ActivateEnumerator()
	{
		UnitEntity enemyTarget = null;
		float enemyTargetDistSqr = Mathf.Infinity;
		UnitEntity[] enemyUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));

		int finalRange = Range;
		if (_unitEntity as CreepUnit != null)
		{
			// E.g. a creep of radius 40 with a multiplier of 0.5 reaches 250 + 20 = 270.
			finalRange += (int)(_unitEntity.Radius * AdditionalCreepRadiusToRangeMult);
		}

		for (int i = 0; i < NumberOfShots; ++i) {
			if (DelayBetweenShots > 0) {
				// The delay is waited before every shot, including the first.
				float t = 0; while (t <= DelayBetweenShots) { yield return null; t += Time.fixedDeltaTime; }
			}

			//units die while shots are being fired, so need to retarget
			if (i == 0 || _unitEntity as WanJiaQiu)
			{
				enemyTargetDistSqr = Mathf.Infinity;
				enemyUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
				for (int j = 0; j < enemyUnits.Length; ++j) {
					if (enemyUnits[j] != null) {
						// Nearness is the squared centre distance minus the squared radius, not
						// the edge distance; an enemy 100 away with radius 30 scores 10000 − 900 =
						// 9100.
						float distSqr = (_unitEntity.transform.position - enemyUnits[j].transform.position).sqrMagnitude - (enemyUnits[j].Radius * enemyUnits[j].Radius);
						if (distSqr < enemyTargetDistSqr) {
							enemyTarget = enemyUnits[j];
							enemyTargetDistSqr = distSqr;
						}
					}
				}
			}

			// no more targets
			if (enemyTarget == null) {
				// With no jab spawned there is nothing to wait for, so the routine ends; otherwise
				// it falls through to the wait loop.
				if (_curSlashes.Count == 0) {
					yield break;
				}
				break;
			}

			#region Calculate jab position
			Vector3 targetDir = (enemyTarget.transform.position - _unitEntity.transform.position);
			//we want to disregard z to make the test more accurte for elevated targets.
			targetDir.z = 0;
			float airDistance = targetDir.magnitude - (_unitEntity.Radius + enemyTarget.Radius);
			Vector3 spawnPos = _unitEntity.transform.position;
			// When the target is out of reach, the jab is placed on the line to the target at
			// finalRange plus the owner's radius from the owner's centre; within reach, it sits on
			// the target's near edge. At exactly finalRange neither branch runs, and the jab stays
			// at the owner's position.
			if (airDistance > finalRange)
			{
				//move spawnPos closer to range.

				float dist = finalRange + _unitEntity.Radius - _rangeOffsetHalf;

				spawnPos = targetDir.normalized * dist + _unitEntity.transform.position;
			}
			else if (airDistance < finalRange)
			{
				//even if spawnPos is in the air, we want to make sure that it will be close the push the target outside
				spawnPos = -targetDir.normalized * enemyTarget.Radius + enemyTarget.transform.position;
			}
			#endregion

			#region Calculate Jab angle
			// This is the unsigned angle from the −x axis, negated when the target is above; a
			// target straight up gives 90 and then −90, and a target straight to the right gives
			// 180.
			float angle = Vector2.Angle(targetDir, Vector2.right.normalized * -1);
			if (targetDir.y > 0)
			{
				angle = angle * -1;
			}

			//add varied angle
			angle += _random.Range(-15f, 15f);
			#endregion

			#region calculate variation in spawnPos
			//after calculating the angle variation, we also want to spawn the jab with some more variation

			Vector3 perturb = Vector3.zero;

			if (enemyTarget != null)
			{
				//targets are limited to 15 units max
				float radiusVariationLimit = Mathf.Min(enemyTarget.Radius / 2, 15f);
				perturb = new Vector3(_random.Range(-radiusVariationLimit, radiusVariationLimit), _random.Range(-radiusVariationLimit, radiusVariationLimit), 0);
			}
			#endregion


			tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);

			GameObject go = ObjectPoolManager.InstantiateGO(StabSinglePrefab.gameObject, spawnPos + perturb, Quaternion.identity);

			go.transform.localEulerAngles = new Vector3(0, 0, angle);
			JabEntity jabEntity = go.GetComponent<JabEntity>();
			if (OnInitialiseFSProjectile != null)
				OnInitialiseFSProjectile.Invoke(jabEntity);
			DamageObject dmgObj = null;

			#region instantiate damage
			// A damage object is made only within reach; otherwise Init receives null.
			if (airDistance < finalRange)
			{
				dmgObj = _unitEntity.CreateDamageObj(enemyTarget, spawnPos,
				(PercentageOfUnitAttack + PercentGainPerLvl* (_skillLvl - 1)), DamageType.FS);
			}
			#endregion

			#region Calculate tween amount
			// Tween length: overlapping units use the owner's radius; within reach it is the gap
			// plus the radius (gap 100, radius 20 → 120); beyond reach it is finalRange plus the
			// radius.
			if (airDistance < 0)
			{
				jabEntity.TweenAmount = _unitEntity.Radius;
			}
			else if (airDistance < finalRange)
			{
				jabEntity.TweenAmount = airDistance + _unitEntity.Radius;
			}
			else
			{
				jabEntity.TweenAmount = finalRange + _unitEntity.Radius;
			}
			#endregion

			jabEntity.Init(_unitEntity, dmgObj);

			_curSlashes.Add(jabEntity);
		}
		bool hasActiveEntities = true;
		while (hasActiveEntities) {
			for (int i = 0; i < _curSlashes.Count; ++i) {
				if (_curSlashes[i].gameObject.activeSelf) {
					hasActiveEntities = true;
					break;
				}
				else if (i == _curSlashes.Count - 1) {
					hasActiveEntities = false;
				}
			}
			yield return null;
		}

		_curSlashes.Clear();
	}
}
