/*
 * Releases a series of spore explosions at random points on the field, using a separately loaded
 * spore-burst FS asset for damage, shots, radius and sound. Init loads and initialises that asset
 * and pre-sizes an object pool for its explosion prefab. Activate then queues a fixed-step
 * enumerator that blocks user input, fires the bursts one after another, re-enables input and
 * deactivates the skill. If the asset failed to load, Activate logs in debug builds and
 * deactivates straight away.
 */
using UnityEngine;

public class FullBloomSS : SpecialSkillBase {

    public int NumOfSporeBurst = 5;
    public int BurstGainPerLvl;
    public string SporeBurstFSSOName;
    public LayerMask SphereCastLayer;

    private SporeBurstFS _sporeBurst;
    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false) {
        return "Release " + (NumOfSporeBurst + BurstGainPerLvl * (skillLvl - 1)) + " Spore Bursts at random locations.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl) {
        base.Init(unitEntity, skillLvl);

        // Seeded from the unit index plus the setup's random seed, so burst positions come from
        // this unit's own generator and not a shared one.
        _random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
        _sporeBurst = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.fs, SporeBurstFSSOName) as SporeBurstFS;
        // A missing or wrongly typed asset leaves _sporeBurst null; Activate checks for this
        // before anything else runs.
        if (_sporeBurst == null) return;
        _sporeBurst.Init(unitEntity, 1);
        // The pool holds one explosion per burst at the current level, e.g. 5 bursts plus 1 per
        // level at level 3 gives 7.
        ObjectPoolManager.CreatePool(_sporeBurst.ExplosionPrefab.gameObject, NumOfSporeBurst + BurstGainPerLvl * (_skillLvl - 1));
    }

    public override void Activate() {
        base.Activate();

        if (_sporeBurst == null) {
            if (Debug.isDebugBuild) Debug.Log("Full Bloom Error. Unit does not have Spore burst FS attached");
            Deactivate();
            return;
        }

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    private System.Collections.IEnumerator ActivateEnumerator() {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
        // Same level formula as the description and the pool size, so what the text shows and what
        // is fired stay in step.
        int numOfBursts = NumOfSporeBurst + BurstGainPerLvl * (_skillLvl - 1);
        for (int burstCount = 0; burstCount < numOfBursts; burstCount++) {

            // Every burst after the first waits until more than 0.35 s of fixed steps has passed;
            // with a 0.02 s step that is 18 yields.
            if (burstCount > 0) {
                float t = 0;
                while (t <= 0.35f) {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }

            // Each burst picks a random point offset from the GameField origin and puts it at the
            // creep-unit depth; every shot of that burst lands on this same point.
            Vector3 burstPos = new Vector3(_random.Range(155, 900) + SolvaraMonoSingleton<GameField>.Instance.transform.position.x,
                                           _random.Range(250, 1200) + SolvaraMonoSingleton<GameField>.Instance.transform.position.y,
                                           LayerGuide.CREEP_UNITS_Z_POS);

            // A burst fires NumberOfShots explosions, with DelayBetweenShots of fixed-step waiting
            // before every shot except the first.
            for (int i = 0; i < _sporeBurst.NumberOfShots; i++) {

                if (i > 0) {
                    float t = 0;
                    while (t <= _sporeBurst.DelayBetweenShots) {
                        yield return null;
                        t += Time.fixedDeltaTime;
                    }
                }

                // If the caster is destroyed during a wait, the remaining shots of this burst are
                // skipped, and input is still re-enabled at the end.
                if (_unitEntity == null) break;

                if (_sporeBurst.ActivateSkillSfx != null) tk2dUIAudioManager.Instance.Play(_sporeBurst.ActivateSkillSfx);

                var go = ObjectPoolManager.InstantiateGO(_sporeBurst.ExplosionPrefab.gameObject, burstPos, Quaternion.identity);
                var explosion = go.GetComponent<ExplosionEntity>();
                // The callback runs before damage, hit count and hit delay are assigned, so those
                // three fields always end up with the FS values.
                if (_sporeBurst.OnInitialiseFSProjectile != null) _sporeBurst.OnInitialiseFSProjectile.Invoke(explosion);
                explosion.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, _sporeBurst.PercentageOfUnitAttack, _unitEntity);
                explosion.NumberOfHits = _sporeBurst.NumberOfHitsPerShot;
                explosion.DelayBetwHits = _sporeBurst.DelayBetweenHits;
                explosion.Init(_unitEntity, _sporeBurst.Radius, SphereCastLayer);
                explosion.VisualIntensity = _sporeBurst.VisualIntensity;
            }
        }

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;

        Deactivate();
    }
}
