/*
 * Fires a set number of lobbed explosives from a fixed-update coroutine, each aimed at a randomly
 * chosen enemy of the owning unit. Activate sets a time window and queues ActivateEnumerator. Each
 * pooled explosive gets damage from DamageModifier and the level-scaled percentage, and is
 * recorded in _curEntities. IsActive stays true until the window passes and every explosive has
 * been deactivated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
/// <summary>
/// a bound friendship skill that lobs projectiles at creeps but also damages player units, which makes it usable by player unit, as well.
/// </summary>
public class ExplosiveOrbFS : FriendshipSkillBase
{
    public int NumberOfShots = 1;
    public float DelayBetweenShots = 0.7f;
    public ModifierTypeEnum DamageModifier;
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public float MinExplosionRadius;
    public float MaxExplosionRadius;
    public LobExplosionEntity ExplosivePrefab;

	private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();
    float _activeTillTime;
    UnityRandom _random;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		// Level scaling is linear: with PercentageOfUnitAttack 0.8 and PercentGainPerLvl 0.1,
		// level 3 gives 0.8 + 0.1 × 2 = 1.0, shown as 100%.
		return "Lob " + NumberOfShots + " projectiles at random enemies, each dealing " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " as damage. Hit area increases with distance travelled by the projectile.";
	}

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        // The seed combines this unit's index with the setup seed, so the unit's target sequence
        // follows from both.
        this._random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
		ObjectPoolManager.CreatePool(ExplosivePrefab.gameObject, NumberOfShots, false);
    }

	public override bool IsActive
	{
		get {
			if (Time.time < _activeTillTime) {
				return true;
			}
			for (int i = 0; i < _curEntities.Count; ++i) {
				if (_curEntities[i].gameObject.activeSelf) {
					return true;
				}
			}
			_curEntities.Clear();
			return false;
		}
	}

	public override void Activate()
	{
		base.Activate();
		// The window covers every shot plus half a second; e.g. 3 shots 0.7 apart give 2.6 s.
		_activeTillTime = Time.time + NumberOfShots * DelayBetweenShots + 0.5f;
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
	}

	IEnumerator ActivateEnumerator()
	{
		UnitEntity[] enemyUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
		for (int bulletNum = 0; bulletNum < NumberOfShots; ++bulletNum) {
			if (!_unitEntity) {
				yield break;
			}
			UnitEntity target = null;
			// The scan starts at a random index and wraps, taking the first non-null slot; with 4
			// enemies and a start of 2 it checks 2, 3, 0, 1. If every slot is null, no shot is
			// fired and the routine ends.
			int randomIdx = _random.Range(0, enemyUnits.Length);
			for (int i = 0; i < enemyUnits.Length; ++i) {
				int idx = (i + randomIdx) % enemyUnits.Length;
				if (target == null && enemyUnits[idx] != null) {
					target = enemyUnits[idx];
					break;
				}
			}
			if (target == null) {
				yield break;
			}
			// Aims at the point on the target's collider bounds nearest the shooter, not at its
			// centre.
			Vector2 boundsPos = target.collider.ClosestPointOnBounds(_unitEntity.transform.position);
			GameObject go = ObjectPoolManager.InstantiateGO(ExplosivePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
			LobExplosionEntity explosive = go.GetComponent<LobExplosionEntity>();
			// Explosion radius grows with the target point's distance from the shooter
			// divided by 6, clamped to the min/max; e.g. a point 600 away gives 100 before clamping.
			explosive.Init(_unitEntity, boundsPos, ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity), 1, Mathf.Clamp(Vector2.Distance(_unitEntity.transform.position, boundsPos) / 6f, MinExplosionRadius, MaxExplosionRadius), 1f);
			if (ActivateSkillSfx != null) {
				tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
			}
			if (OnInitialiseFSProjectile != null)
				OnInitialiseFSProjectile.Invoke(explosive);
			_curEntities.Add(explosive);
			// This wait also follows the last shot; each yield adds one Time.fixedDeltaTime until
			// t exceeds the delay.
			if (DelayBetweenShots > 0) {
				float t = 0; while (t <= DelayBetweenShots) { yield return null; t += Time.fixedDeltaTime; }
			}
		}
	}
}
