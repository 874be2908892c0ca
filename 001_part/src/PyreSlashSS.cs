/*
 * Special skill that fires a level-scaled number of flame arcs from the caster in spread-out
 * random directions. Each arc deals damage from 50% of ATK, and input stays off until all arcs
 * have finished. Init fills the projectile pool and seeds a generator from the unit index and the
 * match seed. Activate queues ActivateCoroutine on the fixed-update controller. The coroutine
 * picks one random angle per equal slice of the circle, fires the arcs in shuffled order with a
 * short pause between them, then waits until every spawned arc is inactive before deactivating and
 * restoring input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
/// <summary>
/// Special Skill for unit "Agni".
/// </summary>
public class PyreSlashSS : SpecialSkillBase
{    
    public BezierWaveProjectileEntity BezierWavePrefab;   
    public float Scale = 1f;
    public int BaseFlameArcs = 1;
    public int ArcsGainPerLvl = 1;

    private UnityRandom _random;    
    private List<BezierWaveProjectileEntity> _activeEntities = new List<BezierWaveProjectileEntity>(10);

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Fires "+ (BaseFlameArcs + ArcsGainPerLvl * (skillLvl - 1)) +" crescents of flame that surge in random directions, damaging enemies for 50% of ATK.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        
        ObjectPoolManager.CreatePool(BezierWavePrefab.gameObject, BaseFlameArcs + ArcsGainPerLvl * (_skillLvl - 1), false);
        
        _random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);    
    }
    
    public override void Activate()
    {
        base.Activate();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    private IEnumerator ActivateCoroutine()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        // With the defaults this gives one arc at level 1 and two at level 2.
        int totalFlameArcs = BaseFlameArcs + ArcsGainPerLvl * (_skillLvl - 1);
        float[] angles = new float[totalFlameArcs];
        for (int i = 0; i < totalFlameArcs; ++i)
        {
            // With 4 arcs, arc 1 gets an angle between 90 and 180 degrees, so no two arcs share a
            // quarter of the circle.
            angles[i] = _random.Range(i * 360f / totalFlameArcs, (i + 1) * 360f / totalFlameArcs);
        }
        // The angles come from the seeded generator, while their firing order comes from the
        // shared UnityRandom.Instance.
        URandom.ShuffleBagCollection<float> bag = UnityRandom.Instance.ShuffleBag(angles);
        
        for (int i = 0; i < totalFlameArcs; ++i)
        {
            float angle = bag.Next();
            Vector2 facing = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up;
            GameObject bezierGO = ObjectPoolManager.InstantiateGO(BezierWavePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler(0f, 0f, angle));
            BezierWaveProjectileEntity bezierWave = bezierGO.GetComponent<BezierWaveProjectileEntity>();
            _activeEntities.Add(bezierWave);
            bezierWave.Init(
                _unitEntity,
                null,
                facing,
                1000f,
                ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, 0.5f, _unitEntity),
                Scale,
                0.0f,
                false);

            // Each yield adds one fixed step to t. At 0.02 s the loop exits when t reaches 0.04,
            // so two yields separate the shots.
            float t = 0;
            while (t <= 0.03f)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }
        }

        // Arcs that are already inactive stay in the list; the loop ends only when none of them is
        // active.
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
            yield return null;
        }

        Deactivate();

        // The list is cleared after Deactivate so the next activation polls only its own arcs.
        _activeEntities.Clear();
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }
}
