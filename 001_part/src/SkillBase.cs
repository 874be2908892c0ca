using UnityEngine;

/*
 * Base class for all skills (support, special and passive). Skills are assets: a unit loads one
 * through DynamicAssetsManager.LoadSkill and clones it, so each unit owns its own copy.
 */
public abstract class SkillBase : ScriptableObject
{
    protected UnitEntity _unitEntity;
    protected int _skillLvl;

    /// <summary>
    /// False by default. Skills that run over time report true while running, so the turn loop
    /// waits for them.
    /// </summary>
    public virtual bool IsActive
    { get { return false; } }

    public abstract string GetDescription(int skillLvl, bool creepVersion = false);

    /// <summary>
    /// Binds the clone to its owner. Subclasses call this first, then hook the owner's callbacks.
    /// </summary>
    public virtual void Init(UnitEntity unitEntity, int skillLvl)
    {
        _unitEntity = unitEntity;
        _skillLvl = skillLvl;
    }
}
