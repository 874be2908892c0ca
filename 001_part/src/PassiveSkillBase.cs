/*
 * Base class for all Passive Skills. A passive has no Activate: its Init hooks the owner's
 * callbacks and the skill reacts to them.
 */
public abstract class PassiveSkillBase : SkillBase
{
}
