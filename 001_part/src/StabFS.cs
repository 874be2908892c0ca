/*
 * Runs a burst of NumberOfShots pooled slash entities toward the nearest enemy. Each slash gets
 * random angle and position jitter from a random source seeded per unit. Init must run before
 * Activate, because it creates the slash pool and that random source. Activate starts a
 * fixed-update coroutine that spawns the slashes, tracks them in _curSlashes, waits until every
 * one has gone inactive, then clears the list. IsActive stays true through the timed window that
 * Activate sets and for as long as any slash is still tracked.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class StabFS : FriendshipSkillBase
{
	public float PercentageOfUnitAttack = 1f;
	public float PercentGainPerLvl = 0.1f;
    public int NumberOfShots = 7;
    public float DelayBetweenShots = 0.1f;
    public int Range = 250;
    public int Width = 35;
    
    public SlashEntity SlashPrefab;
    
    private List<SlashEntity> _curSlashes = new List<SlashEntity>();
    /// <summary>
    /// Shared offset: it pulls the spawn point back toward the caster and is added twice to each
    /// slash's half length.
    /// </summary>
    private static readonly float _rangeOffsetHalf = 30f;
    private UnityRandom _random;

	private bool _isActive;
    public override bool IsActive
    {
        get
        {
            // Both conditions matter, because the slashes can outlive the timer; the list only
            // empties when the coroutine clears it.
            return Time.time < _activeTillTime || _curSlashes.Count > 0;
        }
    }
    public override float CreepNextAttackInSameTurnTimeDelay
    {
        get
        {
            // Gives the same window length that Activate stores in _activeTillTime.
            return 0.7f + DelayBetweenShots * NumberOfShots;
        }
    }

    private float _activeTillTime;
    private TweenFlow _flow;

	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		return "Stabs " + NumberOfShots + " times at the nearest enemy, damaging all enemies caught in the backlash for " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl -1)).ToString("#0.#%") + " of this unit's ATK.";
	}

	public override void Activate ()
	{
		base.Activate();
		// With the defaults, 7 shots × 0.1 + 0.7 gives a window of 1.4 seconds.
		_activeTillTime = Time.time + 0.7f + DelayBetweenShots * NumberOfShots;

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
	}

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(SlashPrefab.gameObject, NumberOfShots, false);
        // Unit index plus the setup seed gives each unit its own jitter sequence, and that
        // sequence repeats for the same setup.
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    }

    private IEnumerator ActivateEnumerator()
    {

        // find nearest target and account for radius
        UnitEntity enemyTarget = null;
        // Both values are placeholders, because the search below always runs when i is 0.
        float enemyTargetDistSqr = Mathf.Infinity;
        UnitEntity[] enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));

        for (int i = 0; i < NumberOfShots; i++)
        {
            if (DelayBetweenShots > 0)
            {
                float t = 0;
                // Counts fixed steps, and the check is <=, so a step landing exactly on the delay
                // still waits once more. Unlike the other skills here, the wait also comes before
                // the first shot.
                while (t <= DelayBetweenShots)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }
        
            // A WanJiaQiu caster searches again before every shot; any other caster keeps the
            // first target for the whole burst.
            if (i == 0 || _unitEntity as WanJiaQiu != null)
			{
				// find target if it currently don't exist, first attack/slash will find nearest target, after that,
				// if the unit is player, each slash will find new target
				enemyTargetDistSqr = Mathf.Infinity;
				enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
				for (int enemyIdx = 0; enemyIdx < enemyUnits.Length; enemyIdx++)
				{
					if (enemyUnits[enemyIdx] == null)
						continue;

					float distSqr = (_unitEntity.transform.position - enemyUnits[enemyIdx].transform.position).sqrMagnitude;
					// Subtracting the squared radius favours large enemies. For example, a centre
					// distance of 100 and a radius of 20 score 10000 − 400 = 9600. The score can
					// go negative when the caster is inside that radius.
					distSqr -= enemyUnits[enemyIdx].Radius * enemyUnits[enemyIdx].Radius;
					if (distSqr < enemyTargetDistSqr)
					{
						enemyTarget = enemyUnits[enemyIdx];
						enemyTargetDistSqr = distSqr;
					}
				}
			}
            if(enemyTarget == null)
            {
                // With no enemies left, the burst stops early; slashes already spawned are still
                // waited on below before _curSlashes is cleared.
                if (_curSlashes.Count == 0)
                    yield break;
                break;
            }

			Vector3 destination = enemyTarget.transform.position;
			Vector3 relativeDestination = destination - _unitEntity.transform.position;
			// account for half slash length size offsets and slash pivot adjustments
			float rangeWRadiusSlashSpawnPos = Range / 2 + _unitEntity.Radius - _rangeOffsetHalf;
			Vector3 spawnPos = relativeDestination.normalized * rangeWRadiusSlashSpawnPos + _unitEntity.transform.position;
			Vector2 targetDir = spawnPos - _unitEntity.transform.position;
			// Vector2.Angle is unsigned (0 to 180) against the −x axis. Negating it for targets
			// above the caster gives a signed z rotation, and ±20° of jitter is then added.
			float angle = Vector2.Angle(targetDir, -Vector2.right);
			if (targetDir.y > 0f)
			{
				angle *= -1f;
			}
			angle += _random.Range(-20f,20f);


			Vector3 perturb = Vector3.zero;
			if (enemyTarget != null)
			{
				// The offset is capped at half the target's radius or 15: a radius of 20 gives
				// ±10, and a radius of 50 gives ±15.
				float diameterLim = Mathf.Min(enemyTarget.Radius / 2f, 15f);
				perturb = new Vector3(_random.Range(-diameterLim, diameterLim), _random.Range(-diameterLim, diameterLim), 0f);
			}

			tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);

			GameObject go = ObjectPoolManager.InstantiateGO(SlashPrefab.gameObject, spawnPos + perturb, Quaternion.identity);
			go.transform.localEulerAngles = new Vector3(0f, 0f, angle);
			SlashEntity slash = go.GetComponent<SlashEntity>();

			if (OnInitialiseFSProjectile != null)
			{
				OnInitialiseFSProjectile(slash);
			}

			slash.PercentOfUnitAtk = (PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1));
			// With Range 250 the half length is 125 + 60 = 185, longer than the spawn distance so
			// the slash reaches past the target.
			slash.HalfLength = Range / 2 + _rangeOffsetHalf * 2;
			slash.Width = Width;
			// Slashes from this skill never trigger teammates' skills.
			slash.ActivateOthersFS = false;
			slash.Init(_unitEntity);

			// Tracked for IsActive and for the wait loop below.
			_curSlashes.Add(slash);
		}

		bool hasActiveEntities = true;
		// Polls each fixed step until every tracked slash's GameObject is inactive, then clears
		// the list, which lets IsActive fall back to the timer.
		while (hasActiveEntities)
		{
			for(int i = 0; i < _curSlashes.Count; i++)
			{
				if(_curSlashes[i].gameObject.activeSelf)
				{
					hasActiveEntities = true;
					break;
				}
				if(i == _curSlashes.Count - 1)
				{
					hasActiveEntities = false;
				}
			}

			yield return null;
		}
		_curSlashes.Clear();
	}
}
