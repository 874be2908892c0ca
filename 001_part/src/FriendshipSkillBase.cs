using System;
using UnityEngine;

/*
 * Base class for all Friendship (support) Skills. A player unit fires it when an ally bumps it;
 * a creep fires it as an attack when its cooldown runs out.
 */
public abstract class FriendshipSkillBase : ActivatedSkillBase
{
    public AudioClip ActivateSkillSfx;

    /// <summary>
    /// Called with every entity the skill spawns, before the entity starts, so passives can hook
    /// its damage callbacks.
    /// </summary>
    [NonSerialized]
    public Action<FriendshipSkillEntity> OnInitialiseFSProjectile;

    /// <summary>
    /// Seconds a creep waits after firing this skill before it fires its next ready attack in the
    /// same turn.
    /// </summary>
    public virtual float CreepNextAttackInSameTurnTimeDelay
    { get { return 1f; } }

    /// <summary>
    /// Subclasses call this first and then start their own effect; the base has nothing to run.
    /// </summary>
    public override void Activate()
    {
    }
}
