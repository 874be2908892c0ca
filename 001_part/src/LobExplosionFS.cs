/*
 * Lobs pooled explosive projectiles at the nearest enemy, with the landing point clamped to range
 * from the owner. A player-owned skill aims again at the current nearest enemy for every shot. A
 * creep-owned skill subscribes in Init to turn changes and to its own removal. On a turn where
 * this skill's cooldown reads 1, it stores the landing point and shows a warning indicator on the
 * creep; on activation every shot lands on that stored point, and then the indicator is cleaned
 * up. IsActive combines a time window with the list of spawned projectiles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// a bound friendship skill that lobs projectiles at creeps but also damages player units, which makes it usable by player unit, as well.
/// </summary>
public class LobExplosionFS : FriendshipSkillBase
{
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public float BulletSizeFactor = 1f;
    public float ExplosionRadius = 250f;
    public float Range = 250f;
    public int NumberOfHits;
    public float LobUpHeight = 350f; 
    public float LobDuration = .75f;
    public int NumberOfShots = 1;
    public float DelayBetweenShots = 0.7f;
    public LobExplosionEntity EntityPrefab;
    private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();
    
    private float _activeTillTime;
    private Vector3 _prevTurnTargetLocation;

    public WarningIndicatorEntity WarningIndicatorPrefab;
    private WarningIndicatorEntity _warningIndicator;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		// Shows the total over all hits: 3 hits at 0.5 + 0.1 × (2 − 1) = 0.6 per hit reads as
		// 180%.
		return "Lob " + NumberOfShots + " explosive " + ((NumberOfShots > 1) ? "projectiles" : "projectile")
		       + " at the nearest enemy, dealing " + ((NumberOfHits * (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)))).ToString("#0.#%") + " of ATK as damage.";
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
		// One extra delay, the lob time and half a second are added; e.g. 1 shot with a 0.7 s
		// delay and a 0.75 s lob gives 1.4 + 0.75 + 0.5 = 2.65 s.
		_activeTillTime = Time.time + (NumberOfShots + 1)*DelayBetweenShots + LobDuration + 0.5f;
		if (_unitEntity as WanJiaQiu) {
			//player
			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumeratorUserUnit());
		}
		else {
			//creep
			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumeratorCreepUnit());
		}
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		// Only creep owners go on to subscribe to removal and turn changes; player owners return
		// here.
		ObjectPoolManager.CreatePool(EntityPrefab.gameObject, 2, false);

		CreepUnit creep = unitEntity as CreepUnit;
		if(creep == null)
			return;

		creep.OnRemoveFromGame += this.HandleOnDeath;
		
		CoreGameManager.Instance.OnTurnChanged += this.HandleOnTurnChange;
	}

	private void OnDestroy()
	{
		// Unsubscribes from turn changes only while a CoreGameManager reference still exists.
		if (SolvaraMonoSingleton<CoreGameManager>.Reference) {
			CoreGameManager.Instance.OnTurnChanged -= this.HandleOnTurnChange;
		}
	}

	private void HandleOnTurnChange()
	{
		CreepUnit creepUnit = _unitEntity as CreepUnit;
		//get the index on the skill
		int idx = -1;
		if(!creepUnit)
			return;
		
		// The skill's index in FSSkills selects its entry in AttackSkillsCooldown.
		for(int i=0; i < creepUnit.FSSkills.Length; i++){
			if(creepUnit.FSSkills[i].Equals(this)){
				idx = i;
				break;
			}
		}
		//not supposed to happen, but just in case
		if(idx == -1)
			return;
		
		//this is only called when the unit is actually on cooldown from attack
		if(creepUnit.AttackSkillsCooldown[idx] != 1)
			return;
		
		//target is required for the punctuation to find the target position
		UnitEntity nearest = FindNearestTarget();
		if(nearest == null)
			return;
		
		Vector3 targetPos = ConstraintTargetToRange(nearest);
		
		// Stored in world space, because ConstraintTargetToRange returns an offset from the owner.
		_prevTurnTargetLocation = targetPos + this._unitEntity.transform.position;

		//skip if we are already bounded and have indicator active
		if(_warningIndicator == null && _unitEntity) {
			Vector3 indTarget = targetPos + this._unitEntity.transform.position;
			indTarget.z += 1;
			
			this._warningIndicator = GameObject.Instantiate(WarningIndicatorPrefab, indTarget,
			                                                Quaternion.identity) as WarningIndicatorEntity;

			// Sized to 2.1 times the blast radius, which is slightly wider than the blast
			// diameter; a radius of 250 gives 525 × 525.
			this._warningIndicator.IndicatorSprite.dimensions = new Vector2(this.ExplosionRadius*2.1f, this.ExplosionRadius * 2.1f);
			
			// SetLine receives the offset, not the world position.
			this._warningIndicator.SetLine (targetPos);

			this._warningIndicator.MasksGO.SetActive(false);
			
			//attach it to the creep
			_warningIndicator.transform.parent =  this._unitEntity.transform;
			
			this._warningIndicator.Activate(0.2f, 0.35f);
		}
	}

	private void HandleOnDeath(UnitEntity unit)
	{
		if(this._warningIndicator){
			this._warningIndicator.transform.parent = null;
			this._warningIndicator.CleanUp ();
		}
		
		//STOP
		CoreGameManager.Instance.OnTurnChanged -= this.HandleOnTurnChange;
	}

	IEnumerator ActivateEnumeratorUserUnit()
	{
		for (int bulletNum = 0; bulletNum < NumberOfShots; ++bulletNum) {
			if (!_unitEntity) {
				yield break;
			}
			// Aims again for every shot, so later shots follow the nearest enemy as units move or
			// die.
			UnitEntity nearest = FindNearestTarget();
			if (nearest == null)
			{
				yield break;
			}

			Vector3 targetPos = ConstraintTargetToRange(nearest) + _unitEntity.transform.position;

			CreateProjectile(targetPos);
			
			if (DelayBetweenShots > 0) {
				float t = 0; while (t <= DelayBetweenShots) { yield return null; t += Time.fixedDeltaTime; }
			}
		}
	}

	IEnumerator ActivateEnumeratorCreepUnit()
	{
		//skip if we are already bounded and have indicator active
		if(_warningIndicator){
			//do not do anything, this is a fallback point
		}else{
			// If the turn change showed no indicator, the landing point is computed here instead.
			UnitEntity target = FindNearestTarget();
			if(target == null)
				yield break;
			
			Vector3 targetPos = ConstraintTargetToRange(target);
			_prevTurnTargetLocation = targetPos + this._unitEntity.transform.position;
		}
		
		for (int bulletNum = 0; bulletNum < NumberOfShots; ++bulletNum) {
			if(!this._unitEntity){
				yield break;
			}
			// Every shot uses the same _prevTurnTargetLocation, which is fixed before the loop.
			CreateProjectile(_prevTurnTargetLocation);
			
			if (DelayBetweenShots > 0) {
				float t = 0; while (t <= DelayBetweenShots) { yield return null; t += Time.fixedDeltaTime; }
			}
		}
		
		// Runs after the last delay; if no indicator was shown, there is nothing to clean up.
		if(this._warningIndicator){
			this._warningIndicator.CleanUp();
		}
	}

	Vector3 ConstraintTargetToRange(UnitEntity target)
	{
		// Returns an offset, not a position: the local-space difference clamped to range, so a
		// distant target is aimed at the range limit along the same direction.
		Vector3 diff = (target.transform.localPosition - this._unitEntity.transform.localPosition);
		float range = this.Range;
		
		CreepUnit creep = this._unitEntity as CreepUnit;
		
		if(creep != null){
			// Creeps add the diagonal of half height and radius; a half height of 30 and a radius
			// of 40 add 50, giving 300 from 250.
			range += Mathf.Sqrt(creep.HalfHeight * creep.HalfHeight + creep.Radius * creep.Radius);
		}
		
		return Vector3.ClampMagnitude(diff, range);
	}

	UnitEntity FindNearestTarget()
	{
		int opposingTeamIdx = SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
		UnitEntity[] opposingTeam = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(opposingTeamIdx);
		UnitEntity target = null;
		float targetDist = float.MaxValue;
		
		for (int i = 0; i < opposingTeam.Length; ++i){
			if(opposingTeam[i] == null){
				continue;
			}
			
			// Compares squared centre distances and skips null slots; returns null when no enemy
			// remains.
			float dist = (opposingTeam[i].transform.position - this._unitEntity.transform.position).sqrMagnitude;
			if (dist < targetDist){
				target = opposingTeam[i];
				targetDist = dist;
			}
		}
		
		return target;
	}
	
	void CreateProjectile(Vector3 targetPos){
		GameObject projectileGO = ObjectPoolManager.InstantiateGO(this.EntityPrefab.gameObject, this._unitEntity.transform.position, Quaternion.identity);
		LobExplosionEntity projectile = projectileGO.GetComponent<LobExplosionEntity>();
		// Damage is floored straight from TotAtk: 0.6 × 157 = 94.2 becomes 94.
		projectile.Init(this._unitEntity, targetPos, Mathf.FloorToInt( (PercentageOfUnitAttack + PercentGainPerLvl* (_skillLvl - 1)) * this._unitEntity.TotAtk),
		                this.NumberOfHits, this.ExplosionRadius, this.BulletSizeFactor);
		
		// Lob duration and height are set after Init.
		projectile.LobDuration = this.LobDuration;
		
		projectile.LobUpheight = this.LobUpHeight;
		if (ActivateSkillSfx != null) {
			tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
		}
		
		if (OnInitialiseFSProjectile != null)
			OnInitialiseFSProjectile.Invoke(projectile);
		
		_curEntities.Add(projectile);
	}
}
