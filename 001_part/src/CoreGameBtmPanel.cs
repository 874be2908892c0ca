using TMPro;
using UnityEngine;

/// <summary>
/// The local player's panel under the field: team HP, the battle's earnings so far and one icon
/// per team slot. Tapping an icon fires that unit's special skill once its cooldown is over.
/// </summary>
public class CoreGameBtmPanel : SolvaraMonoSingleton<CoreGameBtmPanel>
{
    #region Inspector Variables

    [SerializeField] private SolvaraProgressBar _hpBar;
    [SerializeField] private TextMeshPro _hpTextMesh;
    [SerializeField] private TextMeshPro _coinsGainedTextMesh;
    [SerializeField] private TextMeshPro _orbsGainedTextMesh;
    [SerializeField] private TextMeshPro _gemsGainedTextMesh;
    [SerializeField] private TextMeshPro _capturedUnitsCountTextMesh;
    [SerializeField] private UIUnitsPanelUnitIcon _unitIconTemplate;

    #endregion

    /// <summary>
    /// Icons are 216 apart, so five slots span the 1080-wide screen.
    /// </summary>
    private static readonly float UNIT_ICON_SPACING = 216f;

    private int _curHp;
    private int _maxHp;
    private UIUnitsPanelUnitIcon[] _unitIcons = new UIUnitsPanelUnitIcon[0];

    #region Properties

    public TextMeshPro CoinsGainedTextMesh { get { return _coinsGainedTextMesh; } }
    public TextMeshPro CapturedUnitsCountTextMesh { get { return _capturedUnitsCountTextMesh; } }

    /// <summary>
    /// One icon per slot of the local player's team, in slot order; empty slots have no unit.
    /// </summary>
    public UIUnitsPanelUnitIcon[] UnitIcons { get { return _unitIcons; } }

    public int CurHp
    {
        set
        {
            _curHp = value;
            UpdateHpDisplay();
        }
    }

    public int MaxHp
    {
        set
        {
            _maxHp = value;
            UpdateHpDisplay();
        }
    }

    public int CoinsGained { set { _coinsGainedTextMesh.text = value.ToString(); } }
    public int OrbsGained { set { _orbsGainedTextMesh.text = value.ToString(); } }
    public int GemsGained { set { _gemsGainedTextMesh.text = value.ToString(); } }
    public int CapturedUnitsCount { set { _capturedUnitsCountTextMesh.text = value.ToString(); } }

    #endregion

    /// <summary>
    /// Builds the icons once the manager has made the local player's team.
    /// </summary>
    public void Initialise()
    {
        UnitEntity[] units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(CoreGameManager.Setup.TeamIdx);
        int[] playerIdx = CoreGameManager.Setup.TeamIdx == 1 ? CoreGameManager.Setup.Team1UnitsPlayerIdx : CoreGameManager.Setup.Team2UnitsPlayerIdx;

        _unitIcons = new UIUnitsPanelUnitIcon[units.Length];
        for (int i = 0; i < units.Length; i++)
        {
            UIUnitsPanelUnitIcon icon = Instantiate(_unitIconTemplate);
            icon.transform.parent = _unitIconTemplate.transform.parent;
            icon.transform.localPosition = _unitIconTemplate.transform.localPosition + new Vector3(UNIT_ICON_SPACING * i, 0f, 0f);
            icon.gameObject.SetActive(true);
            _unitIcons[i] = icon;

            WanJiaQiu unit = units[i] as WanJiaQiu;
            icon.AssociatedUserUnit = unit;
            if (unit == null)
            {
                icon.IconSprite.gameObject.SetActive(false);
                icon.SSCooldownTM.text = string.Empty;
                icon.PlayerIdxTM.text = string.Empty;
                continue;
            }

            int unitNum = unit.AssignedUserUnitData.UnitNum;
            icon.IconSprite.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitNum), unitNum.ToString());
            // Player numbers matter only when several players share the team.
            icon.PlayerIdxTM.text = CoreGameManager.Setup.GameMode == GameModeEnum.Coop && playerIdx != null ? "P" + (playerIdx[i] + 1) : string.Empty;
            icon.UIItem.OnClick += () => HandleUnitIconOnClick(unit);
        }
        _unitIconTemplate.gameObject.SetActive(false);

        UpdateSkillTurns();
    }

    public void UpdateForNewTurn()
    {
        UpdateSkillTurns();
    }

    public void UpdateEndOfTurn()
    {
        UpdateSkillTurns();
    }

    /// <summary>
    /// Shows each unit's turns left before its special skill is usable; a ready skill glows
    /// instead, and plays its ready effect the first time it is seen ready.
    /// </summary>
    public void UpdateSkillTurns()
    {
        for (int i = 0; i < _unitIcons.Length; i++)
        {
            WanJiaQiu unit = _unitIcons[i].AssociatedUserUnit;
            if (unit == null || unit.SSSkillBase == null)
            {
                _unitIcons[i].SSCooldownTM.text = string.Empty;
                _unitIcons[i].SkillReadyGlowSprite.gameObject.SetActive(false);
                continue;
            }

            bool isReady = unit.SpecialSkillTurnsBeforeUsable <= 0;
            _unitIcons[i].SSCooldownTM.text = isReady ? string.Empty : unit.SpecialSkillTurnsBeforeUsable.ToString();
            if (isReady && !_unitIcons[i].SkillReadyGlowSprite.gameObject.activeSelf)
                _unitIcons[i].ReadyEffectPS.Play();
            _unitIcons[i].SkillReadyGlowSprite.gameObject.SetActive(isReady);
        }
    }

    /// <summary>
    /// A special skill fires only on its own team's turn, before the active unit has moved, from
    /// the player who owns that unit, and while no other special skill is still running; also while
    /// the shot input is off, as in the tutorial's skill lesson.
    /// </summary>
    private void HandleUnitIconOnClick(WanJiaQiu unit)
    {
        CoreGameManager manager = SolvaraMonoSingleton<CoreGameManager>.Instance;
        if (unit == null || unit.SSSkillBase == null || unit.SpecialSkillTurnsBeforeUsable > 0
            || manager.CurActiveTeamIdx != unit.TeamIndex || !manager.IsOwnerOfCurActivePlayerUnit
            || manager.CurActivePlayerUnit == null || manager.CurActivePlayerUnit.HasMadeMoveYet)
        {
            return;
        }

        for (int i = 0; i < manager.ActiveTeamPlayerUnits.Count; i++)
        {
            if (manager.ActiveTeamPlayerUnits[i] != null && manager.ActiveTeamPlayerUnits[i].SSSkillBase != null && manager.ActiveTeamPlayerUnits[i].SSSkillBase.IsActive)
                return;
        }

        unit.ActivateSpecialSkill();
        UpdateSkillTurns();
    }

    private void UpdateHpDisplay()
    {
        _hpTextMesh.text = _curHp + "/" + _maxHp;
        _hpBar.Value = _maxHp > 0 ? (float)_curHp / _maxHp : 0f;
    }
}
