using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// An enemy on the field (team 0). Its support skills are its attacks: each has a cooldown that
/// drops by one at the start of every enemy turn, and the skill fires when it reaches zero.
/// </summary>
[SelectionBase]
public class CreepUnit : UnitEntity
{
    #region Inspector Variables

    [SerializeField] private GameObject _colliderCastNode;
    [SerializeField] private GameObject _weaknessAngle;
    [SerializeField] private SolvaraProgressBar _hpBar;
    [SerializeField] private TMPro.TextMeshPro _atkCdTextMesh;
    [SerializeField] private tk2dSprite _speechBubbleSprite;
    [SerializeField] private CaptureUnitEffect _captureUnitEffectPrefab;

    #endregion

    /// <summary>
    /// Captures made since the manager last reset it (at stage start and after each round); each
    /// one drops its capture disc a little higher so discs of the same round do not overlap.
    /// </summary>
    public static int TotalCapturesThisStage = 0;

    private static readonly string DEFAULT_SPEECH_BUBBLE_SPRITE_NAME = "SpeechBubble";
    private static readonly float SPEECH_BUBBLE_DURATION = 1f;
    private static readonly float DEATH_DURATION = 1f;
    private static readonly float ESCAPE_DURATION = 0.6f;

    private CreepUnitData _creepUnitData;
    private ObscuredInt _curHp;
    private Collider _colliderCast;

    private FriendshipSkillBase[] _fsSkills = new FriendshipSkillBase[0];
    private PassiveSkillBase[] _passiveSkills = new PassiveSkillBase[0];
    private int[] _attackSkillsCooldown = new int[0];

    private int _runningAttackSequences;
    private bool _isLeavingGame;
    private float _speechBubbleHideTime;

    #region Properties

    public CreepUnitData AssignedCreepUnitData { get { return _creepUnitData; } }
    public bool IsBoss { get { return _creepUnitData.IsBoss; } }
    public GameObject WeaknessAngle { get { return _weaknessAngle; } }
    public FriendshipSkillBase[] FSSkills { get { return _fsSkills; } }
    public int NumOfAttackSkills { get { return _fsSkills.Length; } }

    /// <summary>
    /// Turns left before each attack skill fires, in the order of the creep data's FS list.
    /// </summary>
    public int[] AttackSkillsCooldown
    {
        get { return _attackSkillsCooldown; }
        set { _attackSkillsCooldown = value; }
    }

    /// <summary>
    /// Shown on the next attack's speech bubble instead of the default, then cleared.
    /// </summary>
    public string OverrideSpeechBubbleSpriteName { get; set; }

    /// <summary>
    /// The slot in the manager's creep list, which is what statuses store to find their
    /// originator again. Creeps summoned mid-wave are appended, so this can differ from the index
    /// they were created with.
    /// </summary>
    public override int UnitIdx
    {
        get
        {
            int idx = SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits.IndexOf(this);
            return idx >= 0 ? idx : _unitIdx;
        }
    }

    public override Collider ColliderCast { get { return _colliderCast; } }
    public override float Radius { get { return _creepUnitData.Radius; } }
    /// <summary>
    /// Zero for round creeps, so their size sqrt(Radius^2 + HalfHeight^2) is the radius.
    /// </summary>
    public override float HalfHeight { get { return _creepUnitData.HalfHeight; } }

    /// <summary>
    /// A creep with its own HP, ATK or REC value uses it as is; otherwise the unit's value at the
    /// creep's level is scaled by the matching multiplier.
    /// </summary>
    public override int UHp { get { return _creepUnitData.HP > 0 ? _creepUnitData.HP : Mathf.FloorToInt(base.UHp * _creepUnitData.HPMult); } }
    public override int UAtk { get { return _creepUnitData.Atk > 0 ? _creepUnitData.Atk : Mathf.FloorToInt(base.UAtk * _creepUnitData.AtkMult); } }
    public override int URec { get { return _creepUnitData.Rec > 0 ? _creepUnitData.Rec : Mathf.FloorToInt(base.URec * _creepUnitData.RecMult); } }

