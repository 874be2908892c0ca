using TMPro;
using UnityEngine;

/// <summary>
/// A team slot's icon with the unit's level. Holding it opens the unit's details; a plain click is
/// left to the owner through Btn.
/// </summary>
public class TeamPanelUnitIcon : SolvaraMonoBehaviour
{
	public tk2dUIItem Btn;
	public tk2dSprite IconSprite;
	public TextMeshPro LevelTextMesh;

	private UserUnitData _associatedUserUnit;
	private bool _assignedBefore;
	/// <summary>
	/// Infinity means no hold is running, so the details never open by accident.
	/// </summary>
	private float _startOfHoldTime = Mathf.Infinity;

	/// <summary>
	/// Null for an empty slot. The hold handlers are attached on the first assignment only.
	/// </summary>
	public UserUnitData AssociatedUserUnit
	{
		get { return _associatedUserUnit; }
		set
		{
			_associatedUserUnit = value;
			if (!_assignedBefore)
			{
				_assignedBefore = true;
				Btn.OnDown += HandleOnDown;
				Btn.OnDownAndHold += HandleOnDownAndHold;
			}
		}
	}

	private void HandleOnDown()
	{
		_startOfHoldTime = _associatedUserUnit == null ? Mathf.Infinity : Time.realtimeSinceStartup;
	}

	private void HandleOnDownAndHold()
	{
		if (_associatedUserUnit == null || Time.realtimeSinceStartup - _startOfHoldTime <= GameGlobals.PressAndHoldDuration)
			return;

		// Reset first, so the details open once per hold.
		_startOfHoldTime = Mathf.Infinity;
		SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = NonStackablePanelCurrentDisplay.CurrentDisplayedPanel;
		SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowUserUnit;
		SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = _associatedUserUnit;
		SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn(0f);
	}
}
