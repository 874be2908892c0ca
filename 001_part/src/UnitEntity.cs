/*
 * Holds a battle unit's team, index, data and level, derives its attack, HP, recovery and speed
 * from level-scaled data plus StatusController modifiers, and runs damage and healing between
 * units. Init must run first: it creates the StatusController that every Tot stat, damage and
 * healing path reads, starts the float and status-label coroutines, hooks press-and-hold input and
 * seeds the unit's random generator. Damage flows from CreateDamageObj on the attacker, through
 * the critical roll in DealDamageToTargetInDmgObj, to the target's TakeDamage. Before and after
 * hooks let handlers change the shared DamageObject between steps.
 */
using System;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[SelectionBase]
public abstract class UnitEntity : GameEntity
{
    #region Inspector Variables

    [SerializeField] protected MovementController _mvtControl;
    [SerializeField] protected SpriteRenderer _sprite;
    [SerializeField] protected SpriteRenderer _shadow;
    [SerializeField] protected Transform _spriteParentTransform;
    [SerializeField] protected Transform _floatSpriteTransform;
    [SerializeField] protected GameObject _statusDisplayRootNode;
    [SerializeField] protected TMPro.TextMeshPro _statusDisplayTextMesh;
    [SerializeField] protected tk2dSprite _statusDisplayArrow;
    [SerializeField] protected PooledAnimationEffect _animateIntoPlayParticlePrefab;
    [SerializeField] protected PooledAnimationEffect _animateDeathParticlePrefab;
    /// <summary>
    /// Spawned through ObjectPoolManager in DropCurrencyCoroutine, one instance per pile of
    /// currency.
    /// </summary>
    [SerializeField] private CurrencyDropEffect _currencyDropEffectPrefab;

    #endregion


    /// <summary>
    /// Created in Init and null until then, so the Tot stats, TakeDamage, RecoverHealth and
    /// CreateDamageObj all need Init to have run.
    /// </summary>
    protected StatusController _statusController;
    public StatusController StatusControl { get { return _statusController; } }
    public MovementController MovementControl { get { return _mvtControl; } }
    public TMPro.TextMeshPro StatusDisplayTextMesh { get { return _statusDisplayTextMesh; } }
    public tk2dSprite StatusDisplayArrow { get { return _statusDisplayArrow; } }
    public GameObject StatusDisplayRootNode { get { return _statusDisplayRootNode; } }
    public Transform SpriteParentTransform { get { return _spriteParentTransform; } }
    public Transform ShadowTransform { get { return _shadow.transform; } }
    public SpriteRenderer Sprite { get { return _sprite; } }
    public SpriteRenderer Shadow { get { return _shadow; } }

    #region Autoassigned Component MonoBehaviours

    /// <summary>
    /// The base class reports no collider; subclasses override it to supply one.
    /// </summary>
    public virtual Collider ColliderCast { get { return null; } }

    #endregion
    
    /// <summary>
    /// Storage and limits are left to subclasses; TakeDamage and RecoverHealth only add to it or
    /// subtract from it.
    /// </summary>
    public abstract int CurHp { get; set; }
    public virtual int UnitIdx { get { return _unitIdx; } }
    public int TeamIndex { get { return _teamIdx; } }
    public int Level { get { return (int) _unitLvl; } }

