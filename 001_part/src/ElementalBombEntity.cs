/*
 * Plays element-coloured beam particles, then a bomb burst scaled to a radius, spawns a wave and a
 * hit effect, and applies one damage object prepared by the caller. Init stores the originator,
 * radius and damage object and queues ActivateCoroutine on the fixed-update controller; the
 * coroutine sequences the beam, burst and damage and then recycles the object. No area query is
 * made here, so whom the damage reaches is fixed by the caller's DamageObject.
 */
using UnityEngine;
using System.Collections;

public class ElementalBombEntity : SolvaraMonoBehaviour
{
    public AbilityHitEffect HitEffectPrefab;
    public ParticleSystem[] BeamParticleSys;
    public ParticleSystem BombParticleSys;
    public WaveProjectileEntity WaveProjectilePrefab;

    protected UnitEntity _originator;
    protected DamageObject _dmgObj;

    float _radius = 125f;

    public void Init(UnitEntity originator, float radius, DamageObject dmgObj)
    {
        _originator = originator;
        _dmgObj = dmgObj;
        _radius = radius;
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    IEnumerator ActivateCoroutine()
    {
        yield return null;

        if (Debug.isDebugBuild)
        {
            // In debug builds a square of half-side radius × 0.707 is drawn for one second; its
            // corners lie about one radius from the centre.
            float f = _radius * 0.707f;
            Debug.DrawLine(transform.position + new Vector3(-f, f), transform.position + new Vector3(f, f), Color.white, 1f);
            Debug.DrawLine(transform.position + new Vector3(f, f), transform.position + new Vector3(f, -f), Color.white, 1f);
            Debug.DrawLine(transform.position + new Vector3(f, -f), transform.position + new Vector3(-f, -f), Color.white, 1f);
            Debug.DrawLine(transform.position + new Vector3(-f, -f), transform.position + new Vector3(-f, f), Color.white, 1f);
        }

        for (int i = 0; i < BeamParticleSys.Length; i++)
        {
            BeamParticleSys[i].startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
            BeamParticleSys[i].Play();
        }

        float t = 0f;
        // Waits for the duration of the first beam system only, so BeamParticleSys needs at least
        // one entry.
        while (t <= BeamParticleSys[0].duration)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        BombParticleSys.transform.localScale = new Vector3(_radius * 0.707f, _radius * 0.707f, 1f);
        BombParticleSys.startSize = _radius * 2;
        BombParticleSys.startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
        BombParticleSys.Play(true);

        // The wave starts at the originator's position, not the bomb's, and gets radius / 40, e.g.
        // 3.125 for radius 125.
        GameObject waveGO = ObjectPoolManager.InstantiateGO(WaveProjectilePrefab.gameObject, _originator.transform.position, Quaternion.identity);
        WaveProjectileEntity waveSprite = waveGO.GetComponent<WaveProjectileEntity>();
        waveSprite.Init(_originator, _radius / 40f, 0.3f);

        GameObject go = ObjectPoolManager.InstantiateGO(HitEffectPrefab.gameObject);
        AbilityHitEffect hitEffect = go.GetComponent<AbilityHitEffect>();
        hitEffect.Activate(transform.position, _originator.AssignedUnitData.Elem, _radius / 2f);

        // Damage lands in the same step as the burst, wave and hit effect; the bomb's own
        // particles then play out before recycling.
        _originator.DealDamageToTargetInDmgObj(_dmgObj);

        t = 0f;
        while (t <= BombParticleSys.duration)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }
        ObjectPoolManager.RecycleToPool(gameObject);
    }
}