    /// <summary>
    /// The same layering as UnitEntity's totals, on the creep's own base values.
    /// </summary>
    public override int TotHp
    {
        get
        {
            int uHp = UHp;
            return Mathf.Max(uHp + StatusControl.Parameters.HpBonus + Mathf.FloorToInt(uHp * (StatusControl.Parameters.HpMult - 1f)), 0);
        }
    }

    public override int TotAtk
    {
        get
        {
            int uAtk = UAtk;
            return Mathf.Max(uAtk + StatusControl.Parameters.AtkBonus + Mathf.FloorToInt(uAtk * (StatusControl.Parameters.AtkMult - 1f)), 0);
        }
    }

    public override int TotRec
    {
        get
        {
            int uRec = URec;
            return Mathf.Max(uRec + StatusControl.Parameters.RecBonus + Mathf.FloorToInt(uRec * (StatusControl.Parameters.RecMult - 1f)), 0);
        }
    }

    /// <summary>
    /// Each creep has its own HP, kept between 0 and TotHp; the HP bar follows it.
    /// </summary>
    public override int CurHp
    {
        get { return _curHp; }
        set
        {
            _curHp = Mathf.Clamp(value, 0, TotHp);
            if (_hpBar != null)
                _hpBar.Value = TotHp > 0 ? (float)_curHp / TotHp : 0f;
        }
    }

    /// <summary>
    /// Busy while its attacks are being fired, while any skill or status runs, and while it is
    /// leaving the field.
    /// </summary>
    public override bool IsActive
    {
        get
        {
            if (_runningAttackSequences > 0 || _isLeavingGame)
                return true;

            for (int i = 0; i < _fsSkills.Length; i++)
            {
                if (_fsSkills[i] != null && _fsSkills[i].IsActive)
                    return true;
            }

            for (int i = 0; i < _passiveSkills.Length; i++)
            {
                if (_passiveSkills[i].IsActive)
                    return true;
            }

            return _statusController.IsActive;
        }
    }

    #endregion

    #region Initialisation

    public void Init(int teamIdx, int unitIdx, UnitData unitData, CreepUnitData creepData)
    {
        _creepUnitData = creepData;
        Init(teamIdx, unitIdx, unitData, Mathf.Max(creepData.Lvl, 1));

        // The sprite scale makes the average half-size match SpriteRadius; HFlip mirrors it.
        Sprite creepSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(unitData.Id);
        _sprite.sprite = creepSprite;
        _shadow.sprite = creepSprite;
        Vector2 size = _sprite.sprite.bounds.size;
        float scale = creepData.SpriteRadius / ((size.x + size.y) / 4f);
        _sprite.transform.localScale = new Vector3(creepData.HFlip ? -scale : scale, scale, 1f);
        _shadow.transform.localScale = new Vector3(creepData.HFlip ? -scale : scale, scale * 0.35f, 1f);
        float halfSize = creepData.HalfHeight > 0 ? creepData.HalfHeight : creepData.Radius;
        _shadow.transform.localPosition = new Vector3(0f, -halfSize * 0.85f, _shadow.transform.localPosition.z);

        Vector3 pos = _statusDisplayRootNode.transform.localPosition;
        pos.y = halfSize;
        _statusDisplayRootNode.transform.localPosition = pos;

        // Round creeps collide as a sphere of Radius; box creeps as Radius by HalfHeight
        // half-extents. The cast collider has the same shape for the skills' sphere casts.
        if (creepData.ColliderType == ColliderTypeEnum.Box)
        {
            BoxCollider box = gameObject.AddComponent<BoxCollider>();
            box.size = new Vector3(creepData.Radius * 2f, creepData.HalfHeight * 2f, 1f);
            box.isTrigger = true;
            BoxCollider boxCast = _colliderCastNode.AddComponent<BoxCollider>();
            boxCast.size = box.size;
            _colliderCast = boxCast;
        }
        else
        {
            SphereCollider sphere = gameObject.AddComponent<SphereCollider>();
            sphere.radius = creepData.Radius;
            sphere.isTrigger = true;
            SphereCollider sphereCast = _colliderCastNode.AddComponent<SphereCollider>();
            sphereCast.radius = creepData.Radius;
            _colliderCast = sphereCast;
        }

        _weaknessAngle.SetActive(creepData.IsBoss);
        _speechBubbleSprite.gameObject.SetActive(false);
        CurHp = TotHp;
    }