    /// <summary>
    /// Level-scaled base attack is the base plus the gain for each level above 1, floored. For
    /// example AtkBase 100, AtkGain 12.5 and level 5 give 100 + floor(50) = 150.
    /// </summary>
    public virtual int UAtk { get { return _unitData.AtkBase + Mathf.FloorToInt(_unitData.AtkGain * ((int) _unitLvl - 1)); } }
    /// <summary>
    /// Adds the flat status bonus and the part of the multiplier above 1, applied to the
    /// level-scaled base only, so the flat bonus is never multiplied. For example uAtk 150,
    /// AtkBonus 20 and AtkMult 1.5 give 150 + 20 + floor(75) = 245.
    /// </summary>
    public virtual int TotAtk
    {
        get
        {
            int result = 0;

            // Same formula as UAtk, worked out here directly. Change both together.
            int uAtk = _unitData.AtkBase + Mathf.FloorToInt(_unitData.AtkGain * ((int)_unitLvl - 1));
            result += uAtk;
            result += StatusControl.Parameters.AtkBonus;
            result += Mathf.FloorToInt(uAtk * (StatusControl.Parameters.AtkMult - 1f));

            // The clamp stops a large negative bonus or a multiplier below 0 from producing a
            // negative stat.
            return Mathf.Max(result, 0);
        }
    }
    public virtual int UHp { get { return _unitData.HPBase + Mathf.FloorToInt(_unitData.HPGain * ((int) _unitLvl - 1)); } }
    /// <summary>
    /// Follows the same base + bonus + (mult - 1) pattern as TotAtk, using the HP fields.
    /// </summary>
    public virtual int TotHp
    {
        get
        {
            int result = 0;

            // Same base/gain/level formula as UHp. Keep both in step.
            int uHp = _unitData.HPBase + Mathf.FloorToInt(_unitData.HPGain * ((int)_unitLvl - 1));
            result += uHp;
            result += StatusControl.Parameters.HpBonus;
            result += Mathf.FloorToInt(uHp * (StatusControl.Parameters.HpMult - 1f));

            return Mathf.Max(result, 0);
        }
    }
    public virtual int URec { get { return _unitData.RecBase + Mathf.FloorToInt(_unitData.RecGain * ((int) _unitLvl - 1)); } }
    /// <summary>
    /// Follows the same pattern as TotAtk, using the recovery fields.
    /// </summary>
    public virtual int TotRec
    {
        get
        {
            int result = 0;

            // Same formula as URec. Keep both in step.
            int uRec = _unitData.RecBase + Mathf.FloorToInt(_unitData.RecGain * ((int)_unitLvl - 1));
            result += uRec;
            result += StatusControl.Parameters.RecBonus;
            result += Mathf.FloorToInt(uRec * (StatusControl.Parameters.RecMult - 1f));

            return Mathf.Max(result, 0);
        }
    }
    public virtual int USpd { get { return _unitData.SpdBase + Mathf.FloorToInt(_unitData.SpdGain * ((int) _unitLvl - 1)); } }
    /// <summary>
    /// Follows the same pattern as TotAtk, using the speed fields.
    /// </summary>
    public virtual int TotSpd
    {
        get
        {
            int result = 0;

            // Same formula as USpd. Keep both in step.
            int uSpd = _unitData.SpdBase + Mathf.FloorToInt(_unitData.SpdGain * ((int)_unitLvl - 1));
            result += uSpd;
            result += StatusControl.Parameters.SpdBonus;
            result += Mathf.FloorToInt(uSpd * (StatusControl.Parameters.SpdMult - 1f));

            return Mathf.Max(result, 0);
        }
    }

    public UnitData AssignedUnitData { get { return _unitData; } }
    public virtual float Radius { get { return _unitData.Radius; } }
    public virtual float HalfHeight { get { return _unitData.Radius; } }
    /// <summary>
    /// The base class reports inactive; subclasses override this.
    /// </summary>
    public virtual bool IsActive { get { return false; } }

    #region Callbacks

    /// <summary>
    /// The hooks raised in this class run only when non-null and run synchronously. Handlers that
    /// receive a DamageObject can change it before the next step reads it.
    /// </summary>
    public System.Action AfterUpdateNewTurn;
    public Action<UnitEntity> AfterTurnEnds;
    public Action<DamageObject> BeforeTakingDamage;
    public Action<DamageObject> AfterTakingDamage;
    public Action<DamageObject> BeforeDamageTarget;
    public Action<DamageObject> AfterDamageTarget;
    public Action<SkillBase, int> BeforeRecoverHp;
    public Action<SkillBase, int> AfterRecoverHp;
    public System.Action OnCriticalStrike;
    public Action<Collider> AfterTriggerEnter;
    public Action<FriendshipSkillBase, UnitEntity> BeforeFSActivate;
    public Action<UnitEntity> AfterFSActivate;
    public Action<SpecialSkillBase> AfterSSActivate;
    public Action<UnitEntity, Vector2> CollidedWithEnemyUnit;
    public Action<UnitEntity, Vector2> CollidedWithUserUnit;
    public Action<Vector2> CollidedWithWall;
    public Action<float> OnUnitAttackMove;
    public Action<DamageObject> BeforeStrikeHit;
    public Action<DamageObject> AfterStrikeHit;
    public Action<UnitEntity> OnDeath;
    public Action<UnitEntity> OnRemoveFromGame;
    public Action<DepositEntity> BeforeActivateDeposit;

