/*
 * Lobs an element-tinted shell to a target point, then explodes it as a trigger sphere that hits
 * everything it overlaps one or more times. Init sets sizes, colours and damage and schedules the
 * coroutine. The coroutine moves the root in a straight line to the target while a child anchor
 * rises and falls, then enables the trigger and plays the effects. Trigger enter and exit
 * callbacks keep the list of overlapping colliders that each hit round walks. Rounds damage
 * enemies and can trigger friendly WanJiaQiu units, and the object returns to the pool 1.1 s after
 * the last round.
 */
using System.Collections.Generic;
using UnityEngine;

public class LobExplosionEntity : FriendshipSkillEntity
{
    public AudioClip ExplodeSfx;
    public Transform SpriteParentAnchor;
    [SerializeField]
    private SphereCollider _sphereCollider;

    [System.NonSerialized]
    public int NumberOfHits = 1;

    [System.NonSerialized]
    public float DelayBetwHits = 0.05f;

    [System.NonSerialized]
    public int Damage;
    /// <summary>
    /// LobUpheight, LobDuration, DelayBetwHits, ExplosionVisualIntensity and ActivateOthersFS are
    /// read by the coroutine, not by Init, while Init overwrites Damage and NumberOfHits.
    /// </summary>
    [System.NonSerialized]
    public float LobUpheight = 350f;

    [System.NonSerialized]
    public float LobDuration = 0.75f;
    [System.NonSerialized]
    public int ExplosionVisualIntensity = 1;
    [System.NonSerialized]
    public bool ActivateOthersFS;

    [SerializeField]
    protected ParticleSystem _glowPS;

    [SerializeField]
    protected ParticleSystem _wavePS;

    private Vector3 _targetPos;
    /// <summary>
    /// Holds the colliders currently inside the explosion trigger. It is cleared in Init and on
    /// recycle so a reused pooled instance starts empty.
    /// </summary>
    private List<Collider> _intersectedColliders = new List<Collider>(10);
    private Vector3 _initSpriteScale;

    public virtual void Init(UnitEntity originator, Vector3 targetPos, int damage, int numberOfHits, float explosionRadius, float bulletScaleFactor)
    {
        _originator = originator;

        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, 0f, 1f);

        Sprite.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);

        _sphereCollider.radius = explosionRadius;
        _sphereCollider.enabled = false;
        _targetPos = targetPos;
        Damage = damage;
        NumberOfHits = numberOfHits;
        // Keeps the unscaled size so OnObjPoolRecycle can undo the bulletScaleFactor multiply
        // before the next use.
        _initSpriteScale = Sprite.scale;
        Sprite.scale *= bulletScaleFactor;

        // Only the part of the radius beyond 280 sets the particle scale; it is floored at 1,
        // capped at 1000, then doubled. A radius of 300 gives 40, and a radius of 200 gives 2.
        float visualScale = Mathf.Clamp(explosionRadius - 280f, 1f, 1000f) * 2f;
        if (ParticleSys != null)
        {
            ParticleSys.transform.localScale = new Vector3(visualScale, visualScale, 1f);
            ParticleSys.startSize = explosionRadius * 3.5f;
            ParticleSys.startColor = SolvaraColor.ElementColor1[(int)_originator.AssignedUnitData.Elem];
        }
        if (_glowPS != null)
        {
            _glowPS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
            _glowPS.startSize = explosionRadius * 2.5f;
            if (ParticleSys == null)
            {
                // Falls back to the glow system so the coroutine still has a system to play.
                ParticleSys = _glowPS;
            }
        }
        if (_wavePS != null)
        {
            _wavePS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
        }
        _intersectedColliders.Clear();

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    public override void OnObjPoolRecycle()
    {
        if (Sprite != null)
        {
            Sprite.scale = _initSpriteScale;
        }

        _intersectedColliders.Clear();

        base.OnObjPoolRecycle();
    }

    private System.Collections.IEnumerator ActivateCoroutine()
    {
        Go.to(transform, LobDuration, new TweenConfig().localPosition(_targetPos));

        float upHeight = LobUpheight;
        SpriteParentAnchor.localPosition = Vector3.zero;
        // The two additive moves cancel out, so the anchor ends where it started while the root
        // travels. The rise eases out over the first half and the fall eases in over the second.
        Go.to(SpriteParentAnchor, LobDuration * 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0, upHeight, 0))).setEaseType(EaseType.QuadOut));
        Go.to(SpriteParentAnchor, LobDuration * 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0, -upHeight, 0))).setEaseType(EaseType.QuadIn).setDelay(LobDuration * 0.5f));

        float timeElapsed = 0f;
        while (timeElapsed <= LobDuration)
        {
            yield return null;
            timeElapsed += Time.fixedDeltaTime;
        }

        _sphereCollider.enabled = true;
        ParticleSys.Play();
        _wavePS.Emit(ExplosionVisualIntensity);
        tk2dUIAudioManager.Instance.Play(ExplodeSfx);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, 0.6f, 0f);

        yield return null; // wait a frame for _intersectedColliders to be filled

        // Each round hits every listed collider. The before and after callbacks are passed true
        // only in the last round.
        for (int i = 0; i < NumberOfHits; i++)
        {
            for (int j = 0; j < _intersectedColliders.Count; j++)
            {
                Collider other = _intersectedColliders[j];

                UnitEntity unitEntity = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(other);

                if (unitEntity == null)
                {
                    continue;
                }

                // Friendly units are only acted on when ActivateOthersFS is set; otherwise the
                // team check in the else branch skips them.
                if (ActivateOthersFS && unitEntity.TeamIndex == _originator.TeamIndex)
                {
                    WanJiaQiu wanjiaQiu = unitEntity as WanJiaQiu;
                    if (wanjiaQiu != null)
                    {
                        wanjiaQiu.ActivateFriendSkill(_originator);
                    }
                }
                else if (unitEntity.TeamIndex != _originator.TeamIndex)
                {
                    Vector2 pointRef = other.ClosestPointOnBounds(transform.position);

                    DamageObject dmgObj = _originator.CreateDamageObj(unitEntity, pointRef, Damage, DamageType.FS);

                    if (BeforeFSDamageTarget != null)
                    {
                        BeforeFSDamageTarget(this, dmgObj, i == NumberOfHits - 1 ? true : false);
                    }

                    _originator.DealDamageToTargetInDmgObj(dmgObj);

                    if (AfterFSDamageTarget != null)
                    {
                        AfterFSDamageTarget(this, dmgObj, i == NumberOfHits - 1 ? true : false);
                    }

                    CreateHitEffect(dmgObj);
                }
            }

            timeElapsed = 0f;
            while (timeElapsed <= DelayBetwHits)
            {
                yield return null;
                timeElapsed += Time.fixedDeltaTime;
            }
        }

        ObjectPoolManager.RecycleToPool(gameObject, 1.1f);
    }

    private void OnTriggerEnter(Collider other)
    {
        _intersectedColliders.Add(other);
    }

    /// <summary>
    /// Removing on exit means units that leave the sphere between rounds are not hit in later
    /// rounds.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        _intersectedColliders.Remove(other);
    }
}
