using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A ring that grows from its originator over the whole field. Every unit it reaches is reported
/// once through WaveHitsUnit, and enemies take damage when the wave carries any; a final null
/// report marks the end of the wave before it goes back to the pool.
/// </summary>
public class WaveProjectileEntity : FriendshipSkillEntity
{
    /// <summary>
    /// Reach of the ring at scale 1: the sprite is 128 units across, so scale 28 covers the field.
    /// </summary>
    private static readonly float RADIUS_PER_SCALE = 64f;

    [NonSerialized]
    public int NumOfHits = 1;
    [NonSerialized]
    public float DelayBetwHits = 0.05f;

    public Action<UnitEntity> WaveHitsUnit;

    private float _dmgPercentOfAtk;
    private DamageType _dmgType;
    private List<UnitEntity> _unitsReached = new List<UnitEntity>(12);
    private int _runningHits;

    /// <summary>
    /// Grows to scaleTo over duration seconds. A healing wave is tinted green unless a colour is
    /// given and never deals damage; otherwise dmgPercentOfAtk of the originator's ATK hits each
    /// enemy reached, as special-skill damage when isSSDamage is set.
    /// </summary>
    public void Init(UnitEntity originator, float scaleTo, float duration, bool isHealingWave = false, Color? color = null, float dmgPercentOfAtk = 0f, bool isSSDamage = false)
    {
        _originator = originator;
        _dmgPercentOfAtk = isHealingWave ? 0f : dmgPercentOfAtk;
        _dmgType = isSSDamage ? DamageType.SS : DamageType.FS;
        _unitsReached.Clear();
        _runningHits = 0;

        if (color != null)
            _sprite.color = color.Value;
        else if (isHealingWave)
            _sprite.color = SolvaraColor.Green;

        if (ParticleSys != null)
            ParticleSys.Play();

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(GrowCoroutine(scaleTo, duration));
    }

    private IEnumerator GrowCoroutine(float scaleTo, float duration)
    {
        Vector3 centre = transform.position;
        float t = 0f;
        while (t < duration)
        {
            t += Time.fixedDeltaTime;
            float scale = Mathf.Lerp(0f, scaleTo, t / duration);
            transform.localScale = new Vector3(scale, scale, 1f);
            ReachUnits(centre, scale * RADIUS_PER_SCALE);
            yield return null;
        }

        // Waits for the last multi-hits to land before the end is reported.
        while (_runningHits > 0)
            yield return null;

        if (WaveHitsUnit != null)
            WaveHitsUnit(null);

        transform.localScale = Vector3.one;
        ObjectPoolManager.RecycleToPool(gameObject);
    }

    /// <summary>
    /// Every unit of every team whose centre is now inside the ring and was not reached before.
    /// </summary>
    private void ReachUnits(Vector3 centre, float radius)
    {
        CoreGameManager manager = SolvaraMonoSingleton<CoreGameManager>.Instance;
        for (int team = 0; team <= 2; team++)
        {
            UnitEntity[] units = manager.GetUnitsFromTeam(team);
            for (int i = 0; i < units.Length; i++)
            {
                UnitEntity unit = units[i];
                if (unit == null || _unitsReached.Contains(unit))
                    continue;

                Vector2 offset = unit.transform.position - centre;
                if (offset.magnitude > radius)
                    continue;

                _unitsReached.Add(unit);

                if (FindUnitsInFS != null)
                    FindUnitsInFS(this, unit);

                if (_originator != null && _dmgPercentOfAtk > 0f && unit.TeamIndex != _originator.TeamIndex)
                {
                    _runningHits++;
                    SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(HitCoroutine(unit));
                }

                if (WaveHitsUnit != null)
                    WaveHitsUnit(unit);
            }
        }
    }

    private IEnumerator HitCoroutine(UnitEntity target)
    {
        for (int n = 0; n < NumOfHits; n++)
        {
            if (n > 0)
            {
                float t = 0f;
                while (t <= DelayBetwHits)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }

            if (target == null || _originator == null)
                break;

            DamageObject dmgObj = _originator.CreateDamageObj(target, target.transform.position, _dmgPercentOfAtk, _dmgType);
            bool isLastHit = n == NumOfHits - 1;
            if (BeforeFSDamageTarget != null)
                BeforeFSDamageTarget(this, dmgObj, isLastHit);
            _originator.DealDamageToTargetInDmgObj(dmgObj);
            if (AfterFSDamageTarget != null)
                AfterFSDamageTarget(this, dmgObj, isLastHit);
        }

        _runningHits--;
    }
}
