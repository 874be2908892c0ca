/*
 * Runs a spinning twister that works in one of two ways. With a fade time it stays in place and
 * fades out; without one it travels, and can zigzag, until it leaves the play area or ten seconds
 * pass. Init sets up the collider, colours and particle sprites and schedules
 * EmitTwisterCoroutine. Each unit of another team that enters the trigger starts its own
 * DamageCoroutine of NumOfHits hits, and CleanUp ends the twister once through the _isActive flag.
 * OnDisable stops the spin tween and clears the velocity for pooled reuse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TwisterProjectileEntity : FriendshipSkillEntity {
    [SerializeField]
    protected SphereCollider _sphereCollider;
    public tk2dSprite[] TwisterParticleSprites;

    private float _speed;
    private Vector2 _curDirection;
    private bool _perturb;
    private float _radius;
    private float _fadeOutTime;
    private float _percentOfUnitAtk;
    private DamageType _damageType;
    private Tween _rotationTween;
    private bool _isActive;
    [System.NonSerialized]
    public int NumOfHits = 1;
    [System.NonSerialized]
    public float DelayBetwHits = 0.05f;

    public virtual void Init(UnitEntity originator, float speed, Vector2 initDir, float radius, float fadeOutTime,
        DamageType damageType, float percentOfAtk = 0f, string particleSpriteName = null, bool perturb = false) {
        _originator = originator;
        // The trigger radius is 108 per unit of radius: a radius of 1.5 gives a trigger radius of
        // 162, while the sprite scales to 1.5.
        _sphereCollider.radius = radius*108;
        _damageType = damageType;
        _radius = radius;
        _fadeOutTime = fadeOutTime;
        _percentOfUnitAtk = percentOfAtk;
        _speed = speed;
        _curDirection = initDir;
        _perturb = perturb;
        Sprite.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
        if (ParticleSys != null) {
            ParticleSys.startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
        }
        Sprite.transform.localScale = Vector3.zero;

        // A null name hides every particle sprite; otherwise each one shows the given sprite in
        // white.
        if (particleSpriteName == null) {
            for (int i = 0; i < TwisterParticleSprites.Length; i++) {
                TwisterParticleSprites[i].gameObject.SetActive(false);
            }
        } else {
            for (int i = 0; i < TwisterParticleSprites.Length; i++) {
                TwisterParticleSprites[i].gameObject.SetActive(true);
                TwisterParticleSprites[i].SetSprite(particleSpriteName);
                TwisterParticleSprites[i].color = Color.white;
            }
        }

        _isActive = true;
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(EmitTwisterCoroutine());
    }

    private IEnumerator EmitTwisterCoroutine() {
        Sprite.transform.localRotation = Quaternion.identity;
        Go.to(Sprite.transform, .3f, new TweenConfig().scale(new Vector3(_radius, _radius, 1f)).setEaseType(EaseType.QuadOut));
        _rotationTween = Go.to(Sprite.transform, 0.4f, new TweenConfig().localRotation(new Vector3(0f, 0f, 360f)).setIterations(-1));

        // Particles play only for damage types other than FS.
        if (ParticleSys != null && _damageType != DamageType.FS) {
            ParticleSys.Play();
        }

        if (_fadeOutTime > 0f) {
            // Stays fully visible for two thirds of the fade time and fades over the last third;
            // the wait adds 0.1 s so the fade completes before cleanup.
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, 
                _fadeOutTime*.33f, Sprite.color.a, 0f, null, _fadeOutTime*.67f);
            float t = 0f;
            while (t <= _fadeOutTime + .1f) {
                yield return null;
                t += Time.fixedDeltaTime;
            }

            CleanUp();
        } else {
            float initTime = Time.fixedTime;
            float perturbTime = .25f;
            // The first heading is rotated 30 degrees from the given direction.
            GetComponent<Rigidbody>().velocity = Quaternion.Euler(0, 0, 30f) * _curDirection * _speed;
            bool positive = false;
            while (_isActive) {
                // The bounds are a fixed area from 0 to 1200 by 0 to 2000. Leaving it or running
                // past 10 s ends the twister, and CleanUp ignores repeat calls.
                if (transform.position.x < 0f || transform.position.x > 1200 || transform.position.y < 0 || transform.position.y > 2000) {
                    CleanUp();
                }

                if (Time.fixedTime - initTime > 10f) {
                    CleanUp();
                }

                perturbTime -= Time.fixedDeltaTime;
                // The heading starts at +30 degrees, switches to -30 after 0.25 s, then alternates
                // every 0.5 s.
                if (_perturb && perturbTime < 0f) {
                    perturbTime = .5f;
                    GetComponent<Rigidbody>().velocity = Quaternion.Euler(0, 0, positive? 30f : -30f) * _curDirection * _speed;
                    positive = !positive;
                }

                // The loop exits after the step in which CleanUp clears _isActive.
                yield return Utility.WaitForFixedUpdate;
            }
        }
    }

    private void OnDisable() {
        if (_rotationTween != null) {
            _rotationTween.destroy();
        }

        GetComponent<Rigidbody>().velocity = Vector3.zero;
    }

    private void OnTriggerEnter(Collider other) {
        // Ignores contacts after cleanup, and damages only when _percentOfUnitAtk is positive.
        if (!_isActive) return;
        var unit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(other);
        if (unit != null && unit.TeamIndex != _originator.TeamIndex &&
            _percentOfUnitAtk > 0f) {
            SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(DamageCoroutine(unit));
        }
    }

    /// <summary>
    /// Runs separately for each unit that enters, so a unit that re-enters starts another sequence;
    /// the hooks never receive a last-hit flag.
    /// </summary>
    private IEnumerator DamageCoroutine(UnitEntity unit) {
        for (int i = 0 ; i < NumOfHits; i++) {
            DamageObject dmgObj = _originator.CreateDamageObj(unit, unit.transform.position,
                                                _percentOfUnitAtk, _damageType);

            if (BeforeFSDamageTarget != null) {
                BeforeFSDamageTarget(this, dmgObj, false);
            }

            _originator.DealDamageToTargetInDmgObj(dmgObj);

            if (AfterFSDamageTarget != null) {
                AfterFSDamageTarget(this, dmgObj, false);
            }

            CreateHitEffect(dmgObj);
            float t = 0f;
            while (t <= DelayBetwHits) {
                yield return null;
                t += Time.fixedDeltaTime;
            }
        }
    }

    protected virtual void CleanUp() {
        // The guard makes CleanUp run only once, even though the travel loop can call it twice in
        // the same step.
        if (!_isActive) return;
        _isActive = false;

        if (ParticleSys != null) {
            ParticleSys.Stop();
            // Delays recycling by the particle lifetime so that particles already emitted can
            // finish.
            ObjectPoolManager.RecycleToPool(gameObject, ParticleSys.startLifetime);
        } else {
            ObjectPoolManager.RecycleToPool(gameObject);
        }
    }
}
