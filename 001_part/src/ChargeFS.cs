/*
 * Gives a WanJiaQiu unit damage on collisions with enemy units. Init subscribes to the unit's
 * collision event and to the end of the player's turn, and Activate sets _enable. While the flag
 * is set, each collision spawns a hit effect, plays a sound and deals level-scaled FS damage,
 * until the turn end clears the flag.
 */
using UnityEngine;

public class ChargeFS : FriendshipSkillBase
{
    bool _enable = false;
    public float PercentageOfUnitAttack = 1.0f;
    public float PercentGainPerLvl = 0.1f;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Deals " + (PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of ATK as damage when bumped into enemies by other spheres.";
    }

    public override void Activate()
    {
        base.Activate();
        _enable = true;
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd += HandleOnTurnChanged;

        // The unit must be a WanJiaQiu, since the cast result is dereferenced without a check.
        WanJiaQiu userUnit = unitEntity as WanJiaQiu;
        userUnit.CollidedWithEnemyUnit += (UnitEntity obj, Vector2 boundsPos) =>
        {
            if (!_enable)
                return;

            if (userUnit.HitPrefab != null)
            {
                GameObject go = ObjectPoolManager.InstantiateGO(userUnit.HitPrefab, new Vector3(boundsPos.x, boundsPos.y, WanJiaQiu.HIT_EFFECT_Z_LAYER), Quaternion.identity);
                PooledAnimationEffect anim = go.GetComponent<PooledAnimationEffect>();
                anim.transform.position = new Vector3(boundsPos.x, boundsPos.y, WanJiaQiu.HIT_EFFECT_Z_LAYER);
                anim.Activate();
            }

            tk2dUIAudioManager.Instance.Play(userUnit.StrikeHitSfx);

            // The closure uses Init's skillLvl argument, so the percentage is fixed when Init
            // runs; a base of 1.0 with a gain of 0.1 at level 2 gives 1.1.
            DamageObject dmgObj = userUnit.CreateDamageObj(obj, boundsPos, PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl - 1)), DamageType.FS);
            userUnit.DealDamageToTargetInDmgObj(dmgObj);
        };
    }
    void HandleOnTurnChanged()
    {
        _enable = false;
    }
}