    #endregion
    
    /// <summary>
    /// Compares the unit's own element with the incoming one in a fixed cycle: Water beats Fire,
    /// Fire beats Nature, Nature beats Water, and Light and Dark beat each other. Any other
    /// pairing, or an element outside these five, returns false.
    /// </summary>
    public bool IsWeakToElement(ElementEnum elem)
    {
        switch (AssignedUnitData.Elem)
        {
            case ElementEnum.Dark:
                if (elem == ElementEnum.Light)
                {
                    return true;
                }
                break;
            case ElementEnum.Fire:
                if (elem == ElementEnum.Water)
                {
                    return true;
                }
                break;
            case ElementEnum.Nature:
                if (elem == ElementEnum.Fire)
                {
                    return true;
                }
                break;
            case ElementEnum.Light:
                if (elem == ElementEnum.Dark)
                {
                    return true;
                }
                break;
            case ElementEnum.Water:
                if (elem == ElementEnum.Nature)
                {
                    return true;
                }
                break;
            default:
                return false;
        }

        return false;
    }

    protected int _teamIdx;
    protected int _unitIdx;
    protected UnitData _unitData;
    /// <summary>
    /// Stored obscured and cast to int wherever a stat is derived.
    /// </summary>
    protected ObscuredInt _unitLvl;

    /// <summary>
    /// Kept so that a new hit can complete the running shake before it starts another.
    /// </summary>
    protected AbstractTween _hitTween;
    
    /// <summary>
    /// Seeded per unit in Init and used here only for critical rolls.
    /// </summary>
    private UnityRandom _random;

    /// <summary>
    /// While false, CycleStatusDisplayCoroutine hides the status label and waits.
    /// </summary>
    protected bool _displayStatuses = true;
    
    public void Init(int teamIdx, int unitIdx, UnitData unitData, int unitLvl)
    {
        _teamIdx = teamIdx;
        _unitIdx = unitIdx;
        _unitData = unitData;
        _unitLvl = unitLvl;
        // Hidden until the status cycle finds a status with a short form to show.
        _statusDisplayRootNode.SetActive(false);

        _statusController = new StatusController(this);

        StartCoroutine(FloatSpriteAnimationCoroutine());
        StartCoroutine(CycleStatusDisplayCoroutine());

        _uiItem.OnDown += HandleOnDown;
        _uiItem.OnDownAndHold += HandleOnDownAndHold;

        // The seed combines UnitIdx with the match seed, so each unit's critical rolls follow a
        // sequence fixed by those two values.
        _random = new UnityRandom(UnitIdx + CoreGameManager.Setup.RandomSeed);
    }

    /// <summary>
    /// Infinity means no press is in progress: the elapsed time comes out negative, so the hold
    /// threshold can't be reached until HandleOnDown records a real start.
    /// </summary>
    private float _startOfHoldTime = Mathf.Infinity;

    private void HandleOnDown()
    {
        _startOfHoldTime = Time.realtimeSinceStartup;
        SolvaraMonoSingleton<UIInfoHintTextController>.Instance.ShowHintText();
    }

