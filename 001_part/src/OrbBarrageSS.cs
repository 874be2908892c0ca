/*
 * Fires a stream of homing orbs from the caster at random enemies, each dealing a level-scaled
 * share of ATK plus a flat bonus per blessing. Activate reseeds the generator from the unit index
 * and the battle seed, so every activation draws the same target sequence, then queues
 * ReleaseOrbsCoroutine. The coroutine blocks input and spawns NumberOfOrbs pooled projectiles
 * about 0.05 seconds apart. It then waits until none of their GameObjects is active, calls
 * Deactivate and restores input.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OrbBarrageSS : SpecialSkillBase 
{
    public int DamagePerBlessing = 10;
    public int NumberOfOrbs;
    public float BasePercentage;
    public float PercentGainPerLvl = 0.5f;
    public AttributeEnum AttributeType;
    public HomingProjectileEntity HomingProjectilePrefab;
    public float VisualSize;
    UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Spawns 15 elemental orbs which home to random enemy units, each dealing " + (BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK in damage. +" + DamagePerBlessing + " damage per " + AttributeType.ToString().ToUpper() + " blessing.";
    }

    public override void Activate()
    {
        base.Activate();

        _random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ReleaseOrbsCoroutine());
    }

    IEnumerator ReleaseOrbsCoroutine()
    {
        List<HomingProjectileEntity> activeProjectiles = new List<HomingProjectileEntity>();
        CoreGameInputController.Instance.EnableUserInput = false;

        for (int n = 0; n < NumberOfOrbs; n++)
        {
            // Interval to release orbs
            if (n > 0)
            {
                float t = 0f;
                while (t <= 0.05f)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }

            // Release orb at a random unit
            int opposingTeam = CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
            UnitEntity[] targets = CoreGameManager.Instance.GetUnitsFromTeam(opposingTeam);

            UnitEntity target = null;
            if (targets.Length > 0)
            {
                // Team arrays can hold null slots, so a null pick is redrawn up to 50 more times
                // before the orb goes without a target.
                target = targets[_random.Range(0, targets.Length)];
            }

            int chance = 50;
            while (target == null && chance > 0 && targets.Length > 0)
            {
                target = targets[_random.Range(0, targets.Length)];
                chance--;
            }

            Vector2 facing = Vector2.zero;
            // If no target create a random direction
            if (target == null)
            {
                // With no target, the orb leaves in a random direction drawn from the seeded
                // generator.
                float angle = _random.Range(0, 360f);
                facing = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up;
            }
            else
            {
                // Each orb starts rotated 135 degrees off the line to its target, with the side
                // alternating by index, so even and odd orbs fan out to opposite sides.
                facing = Quaternion.AngleAxis(n % 2 == 0 ? 135 : -135, Vector3.forward) * (target.transform.position - _unitEntity.transform.position).normalized;
            }

            GameObject go = ObjectPoolManager.InstantiateGO(HomingProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
            HomingProjectileEntity projectile = go.GetComponent<HomingProjectileEntity>();
            projectile.Init(_unitEntity, target, facing, 
                700 /*This is pixels per second*/, 
                ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, BasePercentage + PercentGainPerLvl * (_skillLvl - 1), _unitEntity)
                , 30, 60, true, 0.0f, false, DamageType.FS);
            // This is a flat amount on top of the ATK-based damage: 3 blessings at 10 each add 30.
            projectile.DirectDamageIncrease = CalculateNumOfBlessing() * DamagePerBlessing;
            projectile.VisualSize = VisualSize;
            activeProjectiles.Add(projectile);
        }

        bool hasActive = true;
        // An orb counts as finished once its GameObject is inactive. The loop yields before
        // checking, so it runs at least one step later, even when NumberOfOrbs is 0.
        while (hasActive)
        {
            yield return null;
            hasActive = false;
            for (int i = 0; i < activeProjectiles.Count; i++)
            {
                if (activeProjectiles[i].gameObject.activeSelf)
                {
                    hasActive = true;
                    break;
                }
            }
        }
        Deactivate();
        CoreGameInputController.Instance.EnableUserInput = true;
    }

    int CalculateNumOfBlessing()
    {
        // Casts the caster to WanJiaQiu to read the blessing count that matches AttributeType. Any
        // other attribute value gives 0.
        switch (AttributeType)
        {
            case AttributeEnum.ATK:
                return (_unitEntity as WanJiaQiu).AssignedUserUnitData.AtkBless;
            case AttributeEnum.HP:
                return (_unitEntity as WanJiaQiu).AssignedUserUnitData.HpBless;
            case AttributeEnum.REC:
                return (_unitEntity as WanJiaQiu).AssignedUserUnitData.RecBless;
            case AttributeEnum.SPD:
                return (_unitEntity as WanJiaQiu).AssignedUserUnitData.SpdBless;
        }

        return 0;
    }
}
