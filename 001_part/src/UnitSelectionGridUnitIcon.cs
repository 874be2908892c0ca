/*
 * Opens the unit description panel for the unit assigned to this icon when the icon is pressed and
 * held. Assigning AssociatedPlayerUnitData subscribes the down and hold handlers once.
 * HandleOnDown records the start time and touch position. HandleOnDownAndHold runs repeatedly
 * while the press lasts and opens the panel once the hold exceeds
 * GameGlobals.PressAndHoldDuration. The start time and position are static, so every icon shares
 * one pending hold.
 */
using UnityEngine;
using TMPro;

public class UnitSelectionGridUnitIcon : MonoBehaviour {
    public tk2dUIItem UIItem;
    public tk2dSprite Icon;
    public tk2dSprite IconOverlay;
    public TextMeshPro CenterTextMesh;
    public TextMeshPro LowerTextMesh;
    UserUnitData _associatedData;
    bool _assignedBefore;
    private bool _disableUnitDescription;
    /// <summary>
    /// Static, so a press on one icon overwrites the hold start position for all icons.
    /// </summary>
    static Vector2 _startHoldPosition;

    public bool DisableUnitDescription {
        get { return _disableUnitDescription; }
        set { _disableUnitDescription = value; }
    }

    public UserUnitData AssociatedPlayerUnitData
    {
        get { return _associatedData; }
        set
        {
            _associatedData = value;
            // Handlers are subscribed only on the first assignment, so reassigning data never
            // stacks duplicate callbacks.
            if (!_assignedBefore)
            {
                _assignedBefore = true;
                UIItem.OnDown += HandleOnDown;
                UIItem.OnDownAndHold += HandleOnDownAndHold;
            }
        }
    }

    /// <summary>
    /// Infinity means no hold is pending: realtimeSinceStartup minus Infinity is negative infinity,
    /// so the duration check fails until HandleOnDown stores a real time.
    /// </summary>
    static float _startOfHoldTime = Mathf.Infinity;

    void HandleOnDown()
    {
        if (_associatedData == null || DisableUnitDescription)
            return;
        _startOfHoldTime = Time.realtimeSinceStartup;
        _startHoldPosition = tk2dUIManager.Instance.ResultTouch.position;
    }

    void HandleOnDownAndHold()
    {
        if (_associatedData == null || DisableUnitDescription)
            return;
        if (tk2dUIManager.Instance.HitUIItem == null || tk2dUIManager.Instance.HitUIItem != this.UIItem)
        {
            _startOfHoldTime = Mathf.Infinity;
            return;
        }
        // A squared distance over 100 means the touch moved more than 10 units; a drag of (8,7)
        // gives 113 and cancels the hold.
        if ((tk2dUIManager.Instance.ResultTouch.position - _startHoldPosition).sqrMagnitude > 100f)
        {
            _startOfHoldTime = Mathf.Infinity;
            return;
        }
        if (Time.realtimeSinceStartup - _startOfHoldTime > GameGlobals.PressAndHoldDuration)
        {
            SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = NonStackablePanelCurrentDisplay.CurrentDisplayedPanel;
            SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowUserUnit;
            SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = _associatedData;
            SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn(0f);
            // Reset so later hold callbacks in the same press do not reopen the panel.
            _startOfHoldTime = Mathf.Infinity;
        }
    }
}
