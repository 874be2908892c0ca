/*
 * Element-coloured goo area that deals no damage itself: it forwards trigger enter and exit events
 * to TriggerEnterAction and TriggerExitAction, set by its owner, and fades out and returns to the
 * pool when its originator is removed from the game.
 */
using UnityEngine;

public class GooEntity : FriendshipSkillEntity
{
    public System.Action<Collider> TriggerEnterAction;
    public System.Action<Collider> TriggerExitAction;

    public virtual void Init(UnitEntity originator)
    {
        _originator = originator;
        Sprite.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);

        if (ParticleSys != null)
        {
            ParticleSys.startColor = Sprite.color;
            ParticleSys.Play();
        }

        // Unsubscribed in HandleOnDeath, so the handler runs once per Init.
        _originator.OnRemoveFromGame += HandleOnDeath;
    }

    void HandleOnDeath(UnitEntity unit)
    {
        _originator.OnRemoveFromGame -= HandleOnDeath;

        Color destCol = Sprite.color;
        destCol.a = 0f;


        if (ParticleSys != null)
        {
            ParticleSys.Stop();
        }

        Go.to(Sprite, 0.5f, new TweenConfig().
            addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(destCol)).
            setEaseType(EaseType.QuadOut));

        // The recycle delay equals the 0.5-second fade, so the goo disappears only after fading
        // out.
        ObjectPoolManager.RecycleToPool(gameObject, 0.5f);
    }


    void OnTriggerEnter(Collider other)
    {
        WanJiaQiu wanJiaQiuCol = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderPlayerUnit(other);
        // Player units marked to ignore physics up to the current fixed-update frame are skipped,
        // as is every entry once the originator's HP is 0 or less; exits have no HP check.
        if (wanJiaQiuCol != null && wanJiaQiuCol.PhysicsIgnoreFrame >= SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.FrameCount)
        {
            return;
        }

        if (_originator && _originator.CurHp <= 0)
        {
            return;
        }

        if (TriggerEnterAction != null)
        {
            TriggerEnterAction(other);
        }
    }

    void OnTriggerExit(Collider other)
    {
        WanJiaQiu wanJiaQiuCol = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderPlayerUnit(other);
        if (wanJiaQiuCol != null && wanJiaQiuCol.PhysicsIgnoreFrame == Time.frameCount)
        {
            return;
        }

        if (TriggerExitAction != null)
        {
            TriggerExitAction(other);
        }
    }
}
