/*
 * Base for special skills. Activate only sets an active flag, which IsActive reports. ActivateAura
 * spawns an optional pooled aura effect bound to the caster. Deactivate clears the flag, stops and
 * drops the aura, and in Coop or Duel mode resets the co-op timers.
 */
using UnityEngine;

/*
 * Base class for all Special Skills
 */
public abstract class SpecialSkillBase : ActivatedSkillBase
{
    /// <summary>
    /// A set of skill-type flags that can be combined, edited through the BitMask attribute.
    /// </summary>
    [BitMask(typeof(SSSkillType))]
    public SSSkillType SkillTypes;
    public UnitEntitySSAuraAnimationEffect AuraEffectPrefab;
    public int Cooldown = 1;
    
    protected bool _isActive;
    protected UnitEntitySSAuraAnimationEffect _auraEffect;

    protected SpecialSkillBase() { }
    
    public override bool IsActive
    { get { return _isActive; } }
    
    public void ActivateAura()
    {
        //Play Animation
        if (AuraEffectPrefab == null)
            return;

        // Skipped when no aura prefab is set; otherwise a pooled instance is taken and linked to
        // this skill's unit before it activates.
        var instance = ObjectPoolManager.InstantiateGO(AuraEffectPrefab.gameObject);
        _auraEffect = instance.GetComponent<UnitEntitySSAuraAnimationEffect>();
        _auraEffect.CasterUnit = _unitEntity;
        _auraEffect.Activate();
    }

    public override void Activate()
    {
        // Calls made while already active do nothing.
        if(_isActive) return;
        _isActive = true;
    }

    public virtual void Deactivate()
    {
        _isActive = false;
        if (_auraEffect != null)
        {
            _auraEffect.Deactivate();
            // Nulled so that a later Deactivate does not deactivate the same aura again.
            _auraEffect = null;
        }
        if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
            CoreGameManager.Instance.ResetCoOpTimers();
    }
}
