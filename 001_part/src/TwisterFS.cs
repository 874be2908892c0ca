/*
 * Spawns NumberOfShots pooled twister projectiles at the caster. Each is given a hit count, a hit
 * delay and a scale derived from the caster's size. For creep casters, Init hooks turn changes to
 * show a warning indicator when this skill's cooldown slot reads 1. It also hooks removal to clean
 * up the indicator, and the coroutine cleans it up after the last shot. IsActive is a timer set by
 * Activate.
 */
using UnityEngine;
using System;
using System.Collections;

public class TwisterFS : FriendshipSkillBase
{
	public float PercentageOfUnitAttack;
	public float PercentGainPerLvl;
	public float Radius = 40f;
    public int NumberOfHitsPerShot = 3;
    public int NumberOfShots = 8;
    public float DelayBetweenHits = 0.05f;
    public float DelayBetweenShots = 0.05f;
    public bool ActivateOtherFS;
    
    public TwisterProjectileEntity TwisterPrefab;
	public WarningIndicatorEntity WarningIndicatorPrefab;

	/// <summary>
	/// Warning indicator for this skill; the null check keeps it to one instance at a time.
	/// </summary>
	private WarningIndicatorEntity curEntity;
	private float _activeTillTime;


	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Conjures " + NumberOfShots + (NumberOfShots > 1 ? " twisters" : " twister") +" that hit all enemies in a small radius, " + (NumberOfShots > 1 ? "each " : string.Empty) + "dealing " + (NumberOfHitsPerShot * (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of this unit's ATK in damage." + (ActivateOtherFS ? " Teammates in the radius have their support skills triggered." : string.Empty);
	}
	public override bool IsActive
	{
		get
		{
			return Time.time < _activeTillTime;
		}
	}

	public override void Activate ()
	{
		base.Activate();
		
		// With the defaults, the window is 8 × 0.05 + 3 × 0.05 + 0.5 = 1.05 seconds.
		_activeTillTime = Time.time + (NumberOfShots * DelayBetweenShots) + (NumberOfHitsPerShot * DelayBetweenHits) + 0.5f;

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(TwisterPrefab.gameObject, 5, false);

		// Non-creep casters get no warning hooks.
		if (unitEntity as CreepUnit == null)
		{
			return;
		}
		((CreepUnit)unitEntity).OnRemoveFromGame += HandleOnDeath;
		CoreGameManager.Instance.OnTurnChanged += HandleOnTurnChange;
	}
	private void OnDestroy()
	{
		// The Reference check guards the unsubscription when the manager is already gone.
		if (CoreGameManager.Reference)
		{
			CoreGameManager.Reference.OnTurnChanged -= HandleOnTurnChange;
		}
	}
	private void HandleOnTurnChange()
	{
		CreepUnit creepUnit = _unitEntity as CreepUnit;
		int i = -1;

		if (!creepUnit)
		{
			return;
		}

		// Finds this skill's index so that the matching cooldown slot can be read.
		for (int skillIdx = 0; skillIdx < creepUnit.FSSkills.Length; skillIdx++)
		{
			if (creepUnit.FSSkills[skillIdx].Equals(this))
			{
				i = skillIdx;
				break;
			}
		}

		if (i < 0)
		{
			return;
		}

		// Only a cooldown value of exactly 1 shows the warning.
		if (creepUnit.AttackSkillsCooldown[i] != 1)
		{
			return;
		}

		if (curEntity == null && _unitEntity)
		{
			Vector3 pos = _unitEntity.transform.position;
			pos.z += 1f;
			curEntity = Instantiate<WarningIndicatorEntity>(WarningIndicatorPrefab, pos, Quaternion.identity);
			// The indicator spans the twister radius plus the creep's box diagonal. For example, a
			// radius of 40 with creep radius 30 and half height 40 gives 40 + 50 = 90, and a
			// sprite of about 189.9 across.
			float dim = Radius + Mathf.Sqrt(creepUnit.Radius * creepUnit.Radius + creepUnit.HalfHeight * creepUnit.HalfHeight);
			curEntity.IndicatorSprite.dimensions = new Vector2(dim * 2.11f, dim * 2.11f);
			curEntity.MasksGO.SetActive(false);
			// Parented to the creep so it moves with it.
			curEntity.transform.parent = creepUnit.transform;
			curEntity.Activate(0.2f, 0.35f);
		}
	}
	private void HandleOnDeath(UnitEntity unit)
	{
		if (curEntity)
		{
			// The indicator is detached from the dying creep before cleanup.
			curEntity.transform.parent = null;
			curEntity.CleanUp();
		}

		CoreGameManager.Instance.OnTurnChanged -= HandleOnTurnChange;
	}
	private IEnumerator ActivateEnumerator()
    {
        for (int i = 0; i < NumberOfShots; i++)
        {
            if (i > 0)
            {
                float t = 0;
                while (t <= DelayBetweenShots)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }
			if (_unitEntity == null)
			{
				break;
			}
            if (ActivateSkillSfx != null)
            {
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            }
            
            GameObject go = ObjectPoolManager.InstantiateGO(TwisterPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
            TwisterProjectileEntity twister = go.GetComponent<TwisterProjectileEntity>();

            if (OnInitialiseFSProjectile != null)
            {
                OnInitialiseFSProjectile(twister);
            }

            twister.NumOfHits = NumberOfHitsPerShot;
            twister.DelayBetwHits = DelayBetweenHits;

			// A WanJiaQiu caster adds its radius; any other caster is read as a CreepUnit and adds
			// its radius and half-height diagonal.
			float radius = Radius;
			WanJiaQiu userUnit = _unitEntity as WanJiaQiu;
			if (userUnit)
			{
				radius += userUnit.Radius;
			}
			else
            {
				CreepUnit creepUnit = _unitEntity as CreepUnit;
				radius += Mathf.Sqrt(creepUnit.Radius * creepUnit.Radius + creepUnit.HalfHeight * creepUnit.HalfHeight);
			}
			// The scale is the radius divided by 108: 40 + 20 = 60 gives about 0.556.
			twister.Init(_unitEntity, 0f, Vector2.zero, radius / 108f, 1f, DamageType.FS, (PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1)), null, false);
            
        }
		// The indicator is removed once every twister has spawned.
		if (curEntity)
		{
			curEntity.CleanUp();
		}
	}
}