    /// <summary>
    /// Runs while the press is held. It fills the hint by elapsed time over hold duration, resets
    /// if the pointer moves off this item, and after the full duration opens the description panel
    /// for this unit. For example a 0.5 s duration held for 0.25 s gives RevealPercent 0.5.
    /// </summary>
    private void HandleOnDownAndHold()
    {
        SolvaraMonoSingleton<UIInfoHintTextController>.Instance.RevealPercent = (Time.realtimeSinceStartup - _startOfHoldTime) / GameGlobals.PressAndHoldDuration;
        
        if (tk2dUIManager.Instance.HitUIItem != _uiItem)
        {
            _startOfHoldTime = Mathf.Infinity;
        }
        else if (Time.realtimeSinceStartup - _startOfHoldTime > GameGlobals.PressAndHoldDuration)
        {
            // Cancels any drag that began with this press so the panel opens without also moving a
            // unit.
            SolvaraMonoSingleton<CoreGameInputController>.Instance.CancelDrag();
            SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = null;
            SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowCoreGameUnit;
            SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UnitEntityToShow = this;
            SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn(0f);
            // Resetting the start time keeps the panel from reopening on later frames of the same
            // press.
            _startOfHoldTime = Mathf.Infinity;
            
            SolvaraMonoSingleton<UIInfoHintTextController>.Instance.HideHintText();
        }
    }

    /// <summary>
    /// Scales the current velocity, so 0.5 halves it. affectMoveTime is unused here and is left for
    /// overrides.
    /// </summary>
    public virtual void SetVelocityMultBasedOnCur(float mult01, bool affectMoveTime = false)
    {
        _mvtControl.velocity *= mult01;
    }

    public virtual void UpdateStartTurn()
    {
        // Status durations tick before the hook runs, so handlers see the updated statuses.
        StatusControl.UpdateDurationsAtStartTurn();
        
        if (AfterUpdateNewTurn != null)
        {
            AfterUpdateNewTurn();
        }
    }

    public virtual void UpdateEndTurn()
    {
        StatusControl.UpdateDurationsAtEndTurn();

        if (AfterTurnEnds != null)
        {
            AfterTurnEnds(this);
        }
    }

    /// <summary>
    /// Applies this target's reductions, then immunity, then the HP loss. Reductions go into
    /// AdditionalDmg, so OriginalDmg keeps the attacker's raw amount.
    /// </summary>
    public virtual void TakeDamage(DamageObject damage)
    {
        if (BeforeTakingDamage != null)
        {
            BeforeTakingDamage(damage);
        }

        // The percentage reduction is taken from the full damage, then the flat reduction. For
        // example 100 original plus 20 additional, with DmgReductionMult 0.25 and DmgReduction 10,
        // gives 20 - 30 - 10 = -20, so 80 damage lands.
        damage.AdditionalDmg -= Mathf.FloorToInt((damage.OriginalDmg + damage.AdditionalDmg) * StatusControl.Parameters.DmgReductionMult);
        damage.AdditionalDmg -= StatusControl.Parameters.DmgReduction;

        if(StatusControl.Parameters.DmgImmuneStack <= 0)
        {
            // Without immunity, the total is floored at 0 so reductions can't turn into healing.
            if(damage.OriginalDmg + damage.AdditionalDmg < 0)
            {
                damage.AdditionalDmg = -damage.OriginalDmg;
            }
        }
        else
        {
            // Any immunity stack zeroes both parts.
            damage.OriginalDmg = 0;
            damage.AdditionalDmg = 0;
        }

        // A unit already at 0 HP loses nothing and doesn't shake, but AfterTakingDamage still
        // fires.
        if (CurHp > 0)
        {
            CurHp -= damage.OriginalDmg + damage.AdditionalDmg;

            // Zero damage shows no toast.
            if (damage.OriginalDmg+damage.AdditionalDmg > 0)
            {
                SolvaraMonoSingleton<UIToastController>.Instance.CreateDamageToast(damage);
            }

            // The shake plays only when the unit survives the hit.
            if (CurHp > 0)
            {
                if (_hitTween != null && _hitTween.state != TweenState.Complete)
                {
                    _hitTween.complete();
                }

                _hitTween = Go.to(_spriteParentTransform.transform, 0.3f, new TweenConfig().shake(new Vector3(25, 25), ShakeType.Position));
            }
        }

        if (AfterTakingDamage != null)
        {
            AfterTakingDamage(damage);
        }
    }

