/*
 * Launches homing projectiles one at a time from a fixed-update coroutine, each at a randomly
 * picked enemy of the owner. Each projectile sets off at an angle to its target and is handed
 * speed, torque settings, splash radius and damage from DamageModifier and the level-scaled
 * percentage. Activate sets a half-second window. After that, IsActive stays true while any
 * projectile in _activeProjectiles is still active, and the list is cleared once none is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// a bound friendship skill that homes in on enemies but also damages player units, which makes it usable by player unit, as well.
/// </summary>
public class HomingFS : FriendshipSkillBase
{
    public int NumberOfShots = 1;
    public float DelayBetweenShots = .5f;
    public ModifierTypeEnum DamageModifier;
    public float Speed;
    public float TorqueGain;
    public float MaxTorque;
    public bool RotateToFacing;
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public float SplashRadius;
    public float VisualSize;
    private UnityRandom _random;
    float _activeTillTime;
    public bool ActivateOthersFS;

	public HomingProjectileEntity ProjectilePrefab;
	List<HomingProjectileEntity> _activeProjectiles = new List<HomingProjectileEntity>();

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Shoots " + NumberOfShots + " guided projectiles which home to an enemy, each dealing " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " in damage.";
	}

	public override bool IsActive
	{
		get {
			if (Time.time < _activeTillTime) {
				return true;
			}
			for (int i = 0; i < _activeProjectiles.Count; ++i) {
				if (_activeProjectiles[i].gameObject.activeSelf) {
					return true;
				}
			}
			_activeProjectiles.Clear();
			return false;
		}
	}

	public override void Activate()
	{
		base.Activate();
		_activeTillTime = Time.time + .5f;
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		// The pool is sized at 20, whatever NumberOfShots is.
		ObjectPoolManager.CreatePool(ProjectilePrefab.gameObject, 20, false);
		_activeProjectiles.Clear();
        this._random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
	}

	IEnumerator ActivateEnumerator()
	{
		// The sound plays once per activation, not once per shot.
		if (ActivateSkillSfx != null) {
			tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
		}
		for (int bulletNum = 0; bulletNum < NumberOfShots; ++bulletNum) {
			if (bulletNum > 0) {
				// Waits only between shots, so N shots span N − 1 delays; each yield counts as one
				// Time.fixedDeltaTime.
				float t = 0; while (t <= DelayBetweenShots) { yield return null; t += Time.fixedDeltaTime; }
			}
			if (_unitEntity == null) {
				break;
			}
			
			// Enemies are read again for every shot, so later shots see the team as it is then.
			int opposingTeam = SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
			UnitEntity[] targets = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(opposingTeam);
			UnitEntity target = null;
			if (targets.Length > 0) {
				target = targets[_random.Range(0, targets.Length)];
			}
			// A null slot triggers up to 50 more random picks; if all of them fail, target stays
			// null and the shot goes off in a random direction.
			for (int i = 0; i < 50 && target == null && targets.Length > 0; ++i) {
				target = targets[_random.Range(0, targets.Length)];
			}
			Vector2 facing = Vector2.zero;
			if (target == null) {
				float angle = _random.Range(0f, 360f);
				facing = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up;
			}
			else {
				// Even shots set off rotated 135° one way from the line to the target and odd
				// shots 135° the other way, so successive projectiles curve in from alternating
				// sides.
				facing = Quaternion.AngleAxis(bulletNum % 2 == 0 ? 135f : -135f, Vector3.forward) * (target.transform.position - _unitEntity.transform.position).normalized;
			}
			GameObject go = ObjectPoolManager.InstantiateGO(ProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
			HomingProjectileEntity projectile = go.GetComponent<HomingProjectileEntity>();
			projectile.VisualSize = VisualSize;
			// The hook runs after VisualSize is set but before ActivateOthersFS is copied and
			// before Init.
			if (OnInitialiseFSProjectile != null)
				OnInitialiseFSProjectile.Invoke(projectile);
			projectile.ActivateOthersFS = this.ActivateOthersFS;
			projectile.Init(_unitEntity, target,
				facing, Speed, ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity),
				TorqueGain, MaxTorque, RotateToFacing, SplashRadius, false, DamageType.FS);
			_activeProjectiles.Add(projectile);
		}
	}
}
