/*
 * Special skill that fires a level-scaled number of light waves from the caster in spread-out
 * random directions. Input stays off until every wave has finished. Init fills pools for the waves
 * and the song particles and seeds a random generator from the unit index and the match seed.
 * Activate queues ActivateCoroutine on the fixed-update controller. The coroutine plays the song,
 * launches one wave every couple of fixed steps, then polls the spawned waves until all are
 * inactive before deactivating the skill and restoring input. Each wave's damage comes from 50% of
 * the caster's REC.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
/// <summary>
/// Special Skill for unit "Corona".
/// </summary>
public class PurgingSongSS : SpecialSkillBase
{
    public BezierWaveProjectileEntity BezierWavePrefab;
    public float Scale = 1f;
    public ParticleSystem SongPS;
    public int NumShots = 5;
    public int ShotsGainPerLvl = 1;

    private UnityRandom _random;
    private List<BezierWaveProjectileEntity> _activeEntities = new List<BezierWaveProjectileEntity>(10);
    private float _percentOfUnitAtk;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Fires " + (NumShots + ShotsGainPerLvl * (skillLvl - 1)).ToString() + " crescents of pure light that surge in random directions, damaging enemies based on 50% of this unit's REC.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        // The pool size equals the shot count at this level, for example 5 + 1 * 2 = 7 at level 3.
        ObjectPoolManager.CreatePool(BezierWavePrefab.gameObject, NumShots + ShotsGainPerLvl * (skillLvl - 1), false);
        ObjectPoolManager.CreatePool(SongPS.gameObject, 1, false);

        // The seed combines the unit index and the match seed, so the angle picks repeat for the
        // same setup.
        _random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);         
    }

    public override void Activate()
    {
        base.Activate();

		ObjectPoolManager.CreatePool(BezierWavePrefab.gameObject, NumShots + ShotsGainPerLvl * (_skillLvl - 1), false);
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    private IEnumerator ActivateCoroutine()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        GameObject go = ObjectPoolManager.InstantiateGO(SongPS.gameObject, new Vector3(_unitEntity.transform.position.x, _unitEntity.transform.position.y, _unitEntity.transform.position.z + 0.1f), Quaternion.identity);
        ParticleSystem song = go.GetComponent<ParticleSystem>();
        song.Play(); 

        // This must match the count used for the pool and the description so each shot gets a
        // pooled wave.
        int totalShots = NumShots + ShotsGainPerLvl * (_skillLvl - 1);
        float[] angles = new float[totalShots];
        for (int i = 0; i < totalShots; ++i)
        {
            // Each shot gets its own slice of the circle. With 5 shots, slice 2 spans 144 to 216
            // degrees, so the directions stay spread out while still being random.
            angles[i] = _random.Range(i * 360f / totalShots, (i + 1) * 360f / totalShots);
        }
        // The slices are drawn in shuffled order so that consecutive shots don't sweep around the
        // circle. The order comes from the shared UnityRandom.Instance, not from the seeded
        // generator.
        URandom.ShuffleBagCollection<float> bag = UnityRandom.Instance.ShuffleBag(angles);
        
        for (int i = 0; i < totalShots; ++i)
        {
            float angle = bag.Next();
            // This rotates the up vector about the z axis; an angle of 90 degrees gives a facing
            // of (-1, 0).
            Vector2 facing = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up;
            GameObject bezierGO = ObjectPoolManager.InstantiateGO(BezierWavePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler(0f, 0f, angle));
            BezierWaveProjectileEntity bezierWave = bezierGO.GetComponent<BezierWaveProjectileEntity>();
            _activeEntities.Add(bezierWave);
            bezierWave.Init(
                _unitEntity,
                null,
                facing,
                1000f,
                ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.REC, 0.5f, _unitEntity),
                Scale,
                0.0f,
                false);

            // With a fixed step of 0.02 s this waits two fixed steps between shots, because t
            // equals 0.02 after the first step and the test is inclusive.
            float t = 0;
            while (t <= 0.02f)
            {
                yield return Utility.WaitForFixedUpdate;
                t += Time.fixedDeltaTime;
            }
        }			

        song.Stop();
        ObjectPoolManager.RecycleToPool(song.gameObject);

        // This polls every fixed step. A wave counts as finished once its GameObject is inactive.
        bool anyStrikesActive = true;
        while (anyStrikesActive)
        {
            anyStrikesActive = false;
            for (int i = 0; i < _activeEntities.Count; ++i)
            {
                if (_activeEntities[i].gameObject.activeSelf)
                {
                    anyStrikesActive = true;
                    break;
                }
            }
            yield return Utility.WaitForFixedUpdate;
        }

        Deactivate();

        // The list is cleared after Deactivate so the next activation starts with no stale waves.
        _activeEntities.Clear();
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }
}