    /// <summary>
    /// Festering on the healer or the target zeroes the heal, as does a machine target healed by a
    /// skill that is neither RepairSS nor MachinePS. BeforeRecoverHp sees the amount from before
    /// this zeroing. A zeroed heal still adds 0, shows a toast and fires AfterRecoverHp; only a
    /// negative amount returns early.
    /// </summary>
    public virtual void RecoverHealth(UnitEntity originator, SkillBase skill, int healAmt)
    {
        if (BeforeRecoverHp != null)
        {
            BeforeRecoverHp(skill,healAmt);
        }

        if (originator.StatusControl.Parameters.FesterStack > 0
            || StatusControl.Parameters.FesterStack > 0 
            || (StatusControl.Parameters.Machine && !(skill as RepairSS) && !(skill as MachinePS)))
        {
            healAmt = 0;
        }

        if (healAmt < 0) {
            return;
        }

        CurHp += healAmt;
        SolvaraMonoSingleton<UIToastController>.Instance.CreateHealTextToast(transform.position, healAmt, TeamIndex);
        if (AfterRecoverHp != null)
        {
            AfterRecoverHp(skill, healAmt);
        }
    }

    public virtual DamageObject CreateDamageObj(UnitEntity target, Vector2 worldPos, float percentOfUnitAtk, DamageType damageType)
    {
        // The fraction is of total attack after statuses. For example 1.5 with TotAtk 200 gives
        // 300.
        int damage = Mathf.FloorToInt(percentOfUnitAtk * TotAtk);

        return CreateDamageObj(target, worldPos, damage, damageType);
    }

    /// <summary>
    /// Builds the attacker's side of the hit. The raw amount stays in OriginalDmg and every
    /// modifier builds up in AdditionalDmg, starting with the element matchup from DamageObject.
    /// </summary>
    public virtual DamageObject CreateDamageObj(UnitEntity target, Vector2 worldPos, int damage, DamageType damageType)
    {
        DamageObject dmg = new DamageObject();

        dmg.WorldPos = worldPos;
        dmg.Originator = this;
        dmg.Target = target;
        dmg.DamageType = damageType;
        dmg.Element = _unitData.Elem;

        dmg.OriginalDmg = damage;

        dmg.AdditionalDmg = DamageObject.CalculateAdditionalDamageFromElemToElem(damage, _unitData.Elem, target.AssignedUnitData.Elem);

        if (damageType == DamageType.Strike)
        {
            // Adds (raw + flat strike bonus) times the multiplier's part above 1, never negative.
            // For example 200 raw, bonus 20 and multiplier 1.5 add floor(220 * 0.5) = 110.
            dmg.AdditionalDmg += Mathf.Max(Mathf.FloorToInt((dmg.OriginalDmg + StatusControl.Parameters.StrikeDmgBonus) * (StatusControl.Parameters.StrikeDmgMultiplier - 1)),0);
        }
        else
        {
            // Non-strike damage adds the parts above 1 of two multipliers, each floored at 0,
            // applied to raw plus FSDmgBonus. For example 200 raw, bonus 0 and multipliers 1.25
            // and 1.5 add floor(200 * 0.75) = 150.
            dmg.AdditionalDmg += Mathf.FloorToInt((dmg.OriginalDmg + StatusControl.Parameters.FSDmgBonus) * (Mathf.Max(StatusControl.Parameters.FSDmgMultiplier - 1, 0) + Mathf.Max(StatusControl.Parameters.FSMultiplier - 1, 0)));
        }

        // The general multiplier is applied on top of both branches and is likewise never
        // negative.
        dmg.AdditionalDmg += Mathf.Max(Mathf.FloorToInt((dmg.OriginalDmg + StatusControl.Parameters.DmgBonus) * (StatusControl.Parameters.DmgMult - 1)),0);

        // Element penalties can still push the total below 0, so the total is clamped to 0.
        if (dmg.OriginalDmg + dmg.AdditionalDmg < 0)
        {
            dmg.AdditionalDmg = -dmg.OriginalDmg;
        }

        return dmg;
    }

