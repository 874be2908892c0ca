/*
 * Initialise decides the mode: it hides the root outside Arena and Duel, and in those modes fills
 * name and level and clones one icon per opposing unit from the hidden template. CurHp and MaxHp
 * are write-only setters that both redraw the HP text and bar, so setting either one refreshes the
 * display. UpdateForNewTurn then re-reads each icon's unit to show its special-skill countdown or
 * the ready glow.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// The opposing player's panel at the top of the field in Arena and Duel: name, level, team HP
/// and the opposing units' special-skill cooldowns. Against creeps it stays hidden.
/// </summary>
public class EnemyStatusPanel : SolvaraMonoSingleton<EnemyStatusPanel>
{
    #region Inspector Variables

    [SerializeField] private GameObject _rootNode;
    [SerializeField] private SolvaraProgressBar _hpBar;
    [SerializeField] private TextMeshPro _hpTextMesh;
    [SerializeField] private TextMeshPro _nameTextMesh;
    [SerializeField] private TextMeshPro _levelTextMesh;
    [SerializeField] private UIUnitsPanelUnitIcon _unitIconTemplate;

    #endregion

    private static readonly float UNIT_ICON_SPACING = 216f;

    private int _curHp;
    private int _maxHp;
    /// <summary>
    /// Starts empty, so UpdateForNewTurn loops zero times when Initialise ran outside PvP or has
    /// not run yet.
    /// </summary>
    private UIUnitsPanelUnitIcon[] _unitIcons = new UIUnitsPanelUnitIcon[0];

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

    public void Initialise()
    {
        bool isPvp = CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel;
        _rootNode.SetActive(isPvp);
        // The template stays hidden in every mode; only its clones are switched on, one by one,
        // below.
        _unitIconTemplate.gameObject.SetActive(false);
        if (!isPvp)
            return;

        _nameTextMesh.text = CoreGameManager.Setup.OpponentName;
        _levelTextMesh.text = "Lv " + CoreGameManager.Setup.OpponentLevel;

        CoreGameManager manager = SolvaraMonoSingleton<CoreGameManager>.Instance;
        UnitEntity[] units = manager.GetUnitsFromTeam(manager.GetOpposingTeamIdx(CoreGameManager.Setup.TeamIdx));
        _unitIcons = new UIUnitsPanelUnitIcon[units.Length];
        for (int i = 0; i < units.Length; i++)
        {
            UIUnitsPanelUnitIcon icon = Instantiate(_unitIconTemplate);
            icon.transform.parent = _unitIconTemplate.transform.parent;
            // Icons are laid out left to right from the template's spot: icon 0 sits on it, icon 2
            // sits 432 units to its right.
            icon.transform.localPosition = _unitIconTemplate.transform.localPosition + new Vector3(UNIT_ICON_SPACING * i, 0f, 0f);
            icon.gameObject.SetActive(true);
            _unitIcons[i] = icon;

            WanJiaQiu unit = units[i] as WanJiaQiu;
            icon.AssociatedUserUnit = unit;
            icon.PlayerIdxTM.text = string.Empty;
            // A unit that is not a WanJiaQiu gets a blank icon, and its null AssociatedUserUnit
            // makes UpdateForNewTurn clear its text and glow too.
            if (unit == null)
            {
                icon.IconSprite.gameObject.SetActive(false);
                icon.SSCooldownTM.text = string.Empty;
                continue;
            }

            int unitNum = unit.AssignedUserUnitData.UnitNum;
            icon.IconSprite.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitNum), unitNum.ToString());
        }

        // Fills the countdowns right away instead of waiting for the first turn.
        UpdateForNewTurn();
    }

    /// <summary>
    /// Refreshes the opposing units' cooldowns; a ready special skill glows instead.
    /// </summary>
    public void UpdateForNewTurn()
    {
        for (int i = 0; i < _unitIcons.Length; i++)
        {
            WanJiaQiu unit = _unitIcons[i].AssociatedUserUnit;
            bool hasSkill = unit != null && unit.SSSkillBase != null;
            // With 3 turns left the text reads "3" and the glow is off; at 0 or below the text is
            // blank and the glow is on; with no skill both are empty.
            bool isReady = hasSkill && unit.SpecialSkillTurnsBeforeUsable <= 0;
            _unitIcons[i].SSCooldownTM.text = hasSkill && !isReady ? unit.SpecialSkillTurnsBeforeUsable.ToString() : string.Empty;
            _unitIcons[i].SkillReadyGlowSprite.gameObject.SetActive(isReady);
        }
    }

    private void UpdateHpDisplay()
    {
        _hpTextMesh.text = _curHp + "/" + _maxHp;
        // Guards against division by zero while MaxHp is unset; 250 of 1000 gives 0.25.
        _hpBar.Value = _maxHp > 0 ? (float)_curHp / _maxHp : 0f;
    }
}
