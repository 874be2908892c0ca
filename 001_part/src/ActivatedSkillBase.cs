/*
 * Base class for the skills that are fired on demand: support skills (FS) and special skills (SS).
 */
public abstract class ActivatedSkillBase : SkillBase
{
    public abstract void Activate();
}