    /// <summary>
    /// With no target, nothing happens: no roll, no hooks, no damage. Otherwise the critical roll
    /// comes before BeforeDamageTarget so handlers see the raised value. The target's TakeDamage
    /// then applies its reductions to the same object, and AfterDamageTarget sees the final
    /// numbers.
    /// </summary>
    public virtual void DealDamageToTargetInDmgObj(DamageObject damageObj)
    {
        if (damageObj.Target == null)
        {
            return;
        }

        if (_random.Range(0f,1f) < _statusController.Parameters.CriticalPctChance)
        {
            var dmgVal = damageObj.OriginalDmg + damageObj.AdditionalDmg;

            // A critical hit adds CriticalDmgPct of the current total. For example a total of 300
            // with 0.5 adds 150.
            damageObj.AdditionalDmg += Mathf.FloorToInt(_statusController.Parameters.CriticalDmgPct * dmgVal);
            SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(damageObj.WorldPos, "CRITICAL", SolvaraColor.Critical1, SolvaraColor.Critical2, 0.8f);

            if (OnCriticalStrike != null)
            {
                OnCriticalStrike();
            }
        }

        if (BeforeDamageTarget != null)
        {
            BeforeDamageTarget(damageObj);
        }

        damageObj.Target.TakeDamage(damageObj);


        if (AfterDamageTarget != null)
        {
            AfterDamageTarget(damageObj);
        }
    }

    public void AnimateShake()
    {
        // This shake isn't stored in _hitTween, so TakeDamage doesn't complete it.
        Go.to(SpriteParentTransform, 0.25f, new TweenConfig().shake(new Vector3(30, 30), ShakeType.Position));
    }

    protected bool _tweenfloatSpriteAnimation;

    public bool EnableFloatAnimation { set { _tweenfloatSpriteAnimation = value; } }

