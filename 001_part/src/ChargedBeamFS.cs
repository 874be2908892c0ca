/*
 * Fires beam projectiles from the caster in one or more waves, either spread evenly around it or
 * aimed at a random enemy, and for creep casters shows warning strips a turn ahead. Init builds
 * the beam pool and a seeded random source, and for a CreepUnit it subscribes to turn changes and
 * removal. On a turn change where this skill's cooldown slot reads 1, HandleOnTurnChange spawns
 * one indicator per shot direction into _curEntities. ActivateEnumerator, which the fixed-update
 * controller runs after Activate, first cleans up and clears those indicators and then fires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChargedBeamFS : FriendshipSkillBase
{
    public int NumberOfHitsPerShot = 3;
    public int NumberOfShots = 8;
    public int NumberOfWaves = 1;
    public float DelayBetweenHits = 0.05f;
    public float DelayBetweenWaves = 0.5f;
    public float DelayBetweenShots = 0.0f;
    public float Radius = 40f;
    public float PercentageOfUnitAttack = 0f;
    public float PercentGainPerLvl = 0f;
    public float AngleOffset = 0;
    public bool Direct = false;
    public BeamProjectileEntity BeamSpritePrefab;
    public WarningIndicatorEntity WarningIndicatorPrefab;

    private float _activeTillTime = 0f;
    private List<WarningIndicatorEntity> _curEntities = new List<WarningIndicatorEntity>();
    /// <summary>
    /// The source is seeded from the unit index plus the game seed, so the same values give the
    /// same sequence of Direct targets.
    /// </summary>
    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // The count is shots times waves, and the percent is per beam summed over its hits, so 0.2
        // per hit with 3 hits shows 60%.
        return string.Format("Shoots {0}{1} each dealing {2} of ATK as damage.", NumberOfShots * NumberOfWaves, NumberOfShots * NumberOfWaves > 1 ? " energy beams" : " energy beam", ((PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl - 1))) * NumberOfHitsPerShot).ToString("#0.#%"));
    }

    public override bool IsActive
    {
        get
        {
            return Time.time < _activeTillTime;
        }
    }

    public override void Activate()
    {
        base.Activate();

        // The window is the wave gaps plus every wave's hit delays plus 0.5 s. The defaults (1
        // wave, 3 hits, 0.05 s) give 0 + 0.15 + 0.5 = 0.65 s.
        _activeTillTime = Time.time + ((NumberOfWaves - 1) * DelayBetweenWaves) + ((NumberOfWaves * NumberOfHitsPerShot) * DelayBetweenHits) + 0.5f;

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(BeamSpritePrefab.gameObject, NumberOfShots * NumberOfWaves);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        CreepUnit cU = unitEntity as CreepUnit;
        if (cU == null)
            return;

        cU.OnRemoveFromGame += HandleOnDeath;

        SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged += HandleOnTurnChange;

        ObjectPoolManager.CreatePool(WarningIndicatorPrefab.gameObject, 5);
    }

    void OnDestroy()
    {
        // The Unity bool check skips unsubscribing once the manager reference is gone.
        if (SolvaraMonoSingleton<CoreGameManager>.Reference)
        {
            SolvaraMonoSingleton<CoreGameManager>.Reference.OnTurnChanged -= HandleOnTurnChange;
        }
    }

    void HandleOnTurnChange()
    {
        if (!_unitEntity)
            return;

        int fsIdx = -1;

        // need to check cd
        CreepUnit creepUnit = _unitEntity as CreepUnit;
        if (!creepUnit)
            return;

        // Finds this skill's slot in the creep's FSSkills so that its cooldown entry can be read;
        // if no slot matches, the handler returns.
        for (int i = 0; i < creepUnit.FSSkills.Length; i++)
        {
            if (creepUnit.FSSkills[i].Equals(this))
            {
                fsIdx = i;
                break;
            }
        }

        if (fsIdx < 0)
            return;

        // Indicators appear only on the turn when this slot's cooldown reads exactly 1.
        if (creepUnit.AttackSkillsCooldown[fsIdx] != 1)
            return;

        // Directions are spread evenly over 360°. With 8 shots the steps are 45°, giving
        // AngleOffset, +45 and so on up to +315, which matches the non-Direct beam angles.
        float angleIncrements = 360f / NumberOfShots;
        float curAngle = AngleOffset;
        for (int i = 0; i < NumberOfShots; i++)
        {
            Vector2 targetDir = (Quaternion.AngleAxis(curAngle, Vector3.forward) * Vector3.up);
            Vector3 warningIndicatorPos = _unitEntity.transform.position;
            warningIndicatorPos.z += 1f;
            // Atan2 of the rotated up vector, minus 90, returns curAngle, so each strip faces its
            // beam. For example, curAngle 0 gives direction (0,1), Atan2 gives 90°, and the
            // rotation is 0.
            WarningIndicatorEntity temp = (WarningIndicatorEntity)Instantiate(WarningIndicatorPrefab, warningIndicatorPos, Quaternion.Euler(0f, 0f, (Mathf.Atan2(targetDir.y, targetDir.x) * Mathf.Rad2Deg) - 90));
            // The strip is twice the beam radius wide and 2000 long, and it is shifted along its
            // own direction by the unit's radius.
            temp.IndicatorSprite.dimensions = new Vector2(Radius * 2, 2000f);
            temp.IndicatorSprite.transform.localPosition = new Vector3(0f, _unitEntity.AssignedUnitData.Radius, 0f);
            temp.transform.parent = creepUnit.transform;
            temp.MasksGO.SetActive(false);

            _curEntities.Add(temp);

            curAngle += angleIncrements;
        }

        // Every listed indicator is activated, including any still held from an earlier turn.
        for (int i = 0; i < _curEntities.Count; i++)
        {
            // run sequence charge then fire
            _curEntities[i].Activate(0.1f, 0.5f);
        }
    }

    void HandleOnDeath(UnitEntity unit)
    {
        for (int i = 0; i < _curEntities.Count; i++)
        {
            if (_curEntities[i] == null)
                continue;

            _curEntities[i].transform.parent = null;
            _curEntities[i].CleanUp();
        }
        _curEntities.Clear();

        SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged -= HandleOnTurnChange;
    }

    IEnumerator ActivateEnumerator()
    {
        // Indicators are removed before firing, so none remain once the beams go out.
        for (int i = 0; i < _curEntities.Count; i++)
        {
            _curEntities[i].CleanUp();
        }
        _curEntities.Clear();

        float angleIncrements = 360f / NumberOfShots;
        UnitEntity target = null;
        if (Direct)
        {
            int opposingTeam = SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);

            UnitEntity[] targets = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(opposingTeam);

            if (targets.Length > 0)
            {
                // The code makes one random pick, then up to 50 more while the picked slot is
                // null. If every pick is null, Direct firing stops at the first shot.
                target = targets[_random.Range(0, targets.Length)];
            }
            for (int i = 0; i < 50 && target == null && targets.Length > 0; i++)
            {
                target = targets[_random.Range(0, targets.Length)];
            }
        }

        for (int waveNum = 0; waveNum < NumberOfWaves; waveNum++)
        {
            if (waveNum > 0)
            {
                float elapsed = 0f;
                while (elapsed <= DelayBetweenWaves)
                {
                    yield return null;
                    elapsed += Time.fixedDeltaTime;
                }
            }

            if (_unitEntity == null)
                break;

            float curAngle = AngleOffset;
            for (int bulletNum = 0; bulletNum < NumberOfShots; bulletNum++)
            {
                if (Direct)
                {
                    if (target == null)
                        yield break;
                    Vector2 dir = target.transform.position - _unitEntity.transform.position;
                    // Vector2.Angle gives an unsigned 0..180. Negating it when the target lies to
                    // the right makes the Z rotation turn up toward the target, so a target
                    // straight to the right gives 90, flipped to -90. Every shot recomputes this,
                    // so in Direct mode AngleOffset and the increments have no effect.
                    curAngle = Vector2.Angle(dir, Vector2.up);
                    if (dir.x > 0)
                    {
                        curAngle = -curAngle;
                    }
                }

                if (ActivateSkillSfx != null)
                    tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);

                GameObject go = ObjectPoolManager.InstantiateGO(BeamSpritePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler(0f, 0f, curAngle));
                BeamProjectileEntity beam = go.GetComponent<BeamProjectileEntity>();

                if (OnInitialiseFSProjectile != null)
                    OnInitialiseFSProjectile((FriendshipSkillEntity)beam);

                // Damage is floored to a whole number from the caster's TotAtk at fire time, so
                // changes during later waves apply.
                beam.Damage = Mathf.FloorToInt((PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl - 1))) * _unitEntity.TotAtk);
                beam.NumberOfHits = NumberOfHitsPerShot;
                beam.DelayBetwHits = DelayBetweenHits;
                beam.Init(_unitEntity, Radius, DamageType.FS);
                curAngle += angleIncrements;

                if (DelayBetweenShots > 0)   // Time between bullets to next bullets
                {
                    float elapsed = 0f;
                    while (elapsed <= DelayBetweenShots)
                    {
                        yield return null;
                        elapsed += Time.fixedDeltaTime;
                    }
                }
            }
        }
    }
}
