/*
 * Casts a multi-hit drain. A particle burst tinted by the caster's element plays first. Then each
 * of NumberOfTimesToHit strikes picks a random living enemy, deals skill damage at a jittered
 * point on it and launches a homing orb from there toward the caster. Each orb carries its
 * strike's heal in DirectDamageIncrease, and HandleOnCollision turns that into HP when the orb
 * reaches the caster. Init must run first to build the pools and the seeded random source, and
 * user input stays off from the start of the coroutine until the cast ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class SoulHarvestSS : SpecialSkillBase
{
	public float BasePercentage;
	public float BasePercentageLifesteal;
	public float PercentGainPerLvl = 10;
	public float LifestealPercentGainPerLvl;
	public ParticleSystem HarvestPS;
	public HomingProjectileEntity HomingEntity;
	public int NumberOfTimesToHit = 7;

	/// <summary>
	/// Seeded from the unit index plus the match's random seed, not taken from a shared instance.
	/// </summary>
	UnityRandom _random;
	/// <summary>
	/// Orbs launched by the current activation. The list is rebuilt on each cast and read by
	/// HandleOnCollision to find the orb whose handler it removes.
	/// </summary>
	List<HomingProjectileEntity> _curHomingEntities;
	GameObject _hitPrefab;

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		ObjectPoolManager.CreatePool(HarvestPS.gameObject, 1);
		// One homing orb per strike, so the pool is sized to NumberOfTimesToHit.
		ObjectPoolManager.CreatePool(HomingEntity.gameObject, NumberOfTimesToHit);

		_random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

		_hitPrefab = Resources.Load("hitFx/" + _unitEntity.AssignedUnitData.HitEffect) as GameObject;
		if(_hitPrefab != null)
		{
			// Hit effect pools are created only when the effect prefab loads; Activate only
			// instantiates it when it has loaded.
			ObjectPoolManager.CreatePool(_hitPrefab, NumberOfTimesToHit);
		}
	}

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		// Scales linearly from level 1: with BasePercentage 0.5 and PercentGainPerLvl 0.1, level 3
		// gives 0.5 + 0.2 = 0.7, printed as "70%" by the "#0.#%" format.
		return "Deals " + (BasePercentage + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") +
            " of unit's ATK in damage " + NumberOfTimesToHit + " times to random enemies and recovers HP equal to " +
			(BasePercentageLifesteal + (LifestealPercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of damage inflicted.";
	}

    public override void Activate()
    {
		base.Activate();
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

	IEnumerator ActivateCoroutine()
	{
		// Input is off for the whole cast, and each exit path below turns it back on.
		CoreGameInputController.Instance.EnableUserInput = false;
		GameObject harvestGO = ObjectPoolManager.InstantiateGO(HarvestPS.gameObject, new Vector3(_unitEntity.transform.position.x, _unitEntity.transform.position.y, _unitEntity.transform.position.z + 1));
		ParticleSystem harvestPS = harvestGO.GetComponent<ParticleSystem>();

		ParticleSystem[] particles = harvestPS.GetComponentsInChildren<ParticleSystem>();
		for(int i = 0; i < particles.Length; ++i)
		{
			particles[i].startColor = UIToastController.Instance.GetElementColor(_unitEntity.AssignedUnitData.Elem);
		}
		harvestPS.Play();
		// Holds the strikes back until the burst's duration has passed, counting one fixed step
		// per yield.
		for(float t = 0; t <= harvestPS.duration; t += Time.fixedDeltaTime) yield return null;

		_curHomingEntities = new List<HomingProjectileEntity>();

		int opposingTeam = CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
		UnitEntity[] targets = CoreGameManager.Instance.GetUnitsFromTeam(opposingTeam);
		UnitEntity target = null;
		List<UnitEntity> nonNullTargets = new List<UnitEntity>();

		for(int i = 0; i < NumberOfTimesToHit; ++i)
		{
			// The candidate list is rebuilt before every strike, so units the != null check now
			// rejects are skipped.
			nonNullTargets.Clear();
			//Determine one target
			for(int j = 0; j < targets.Length; ++j)
			{
				if(targets[j] != null)
				{
					nonNullTargets.Add(targets[j]);
				}
			}
			if(nonNullTargets.Count > 0)
			{
				target = nonNullTargets[_random.Range(0, nonNullTargets.Count)];
			}

			// If no living enemy is left the strikes stop: orbs already flying are still waited on
			// below; with none, the skill ends here, re-enabling input and deactivating the skill.
			if(target == null)
			{
				if(_curHomingEntities.Count > 0)
					break;
				Deactivate();
				CoreGameInputController.Instance.EnableUserInput = true;
				yield break;//coroutine end
			}
			
			// Jitter is up to half the target's radius, capped at 100: radius 60 gives up to ±30
			// on x and y, and radius 300 gives up to ±100.
			float perturbMax = Mathf.Min(target.Radius / 2, 100);
			Vector3 perturb = new Vector3(_random.Range(-perturbMax, perturbMax),
				_random.Range(-perturbMax, perturbMax), 0);
			if(_hitPrefab != null)
			{
				GameObject hitFxGO = ObjectPoolManager.InstantiateGO(_hitPrefab.gameObject,
				target.transform.position + perturb, Quaternion.identity);
				PooledAnimationEffect hitFx = hitFxGO.GetComponent<PooledAnimationEffect>();
				hitFx.Activate();
			}
			tk2dUIAudioManager.Instance.Play(UIToastController.Instance.GetHitSfx);
			// The heal is read from this damage object before DealDamageToTargetInDmgObj runs,
			// using OriginalDmg plus AdditionalDmg as they stand at this point.
			DamageObject dmgObj = _unitEntity.CreateDamageObj(target,
				(Vector2)(target.transform.position + perturb),
				BasePercentage + (PercentGainPerLvl * (_skillLvl - 1)), DamageType.SS);
			// Example: 200 total damage with a lifesteal fraction of 0.2 gives a heal of 40.
			int healAmt = Utility.FloatToInt((dmgObj.OriginalDmg + dmgObj.AdditionalDmg) *
				(BasePercentageLifesteal + LifestealPercentGainPerLvl * (_skillLvl - 1)));
			_unitEntity.DealDamageToTargetInDmgObj(dmgObj);//deal damage

			Vector2 facing = Vector2.zero;

			// The target-to-caster direction is turned 45° one way on even strikes and the other
			// way on odd ones, so successive orbs fan out on alternating sides.
			facing = (Vector2)(Quaternion.AngleAxis(i % 2 == 0 ? 45 : -45, Vector3.forward) * (_unitEntity.transform.position - target.transform.position).normalized);
			
			GameObject homingGO = ObjectPoolManager.InstantiateGO(HomingEntity.gameObject,
				target.transform.position + perturb, Quaternion.identity);
			HomingProjectileEntity homingEntity = homingGO.GetComponent<HomingProjectileEntity>();
			homingEntity.VisualSize = 60;
			homingEntity.Init(target, _unitEntity, facing, 800, 0, 30, 80,
				true, 0, true, DamageType.FS);
			// DirectDamageIncrease carries the heal amount through to HandleOnCollision.
			homingEntity.DirectDamageIncrease = healAmt;
			// Hooked per orb; HandleOnCollision removes this handler from the orb it handles.
			homingEntity.OnCollideWithUnit += HandleOnCollision;
			_curHomingEntities.Add(homingEntity);

			// About 0.1 s of fixed steps between strikes.
			for(float t = 0; t <= 0.1f; t += Time.fixedDeltaTime) yield return null;
		}
		//wait for all projectiles to get to their targets
		bool hasActiveEntities = true;
		// Polls every step. Once more than 3 s have passed, any orb still active is handled as if
		// it had reached the caster, which heals the caster and cleans the orb up.
		for(float t = 0; hasActiveEntities; t += Time.fixedDeltaTime)
		{
			for(int i = 0; i < _curHomingEntities.Count; ++i)
			{
				if(_curHomingEntities[i].gameObject.activeSelf)
				{
					if(t > 3.0f) //Have object timeout after this much time and have it hit its target
					{ 
						HandleOnCollision(_unitEntity, _curHomingEntities[i]);
						continue;
					}
					hasActiveEntities = true;
					break;
				}
				else if(i == _curHomingEntities.Count - 1)
				{
					// Set only when the last orb in the list is inactive.
					hasActiveEntities = false;
				}
			}

			yield return null;
		}

		Deactivate();
		CoreGameInputController.Instance.EnableUserInput = true;
		yield break;//coroutine end
	}

	private void HandleOnCollision(UnitEntity unit, ProjectileEntity entity)
	{
		// Only contact with the caster counts; orbs touching any other unit are ignored here.
		if(unit != _unitEntity)
			return;
		for(int i = 0; i < _curHomingEntities.Count; ++i)
		{
			if(_curHomingEntities[i] == entity as HomingProjectileEntity)
			{
				(_curHomingEntities[i] as HomingProjectileEntity).OnCollideWithUnit -= HandleOnCollision;
			}
		}

		// Heals the caster by the amount stored at launch, then hands the orb to CleanUp.
		unit.RecoverHealth(unit, this, entity.DirectDamageIncrease);
		entity.CleanUp();
	}
}
