/*
 * Lets Egg Bomb support projectiles heal teammates they reach, each with a seeded chance. Init
 * attaches HandleOnInitialiseProjectile to the player's FS skill when it is an EggBombFS, or to
 * each EggBombFS among a creep's skills. Each new projectile then routes the units it finds to
 * HandleFindTargetsInFSEntity until cleanup unhooks both handlers.
 */
using UnityEngine;

public class EasterBlessingPS : PassiveSkillBase
{
    public float PercentChance;
    public float ChanceGainPerLvl = 1;
    public float PercentToHeal = 0.5f;
    UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return (PercentChance + ChanceGainPerLvl * (skillLvl - 1)).ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE) +
            " chance for teammates in the Egg Bomb's explosion radius to heal by " +
            PercentToHeal.ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE) + " of each unit's REC.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
        WanJiaQiu userUnit = unitEntity as WanJiaQiu;
        if (userUnit != null)
        {
            // A player unit whose FS skill is not an EggBombFS logs an error and returns before
            // the removal hook is added.
            if (userUnit.FSSkill as EggBombFS != null)
            {
                userUnit.FSSkill.OnInitialiseFSProjectile += HandleOnInitialiseProjectile;
            }
            else
            {
                Debug.LogError("Assigning PS on non related FS");
                return;
            }
        }
        else
        {
            CreepUnit creep = unitEntity as CreepUnit;
            // Creep skills of other types are skipped silently, so a creep with no Egg Bomb gets
            // no effect.
            for (int i = 0; i < creep.FSSkills.Length; i++)
            {
                if (creep.FSSkills[i] as EggBombFS != null)
                {
                    creep.FSSkills[i].OnInitialiseFSProjectile += HandleOnInitialiseProjectile;
                }
            }
        }
        unitEntity.OnRemoveFromGame += HandleOnDeath;
    }

    private void HandleOnDeath(UnitEntity unit)
    {
        // Removes only this handler itself.
        _unitEntity.OnRemoveFromGame -= HandleOnDeath;
    }

    void HandleOnInitialiseProjectile(FriendshipSkillEntity obj)
    {
        obj.FindUnitsInFS += HandleFindTargetsInFSEntity;
        obj.OnCleanUp += HandleFSEntityCleanUp;
    }

    void HandleFSEntityCleanUp(FriendshipSkillEntity obj)
    {
        obj.FindUnitsInFS -= HandleFindTargetsInFSEntity;
        obj.OnCleanUp -= HandleFSEntityCleanUp;
    }

    void HandleFindTargetsInFSEntity(FriendshipSkillEntity fsEntity, UnitEntity unitEntity)
    {
        // Rolls once per unit found, and the heal happens only when roll <= chance, so enemies
        // also use up rolls before the team check.
        if (PercentChance + ChanceGainPerLvl * (_skillLvl - 1) < _random.Range(0f, 1f))
        {
            return;
        }

        if (unitEntity.TeamIndex == _unitEntity.TeamIndex)
        {
            // Heals from the target's own REC, not the owner's, and PercentToHeal does not scale
            // with level. For example, TotRec 300 at 0.5 heals 150.
            int healAmt = Mathf.FloorToInt(unitEntity.TotRec * PercentToHeal);
            unitEntity.RecoverHealth(_unitEntity, this, healAmt);
        }
    }
}
