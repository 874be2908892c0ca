/*
 * Unit icon in the battle panel that opens the unit description panel after a press-and-hold. The
 * first non-null assignment of AssociatedUserUnit subscribes to the tk2dUIItem's down and hold
 * events. The down handler records a shared start time and shows hint text. The hold handler
 * updates the hint's reveal amount and, once GameGlobals.PressAndHoldDuration has passed, shows
 * the panel and resets the timer.
 */
using TMPro;
using UnityEngine;

public class UIUnitsPanelUnitIcon : SolvaraMonoBehaviour
{
  /// <summary>
  /// Static, so all icons share one hold timer. PositiveInfinity means no hold is in progress,
  /// which makes the elapsed time negative and keeps the panel from opening.
  /// </summary>
  private static float _startOfHoldTime = float.PositiveInfinity;
  public tk2dUIItem UIItem;
  public tk2dSprite IconSprite;
  public TextMeshPro PlayerIdxTM;
  public TextMeshPro SSCooldownTM;
  public tk2dSprite SkillReadyGlowSprite;
  public Transform ScaleTransform;
  public ParticleSystem ReadyEffectPS;
  private WanJiaQiu _associatedData;
  private bool _assignedBefore;

  public WanJiaQiu AssociatedUserUnit
  {
    get
    {
      return this._associatedData;
    }
    set
    {
      this._associatedData = value;
      // Subscribes only once per icon. Later assignments, including null, just replace the data
      // and keep the handlers.
      if (!(this._associatedData != null) || this._assignedBefore)
        return;
      this._assignedBefore = true;
      if (!(this.UIItem != null))
        return;
      this.UIItem.OnDown += new System.Action(this.HandleOnDown);
      this.UIItem.OnDownAndHold += new System.Action(this.HandleOnDownAndHold);
    }
  }

  private void HandleOnDown()
  {
    if (!SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput || this._associatedData == null)
      return;
    UIUnitsPanelUnitIcon._startOfHoldTime = Time.realtimeSinceStartup;
    SolvaraMonoSingleton<UIInfoHintTextController>.Instance.ShowHintText();
  }

  private void HandleOnDownAndHold()
  {
    if (!SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput || this._associatedData == null)
      return;
    if (tk2dUIManager.Instance.PressedUIItem == null || tk2dUIManager.Instance.PressedUIItem != this.UIItem)
    {
      UIUnitsPanelUnitIcon._startOfHoldTime = float.PositiveInfinity;
    }
    else
    {
      // RevealPercent is the elapsed time divided by the hold duration, so 0.5 s into a 1 s hold
      // gives 0.5. The value exceeds 1 only on the frame that opens the panel.
      SolvaraMonoSingleton<UIInfoHintTextController>.Instance.RevealPercent = (Time.realtimeSinceStartup - UIUnitsPanelUnitIcon._startOfHoldTime) / GameGlobals.PressAndHoldDuration;
      if ((double) Time.realtimeSinceStartup - (double) UIUnitsPanelUnitIcon._startOfHoldTime <= (double) GameGlobals.PressAndHoldDuration)
        return;
      SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = null;
      SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowCoreGameUnit;
      SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UnitEntityToShow = this._associatedData;
      SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn(0.0f);
      UIUnitsPanelUnitIcon._startOfHoldTime = float.PositiveInfinity;
      SolvaraMonoSingleton<UIInfoHintTextController>.Instance.HideHintText();
    }
  }
}