    /// <summary>
    /// Loads every attack skill and passive of the creep data the way WanJiaQiu loads its own.
    /// A skill that fails to load leaves a null slot, so FSSkills, AttackSkillsCooldown and the
    /// data's FS list keep the same indices.
    /// </summary>
    public void InitSkillAndStatus(bool animateIn)
    {
        CreepUnitFSData[] fsData = _creepUnitData.FS ?? new CreepUnitFSData[0];
        _fsSkills = new FriendshipSkillBase[fsData.Length];
        _attackSkillsCooldown = new int[fsData.Length];
        for (int i = 0; i < fsData.Length; i++)
        {
            Object skillAsset = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.fs, fsData[i].Name);
            if (skillAsset != null)
            {
                _fsSkills[i] = Instantiate(skillAsset) as FriendshipSkillBase;
                _fsSkills[i].name = skillAsset.name;
                _fsSkills[i].Init(this, fsData[i].Lvl);
            }
            // The first attack waits its cooldown plus the stage's extra delay.
            _attackSkillsCooldown[i] = fsData[i].Cd + _creepUnitData.InitialAddCd;
        }

        if (_creepUnitData.Passives != null)
        {
            List<PassiveSkillBase> list = new List<PassiveSkillBase>(_creepUnitData.Passives.Length);
            for (int i = 0; i < _creepUnitData.Passives.Length; i++)
            {
                Object skillAsset = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.ps, _creepUnitData.Passives[i].Name);
                if (skillAsset != null)
                {
                    PassiveSkillBase passive = Instantiate(skillAsset) as PassiveSkillBase;
                    passive.name = skillAsset.name;
                    list.Add(passive);
                    passive.Init(this, _creepUnitData.Passives[i].Lvl);
                }
            }
            _passiveSkills = list.ToArray();
        }

        UpdateAtkCdDisplay();

        if (animateIn)
        {
            // Grows in from nothing with the appear effect on top.
            if (_animateIntoPlayParticlePrefab != null)
                ObjectPoolManager.InstantiateGO(_animateIntoPlayParticlePrefab.gameObject, transform.position, Quaternion.identity).GetComponent<PooledAnimationEffect>().Activate();
            Go.from(_spriteParentTransform, 0.5f, new TweenConfig().scale(Vector3.zero).setEaseType(EaseType.BackOut));
        }
    }

    #endregion

    #region Turn handling

    public override void UpdateStartTurn()
    {
        base.UpdateStartTurn();
        UpdateAtkCdDisplay();
    }

    public override void UpdateEndTurn()
    {
        base.UpdateEndTurn();
        _speechBubbleSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// One turn off every attack at the start of the enemy turn; a cooldown stays at zero until
    /// its attack fires.
    /// </summary>
    public void ReduceAtkCdAtStartTurn()
    {
        for (int i = 0; i < _attackSkillsCooldown.Length; i++)
        {
            _attackSkillsCooldown[i] = Mathf.Max(_attackSkillsCooldown[i] - 1, 0);
        }
        UpdateAtkCdDisplay();
    }

    /// <summary>
    /// Adds delta turns to one attack (negative brings it closer), never below zero.
    /// </summary>
    public void IncreaseAtkCd(int delta, int idx)
    {
        if (idx < 0 || idx >= _attackSkillsCooldown.Length)
            return;

        _attackSkillsCooldown[idx] = Mathf.Max(_attackSkillsCooldown[idx] + delta, 0);
        UpdateAtkCdDisplay();
    }

    /// <summary>
    /// Shows the turns left before the next attack, the lowest cooldown of all; hidden for a creep
    /// without attacks.
    /// </summary>
    public void UpdateAtkCdDisplay()
    {
        if (_attackSkillsCooldown == null || _attackSkillsCooldown.Length == 0)
        {
            _atkCdTextMesh.gameObject.SetActive(false);
            return;
        }

        int lowest = _attackSkillsCooldown[0];
        for (int i = 1; i < _attackSkillsCooldown.Length; i++)
        {
            lowest = Mathf.Min(lowest, _attackSkillsCooldown[i]);
        }
        _atkCdTextMesh.gameObject.SetActive(true);
        _atkCdTextMesh.text = lowest.ToString();
    }

    public bool ExecuteCreepAtksIfAny()
    {
        return ExecuteCreepAtksIfAny(false, -1);
    }

    /// <summary>
    /// Fires every attack whose cooldown has run out, one after another, and returns true if any
    /// started. With forceAtk only the attack at skillIdx fires, whatever its cooldown. A fired
    /// attack gets its full cooldown back at once, so polling again does not fire it twice. A
    /// stunned, dead or leaving creep does not attack.
    /// </summary>
    public bool ExecuteCreepAtksIfAny(bool forceAtk, int skillIdx)
    {
        if (_isLeavingGame || CurHp <= 0 || StatusControl.Parameters.StunStack > 0)
            return false;

        List<int> readySkills = new List<int>(_fsSkills.Length);
        if (forceAtk)
        {
            if (skillIdx >= 0 && skillIdx < _fsSkills.Length && _fsSkills[skillIdx] != null)
                readySkills.Add(skillIdx);
        }
        else
        {
            for (int i = 0; i < _fsSkills.Length; i++)
            {
                if (_fsSkills[i] != null && _attackSkillsCooldown[i] <= 0)
                    readySkills.Add(i);
            }
        }

        if (readySkills.Count == 0)
            return false;

        for (int i = 0; i < readySkills.Count; i++)
        {
            _attackSkillsCooldown[readySkills[i]] = _creepUnitData.FS[readySkills[i]].Cd;
        }
        UpdateAtkCdDisplay();

        _runningAttackSequences++;
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ExecuteAtksCoroutine(readySkills));
        return true;
    }

    private IEnumerator ExecuteAtksCoroutine(List<int> readySkills)
    {
        for (int n = 0; n < readySkills.Count; n++)
        {
            if (this == null || _isLeavingGame)
                break;

            FriendshipSkillBase skill = _fsSkills[readySkills[n]];
            skill.Activate();
            ShowSpeechBubble();

            // The next attack of the same turn waits for the one just fired to play out.
            if (n < readySkills.Count - 1)
            {
                float t = 0f;
                while (t <= skill.CreepNextAttackInSameTurnTimeDelay)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }
        }

        _runningAttackSequences--;
    }

    private void ShowSpeechBubble()
    {
        _speechBubbleSprite.SetSprite(OverrideSpeechBubbleSpriteName ?? DEFAULT_SPEECH_BUBBLE_SPRITE_NAME);
        OverrideSpeechBubbleSpriteName = null;
        _speechBubbleSprite.gameObject.SetActive(true);
        _speechBubbleHideTime = Time.time + SPEECH_BUBBLE_DURATION;
    }

    private void Update()
    {
        if (_speechBubbleSprite.gameObject.activeSelf && Time.time >= _speechBubbleHideTime)
            _speechBubbleSprite.gameObject.SetActive(false);
    }

    #endregion

    #region Damage, death and escape

    /// <summary>
    /// The creep dies on the hit that brings it to 0 HP; the hit's listeners have all run by then.
    /// </summary>
    public override void TakeDamage(DamageObject damage)
    {
        base.TakeDamage(damage);

        if (CurHp <= 0 && !_isLeavingGame)
            Die();
    }

    /// <summary>
    /// Reports the kill and pays out the creep's rewards: bonus coins, gems and event tokens by
    /// chance, its kill exp, and at most one capture from its capture list. Then it leaves.
    /// </summary>
    private void Die()
    {
        _isLeavingGame = true;

        if (OnDeath != null)
            OnDeath(this);
        SolvaraMonoSingleton<CoreGameManager>.Instance.ReportCreepDeath(this);

        // Seeded per creep and turn so a replay of the same setup pays out the same.
        UnityRandom random = new UnityRandom(CoreGameManager.Setup.RandomSeed + UnitIdx + SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber);

        if (_creepUnitData.KillBonusCoin > 0 && random.Range(0f, 1f) < _creepUnitData.BonusCoinChance)
        {
            SolvaraMonoSingleton<CoreGameManager>.Instance.AddCoins(_creepUnitData.KillBonusCoin);
            DropCurrencyEffect(_creepUnitData.KillBonusCoin, CurrencyDropEffect.CurrencyType.Coin);
        }
        if (_creepUnitData.KillGem > 0 && random.Range(0f, 1f) < _creepUnitData.GemChance)
        {
            SolvaraMonoSingleton<CoreGameManager>.Instance.AddGems(_creepUnitData.KillGem);
            DropCurrencyEffect(_creepUnitData.KillGem, CurrencyDropEffect.CurrencyType.Gem);
        }
        if (random.Range(0f, 1f) < _creepUnitData.EventTokenChance)
        {
            CoreGameManager.Earnings.EventTokensEarned += 1;
            DropCurrencyEffect(1, CurrencyDropEffect.CurrencyType.EventToken);
        }
        CoreGameManager.Earnings.PlayerExpEarned += _creepUnitData.KillExp;

        if (_creepUnitData.CaptureData != null)
        {
            for (int i = 0; i < _creepUnitData.CaptureData.Length; i++)
            {
                if (random.Range(0f, 1f) < _creepUnitData.CaptureData[i].Chance)
                {
                    Capture(_creepUnitData.CaptureData[i].UnitNum);
                    break;
                }
            }
        }

        if (_animateDeathParticlePrefab != null)
            ObjectPoolManager.InstantiateGO(_animateDeathParticlePrefab.gameObject, transform.position, Quaternion.identity).GetComponent<PooledAnimationEffect>().Activate();
        Go.to(_spriteParentTransform, DEATH_DURATION * 0.5f, new TweenConfig().scale(Vector3.zero).setEaseType(EaseType.BackIn).setDelay(DEATH_DURATION * 0.5f));

        StartCoroutine(RemoveFromGameCoroutine(DEATH_DURATION));
    }

    /// <summary>
    /// The captured unit joins the earnings at level 1; its disc drops from the creep and flies to
    /// the captured-units counter.
    /// </summary>
    private void Capture(int unitNum)
    {
        UserUnitData capturedUnit = new UserUnitData();
        capturedUnit.UnitNum = unitNum;
        SolvaraMonoSingleton<CoreGameManager>.Instance.AddCapturedUnit(capturedUnit);

        UnitData capturedUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unitNum);
        GameObject go = ObjectPoolManager.InstantiateGO(_captureUnitEffectPrefab.gameObject, transform.position + new Vector3(0f, 0f, -12f), Quaternion.identity);
        go.GetComponent<CaptureUnitEffect>().Activate(capturedUnitData != null ? capturedUnitData.Rarity : 1, (HalfHeight > 0 ? HalfHeight : Radius) + 40f * TotalCapturesThisStage);
        TotalCapturesThisStage++;
    }

    /// <summary>
    /// Leaves the field without rewards: the creep flies off the top of the screen and is removed.
    /// </summary>
    public void Escape()
    {
        if (_isLeavingGame)
            return;

        _isLeavingGame = true;
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(transform.position, "ESCAPED", SolvaraColor.ElementColor1[(int)AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)AssignedUnitData.Elem], 0.8f);
        _tweenfloatSpriteAnimation = false;
        Go.to(_spriteParentTransform, ESCAPE_DURATION, new TweenConfig().localPosition(new Vector3(0f, 1500f, 0f), false).setEaseType(EaseType.QuadIn));

        StartCoroutine(RemoveFromGameCoroutine(ESCAPE_DURATION));
    }

    /// <summary>
    /// Colliders go off at once so discs pass through; the object is destroyed when the animation
    /// ends, which is when the manager sees its slot as empty.
    /// </summary>
    private IEnumerator RemoveFromGameCoroutine(float duration)
    {
        collider.enabled = false;
        _colliderCast.enabled = false;
        _speechBubbleSprite.gameObject.SetActive(false);
        _atkCdTextMesh.gameObject.SetActive(false);

        yield return new WaitForSeconds(duration);

        if (OnRemoveFromGame != null)
            OnRemoveFromGame(this);
        Destroy(gameObject);
    }

    #endregion
}