    /// <summary>
    /// Bobs the float sprite on a sine wave of amplitude 5 at 3 rad/s, with a random phase so units
    /// don't bob in step. Time advances only while the animation is enabled, so disabling it
    /// freezes the sprite and re-enabling it resumes from the same phase. The loop ends once the
    /// transform is destroyed.
    /// </summary>
    protected IEnumerator FloatSpriteAnimationCoroutine()
    {
        _tweenfloatSpriteAnimation = true;
        
        float timeOffset = UnityEngine.Random.Range(0f,10f);
        float time = 0;
        // Only y is rewritten each frame; x and z keep their starting local values.
        Vector3 buf = _floatSpriteTransform.localPosition;
        
        while (_floatSpriteTransform != null)
        {
            if (_tweenfloatSpriteAnimation)
            {
                time += Time.deltaTime;
                buf.y = Mathf.Sin(timeOffset + (time * 3)) * 5.0f;
                _floatSpriteTransform.localPosition = buf;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Rotates the label through the statuses every 0.7 s, skipping any with no ShortForm, for as
    /// long as this component exists.
    /// </summary>
    private IEnumerator CycleStatusDisplayCoroutine()
    {
        float t = 0;
        int displayedIdx = 0;
        int iteration = 0;

        while(this)
        {
            if(StatusControl.Statuses.Count <= 0 || !_displayStatuses)
            {
                StatusDisplayRootNode.SetActive(false);

                while(StatusControl.Statuses.Count <= 0 || !_displayStatuses)
                {
                    yield return null;
                }

                // Setting t to the threshold makes a label show on the first frame that statuses
                // reappear.
                t = 0.7f;
            }

            if(t >= 0.7f)
            {
                t = 0;

                iteration = 0;

                // Advances at least once and stops after Count steps, so a list with no ShortForm
                // ends without spinning. For example with 3 statuses and displayedIdx 2, it tries
                // 0, then 1, then 2.
                do
                {
                    displayedIdx++;
                    if (displayedIdx >= StatusControl.Statuses.Count)
                    {
                        displayedIdx = 0;
                    }

                    iteration++;
                    if(iteration >= StatusControl.Statuses.Count)
                    {
                        break;
                    }
                } while (StatusControl.Statuses[displayedIdx].ShortForm == null);

                if(StatusControl.Statuses[displayedIdx].ShortForm != null)
                {
                    _statusDisplayRootNode.SetActive(true);

                    StatusDisplayTextMesh.text = StatusControl.Statuses[displayedIdx].ShortForm;
                    if (StatusControl.Statuses[displayedIdx].BuffType == StatusData.BuffTypeEnum.Positive)
                    {
                        _statusDisplayArrow.gameObject.SetActive(true);
                        // The arrow sits left of the centred text, at half the text width plus 18
                        // units of padding.
                        _statusDisplayArrow.transform.localPosition = new Vector3(-Utility.CalculateTextWidth(_statusDisplayTextMesh, _statusDisplayTextMesh.text) / 2f - 18, 0, 0);
                        _statusDisplayArrow.FlipY = false;
                        _statusDisplayArrow.color = SolvaraColor.Green;
                        StatusDisplayTextMesh.color = SolvaraColor.Green;
                    }
                    else if (StatusControl.Statuses[displayedIdx].BuffType == StatusData.BuffTypeEnum.Negative)
                    {
                        _statusDisplayArrow.gameObject.SetActive(true);
                        _statusDisplayArrow.transform.localPosition = new Vector3(-Utility.CalculateTextWidth(_statusDisplayTextMesh, _statusDisplayTextMesh.text) / 2f - 18, 0, 0);
                        _statusDisplayArrow.FlipY = true;
                        _statusDisplayArrow.color = SolvaraColor.Red;
                        StatusDisplayTextMesh.color = SolvaraColor.Red;
                    }
                    else
                    {
                        // Statuses that are neither positive nor negative show yellow text with no
                        // arrow.
                        _statusDisplayArrow.gameObject.SetActive(false);
                        _statusDisplayArrow.color = SolvaraColor.Yellow;
                        StatusDisplayTextMesh.color = SolvaraColor.Yellow;
                    }
                }
                else
                {
                    // With nothing to show, t stays at or above the threshold so the next frame
                    // searches again.
                    t += 0.7f;
                    _statusDisplayRootNode.SetActive(false);
                }
            }

            t += Time.deltaTime;
            yield return null;
        }
    }

    public void DropCurrencyEffect(int amt, CurrencyDropEffect.CurrencyType type = CurrencyDropEffect.CurrencyType.Coin)
    {
        // Runs as a coroutine on this unit, so it stops if the unit is disabled or destroyed.
        StartCoroutine(DropCurrencyCoroutine(amt, type));
    }

    protected IEnumerator DropCurrencyCoroutine(int amt, CurrencyDropEffect.CurrencyType type)
    {
        Vector3 pos = transform.position;
        pos.z -= 11;

        // Picks the pile count; the integer Random.Range excludes its maximum. For example amt 500
        // gives a range of [1, 4), so 1 to 3 piles, and amt 5000 gives [3, 5), so 3 or 4 piles.
        int count = UnityEngine.Random.Range(Mathf.Clamp(amt / 1000, 1, 3), Mathf.Clamp(amt / 1000, 4, 6));

        // Never makes more piles than there are units of currency; amt 2 allows at most 2 piles.
        count = Mathf.Clamp(count, 1, amt);

        for (int i = 0; i < count; i++)
        {
            if (amt <= 0)
            {
                break;
            }

            // Each pile but the last gets the integer average times a random 0.5 to 1.5, at least
            // 1; the last pile takes what remains. The loop stops once amt is used up.
            int curAmt = (i == count - 1) ? amt : Mathf.Max(Mathf.FloorToInt((amt / count) * UnityEngine.Random.Range(0.5f, 1.5f)), 1);
            amt -= curAmt;

            if (curAmt <= 0)
            {
                continue;
            }

            GameObject go = ObjectPoolManager.InstantiateGO(_currencyDropEffectPrefab.gameObject, pos, Quaternion.identity);

            CurrencyDropEffect efx = go.GetComponent<CurrencyDropEffect>();

            CreepUnit creep = this as CreepUnit;

            if (creep)
            {
                // Creeps use their creep data's HalfHeight, falling back to Radius when it is 0;
                // other units use twice their radius.
                efx.Activate(type, curAmt, creep.AssignedCreepUnitData.HalfHeight == 0 ? creep.AssignedCreepUnitData.Radius : creep.AssignedCreepUnitData.HalfHeight);
            }
            else
            {
                efx.Activate(type, curAmt, _unitData.Radius * 2);
            }

            // Staggers the piles by 30 to 70 ms each.
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.03f, 0.07f));
        }
    }
}
