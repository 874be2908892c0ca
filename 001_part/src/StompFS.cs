/*
 * Fires NumberOfShots pooled stomp explosions centred on the caster, one every DelayBetweenShots.
 * Each explosion is given its damage, hit count and hit delay, then handles its own hits within
 * Radius plus the caster's radius. IsActive is only a timer, which Activate sets from the same
 * delays.
 */
using UnityEngine;
using System.Collections;

public class StompFS : FriendshipSkillBase 
{
	public ModifierTypeEnum DamageModifier;
	public float PercentageOfUnitAttack;
	public float PercentGainPerLvl;
	public float Radius = 40f;
    public int NumberOfHitsPerShot = 3;
    public int NumberOfShots = 8;
    public float DelayBetweenHits = 0.05f;
    public float DelayBetweenShots = 0.05f;
    public bool ActivateOtherFS;
    public LayerMask SphereCastLayer;
    
    public StompEntity ExplosionPrefab;
    
	private float _activeTillTime;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		// Shows the total across every shot and hit: 8 shots × 3 hits × 0.5 at level 1 reads as
		// 1200%.
		return "Stomps on all enemies within a small radius, dealing " + (NumberOfShots * NumberOfHitsPerShot * (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of this unit's " + ModifierTypeHelper.ToString(DamageModifier) + " in damage to each enemy." + (ActivateOtherFS ? " Teammates in the radius have their support skills triggered." : string.Empty);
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
        ObjectPoolManager.CreatePool(ExplosionPrefab.gameObject, 10, false);
    }

    private IEnumerator ActivateEnumerator()
    {
        for (int i = 0; i < NumberOfShots; i++)
        {
            // The first stomp fires at once; only later shots wait.
            if (i > 0)
            {
                float t = 0;
                while (t <= DelayBetweenShots)
                {                    
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }
            // Stops the rest of the burst once the caster is gone, before its position is read.
            if (_unitEntity == null)
			{
				break;
			}
            if (ActivateSkillSfx != null)
            {
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            }

            GameObject go = ObjectPoolManager.InstantiateGO(ExplosionPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
            StompEntity explosion = go.GetComponent<StompEntity>();

            if (OnInitialiseFSProjectile != null)
            {
                OnInitialiseFSProjectile(explosion);
            }

            // Damage is worked out per shot at spawn time, from the caster and the level-scaled
            // percentage.
            explosion.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity);
            explosion.NumberOfHits = NumberOfHitsPerShot;
            explosion.DelayBetwHits = DelayBetweenHits;
            // The hit radius grows with the caster's own radius.
            explosion.Init(_unitEntity, Radius + _unitEntity.Radius, SphereCastLayer);
        }
    }
}
