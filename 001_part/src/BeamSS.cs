/*
 * Runs a special skill that fires beam projectiles from this unit in evenly spaced directions,
 * over one or more waves. Init sizes the beam pool and seeds the random source, and Activate
 * estimates an end time and queues ActivateEnumerator on the fixed-update controller. The
 * enumerator locks user input, optionally picks targets to aim the first beam of each wave, and
 * spawns and configures pooled beams. It restores input after waiting for the end time. Each beam
 * reports its hits back so a debuff can be rolled, and unhooks itself on clean-up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BeamSS : SpecialSkillBase
{
	/// <summary>
	/// Candidate for aiming; TargetDistance is the squared centre distance minus the enemy's
	/// squared radius, so larger enemies count as closer.
	/// </summary>
	private struct TargetData
	{
		public UnitEntity Unit;

		public float TargetDistance;
	}

	public AudioClip ActivateSkillSfx;

	public float Radius = 40f;

	public int NumberOfHitsPerShot = 3;

	public int NumberOfShots = 8;

	public int NumberOfWaves = 1;

	public ModifierTypeEnum DamageModifier;

	public float PercentageOfUnitAttack;

	public float PercentGainPerLvl;

	public float AngleOffset;

	public float Length;

	public bool Direct;

	public float DelayBetweenHits = 0.05f;

	public float DelayBetweenShots;

	public float DelayBetweenWaves = 0.5f;

	public BeamProjectileEntity BeamSpritePrefab;

	public bool Debuff;

	public ModifierTypeEnum DebuffModifier;

	public float DebuffChance;

	public float DebuffPercent;

	public int DebuffDuration;

	private UnityRandom _random;

	private float _activeTillTime;

	/// <summary>
	/// Only Direct with one or two shots multiplies by NumberOfHitsPerShot to give a total. For
	/// example, 0.5 + 0.1 × (3 − 1) = 0.7 per hit, times 3 hits, shows "210%". Every other case
	/// shows the per-hit percentage.
	/// </summary>
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		if (Direct)
		{
			if (NumberOfShots == 1)
			{
				return "Aims " + NumberOfWaves + ((NumberOfWaves > 1) ? " concentrated beams of light at random enemies" : " concentrated beam of light at a random enemy") + ", damaging all enemies in its path. Deals " + ((PercentageOfUnitAttack + PercentGainPerLvl * (float)(skillLvl - 1)) * (float)NumberOfHitsPerShot).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " in damage.";
			}
			if (NumberOfShots == 2)
			{
				return "Fires an energy beam at a random enemy and its opposite direction " + NumberOfWaves + ((NumberOfWaves > 1) ? " times" : " time") + ", damaging all enemies in its path. Each beam deals " + ((PercentageOfUnitAttack + PercentGainPerLvl * (float)(skillLvl - 1)) * (float)NumberOfHitsPerShot).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " in damage.";
			}
		}
		return "Fires " + NumberOfShots + " beams of energy " + NumberOfWaves + ((NumberOfWaves > 1) ? " times" : " time") + ", searing everything in its path. Each beam deals " + (PercentageOfUnitAttack + PercentGainPerLvl * (float)(skillLvl - 1)).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " as damage " + NumberOfHitsPerShot + " times" + (Debuff ? (", each with a " + DebuffChance.ToString("#0.#%") + " chance to reduce the enemy's " + DebuffModifier.ToString() + " by " + DebuffPercent.ToString("#0.#%")) : string.Empty) + ".";
	}

	public override void Activate()
	{
		base.Activate();
		// Estimated finish time used by the last wait in ActivateEnumerator. For 2 waves, 0.5 s
		// wave delay, 3 hits and 0.05 s hit delay it is now + 0.5 + 0.3 + 0.5 = 1.3 s.
		// DelayBetweenShots is not included.
		_activeTillTime = Time.time + (float)(NumberOfWaves - 1) * DelayBetweenWaves + (float)NumberOfWaves * (float)NumberOfHitsPerShot * DelayBetweenHits + 0.5f;
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		// Pool holds one beam for every shot of every wave, e.g. 8 shots × 1 wave = 8.
		ObjectPoolManager.CreatePool(BeamSpritePrefab.gameObject, NumberOfShots * NumberOfWaves, strictMode: false);
		// Seeding from the unit index plus the game seed repeats the same debuff rolls for the
		// same setup.
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
	}

	private IEnumerator ActivateEnumerator()
	{
		// Input stays off until the skill ends; every exit below turns it back on.
		CoreGameInputController.Instance.EnableUserInput = false;
		// Spreads shots evenly around the unit, e.g. 8 shots are 45° apart.
		float angleIncrements = 360f / (float)NumberOfShots;
		List<TargetData> targets = new List<TargetData>();
		if (Direct)
		{
			if (Length <= 0f)
			{
				// Reserves slot 0 for the nearest enemy. If no valid enemy is found it keeps a
				// null Unit, which ends the skill at the first shot.
				targets.Add(default(TargetData));
				float closestDistance = float.PositiveInfinity;
				UnitEntity[] enemies = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
				for (int j = 0; j < enemies.Length; j++)
				{
					if (!(enemies[j] == null) && !(enemies[j].transform == null))
					{
						float distance = (_unitEntity.transform.position - enemies[j].transform.position).sqrMagnitude - enemies[j].Radius * enemies[j].Radius;
						if (distance < closestDistance)
						{
							targets[0] = new TargetData
							{
								Unit = enemies[j]
							};
							closestDistance = distance;
						}
					}
				}
			}
			else
			{
				// Compared against the radius-adjusted squared distance, so enemies within Length
				// of the unit are kept.
				float maxDistance = Length * Length;
				UnitEntity[] enemiesInRange = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
				for (int k = 0; k < enemiesInRange.Length; k++)
				{
					if (!(enemiesInRange[k] == null) && !(enemiesInRange[k].transform == null))
					{
						float distance = (_unitEntity.transform.position - enemiesInRange[k].transform.position).sqrMagnitude - enemiesInRange[k].Radius * enemiesInRange[k].Radius;
						if (distance < maxDistance)
						{
							targets.Add(new TargetData
							{
								Unit = enemiesInRange[k],
								TargetDistance = distance
							});
						}
					}
				}
				if (targets.Count > 1)
				{
					// Sorted farthest first, so wave 0 aims at the most distant enemy in range.
					targets.Sort((TargetData x, TargetData y) => y.TargetDistance.CompareTo(x.TargetDistance));
				}
				else if (targets.Count == 0)
				{
					targets.Add(new TargetData
					{
						Unit = enemiesInRange[0]
					});
				}
			}
		}
		for (int i = 0; i < NumberOfWaves; i++)
		{
			float t = 0f;
			if (i > 0)
			{
				// Delay is counted in fixed-update steps, not wall-clock time.
				while (t <= DelayBetweenWaves)
				{
					yield return null;
					t += Time.fixedDeltaTime;
				}
			}
			if (_unitEntity == null)
			{
				// The unit is gone; the final wait still runs before input is restored.
				break;
			}
			if (ActivateSkillSfx != null)
			{
				tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
			}
			float angle = AngleOffset;
			for (int bulletNum = 0; bulletNum < NumberOfShots; bulletNum++)
			{
				// Only the first shot of a Direct wave is aimed. The rest keep stepping by
				// angleIncrements, so with 2 shots the second points the opposite way.
				if (Direct && bulletNum == 0)
				{
					if (targets.Count <= 0)
					{
						Deactivate();
						CoreGameInputController.Instance.EnableUserInput = true;
						yield break;
					}
					// Waves cycle through targets, e.g. 3 waves over 2 targets use 0, 1, 0.
					int targetIdx = i % targets.Count;
					if (targets[targetIdx].Unit == null)
					{
						Deactivate();
						CoreGameInputController.Instance.EnableUserInput = true;
						yield break;
					}
					Vector2 direction = targets[targetIdx].Unit.transform.position - _unitEntity.transform.position;
					// Vector2.Angle is unsigned (0–180). A target on the right gets a negative
					// angle because a positive z rotation turns the up vector counterclockwise.
					angle = Vector2.Angle(direction, Vector2.up);
					if (direction.x > 0f)
					{
						angle *= -1f;
					}
				}
				GameObject go = ObjectPoolManager.InstantiateGO(BeamSpritePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler(0f, 0f, angle));
				BeamProjectileEntity beam = go.GetComponent<BeamProjectileEntity>();
				// Handlers are added on every spawn and removed in HandleOnCleanUp, so a reused
				// pooled beam never carries them twice.
				beam.AfterFSDamageTarget += HandleAfterBeamDamageTarget;
				beam.OnCleanUp += HandleOnCleanUp;
				// Per-hit damage is computed from the unit's current stat when each beam fires.
				beam.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier, PercentageOfUnitAttack + PercentGainPerLvl * (float)(_skillLvl - 1), _unitEntity);
				beam.NumberOfHits = NumberOfHitsPerShot;
				beam.DelayBetwHits = DelayBetweenHits;
				beam.ActivateOthersFS = false;
				beam.Init(_unitEntity, Radius, DamageType.SS, Length);
				angle += angleIncrements;
				if (!(DelayBetweenShots <= 0f))
				{
					t = 0f;
					while (t <= DelayBetweenShots)
					{
						yield return null;
						t += Time.fixedDeltaTime;
					}
				}
			}
		}
		while (Time.time < _activeTillTime)
		{
			yield return null;
		}
		Deactivate();
		CoreGameInputController.Instance.EnableUserInput = true;
	}

	private void HandleAfterBeamDamageTarget(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
	{
		// Rolled on every damaging hit of every beam; the Debuff flag is not read here, so
		// DebuffChance alone decides.
		if (_random.Range(0f, 1f) < DebuffChance)
		{
			// The percentage is negated so the status lowers the target's stat for DebuffDuration.
			ModifierTypeHelper.SetStatusOnTarget(dmgObj.Target, DebuffModifier, dmgObj.Originator, base.name, 0f - DebuffPercent, DebuffDuration);
		}
	}

	private void HandleOnCleanUp(FriendshipSkillEntity fsEntity)
	{
		fsEntity.AfterFSDamageTarget -= HandleAfterBeamDamageTarget;
		fsEntity.OnCleanUp -= HandleOnCleanUp;
	}
}
