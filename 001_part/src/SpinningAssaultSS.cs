/*
 * Throws NumberOfShots spinning projectiles one after another. Each is aimed at an enemy found by
 * scanning the opposing team from a random starting index. Activate opens a time window covering
 * the throws and starts the coroutine, which fills _curProjectiles and clears it once none of them
 * is active. IsActive reports the skill busy while the window is open or while projectiles are
 * still tracked. Init must run first to pool the projectile prefab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpinningAssaultSS : SpecialSkillBase
{
	public AudioClip ActivateSkillSfx;
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
	public float ProjectileLifetime;
	public int NumberOfShots = 8;
	public float DelayBetweenShots;
	public SpinningProjectileEntity ProjectilePrefab;
	/// <summary>
	/// Time.time until which IsActive returns true whether or not projectiles exist.
	/// </summary>
	private float _activeTillTime;
	private List<SpinningProjectileEntity> _curProjectiles = new List<SpinningProjectileEntity>();

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Throws " + NumberOfShots + " spinning " +
			(NumberOfShots > 1 ? "staves" : "staff") + " at random enemies, dealing " +
			(PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") +
            " of this unit's ATK as damage to all enemies hit.";
	}

	public override bool IsActive
	{
		get 
		{
			if(Time.time < _activeTillTime)
				return true;
			if(_curProjectiles.Count > 0)
				return true;
			return false;
		}
	}

	public override void Activate()
    {
		base.Activate();
		// Example: DelayBetweenShots 0.2 and 8 shots keep IsActive true for 0.5 + 1.6 = 2.1 s,
		// covering the time before projectiles are tracked.
		_activeTillTime = Time.time + 0.5f + DelayBetweenShots * NumberOfShots;
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		ObjectPoolManager.CreatePool(ProjectilePrefab.gameObject, NumberOfShots);

	}

	IEnumerator ActivateEnumerator()
	{
		yield return Utility.WaitForFixedUpdate;
		for(int bulletNum = 0; bulletNum < NumberOfShots; ++bulletNum)
		{
			if(bulletNum > 0)
			{
				for(float t = 0; t <= DelayBetweenShots; t += Time.fixedDeltaTime) 
					yield return null;
			}
			// Stops throwing once the caster is destroyed, since Unity's implicit bool is false
			// for destroyed objects.
			if(!_unitEntity)
				yield break;
			UnitEntity[] enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));	
			// The scan wraps with modulo from a random start: with 4 enemies and rand 2, the order
			// is 2, 3, 0, 1, and the first non-null one is aimed at.
			int rand = UnityRandom.Instance.Range(0,enemyUnits.Length);
			// Stays 0 when no enemy is found, so the shot then flies straight up.
			float angle = 0;
			for(int i = 0; i < enemyUnits.Length; ++i)
			{
				int enumerationNum = (rand + i) % enemyUnits.Length;
				if(enemyUnits[enumerationNum] != null && enemyUnits[enumerationNum].transform != null)
				{
					Vector2 dirToEnemy = enemyUnits[enumerationNum].transform.position - _unitEntity.transform.position;
					// Vector2.Angle is unsigned, from 0 to 180. The sign is flipped for enemies to
					// the right, because a positive AngleAxis turn about forward rotates up toward
					// the left.
					angle = Vector2.Angle(dirToEnemy, Vector2.up);
					if(dirToEnemy.x > 0)
					{
						angle *= -1;
					}
					break;
				}
			}
			if(ActivateSkillSfx != null)
			{
				tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
			}
			Vector2 facing = (Vector2)(Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up);
			GameObject go = ObjectPoolManager.InstantiateGO(ProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
			
			SpinningProjectileEntity projectile = go.GetComponent<SpinningProjectileEntity>();
			projectile.Duration = ProjectileLifetime;
			// Damage is fixed at launch from the caster's ATK times the level-scaled percentage.
			projectile.Init(_unitEntity, facing, 700, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK,
                PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl - 1)), _unitEntity), true, 100, true, 1, DamageType.SS);
			_curProjectiles.Add(projectile);
		}

		bool _hasActiveProjectile = true;
		while(_hasActiveProjectile)
		{
			for(int i = 0; i < _curProjectiles.Count; ++i)
			{
				if(_curProjectiles[i].gameObject.activeSelf)
				{
					_hasActiveProjectile = true;
					break;
				}
				else if(i == _curProjectiles.Count - 1)
				{
					_hasActiveProjectile = false;
				}
			}
			yield return null;
		}

		// Emptying the list lets IsActive return false once the time window has also closed.
		_curProjectiles.Clear();
		yield break;
	}
}
