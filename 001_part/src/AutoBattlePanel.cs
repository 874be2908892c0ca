/*
 * Lets the player edit auto-battle preferences through toggles and a slider. Every opening loads
 * the toggles from persisted user preferences, and changes are written back only when the back
 * button is pressed. Turning auto battle on is refused for a stage not yet cleared. The HP-percent
 * slider is shown only while the low-team-HP toggle is on.
 */
using UnityEngine;

public class AutoBattlePanel : StackablePanel<AutoBattlePanel>
{
	[SerializeField]
    private tk2dUIToggleButton _autoBattleBtn;
    [SerializeField]
    private tk2dUIToggleButton _autoActivateSSBtn;
    [SerializeField]
    private tk2dUIToggleButton _autoSell1StarBtn;
    [SerializeField]
    private tk2dUIToggleButton _autoSell2StarBtn;
    [SerializeField]
    private tk2dUIToggleButton _autoReplayBtn;
    [SerializeField]
    private tk2dUIToggleButton _disableOnDoubleTapBtn;
    [SerializeField]
    private tk2dUIToggleButton _disableOnLowTeamHpBtn;
    [SerializeField]
    private SolvaraSliderBar _disableOnTeamHpPercentSlider;

    /// <summary>
    /// Guards the one-time event hookup, because AnimateIn runs on every opening while the handlers
    /// must be added only once.
    /// </summary>
    private bool _isInitialised = false;

    public override void AnimateIn(float offset = 0f)
    {
        base.AnimateIn(offset);

        if (!this._isInitialised)
        {
            this._isInitialised = true;

            // Toggle changes stay on the buttons until the back button writes them to preferences;
            // the save handler then also closes the panel.
            this._backBtn.OnClick += this.HandleSaveAutoBattleOptions;
            this._autoBattleBtn.OnToggle += this.HandleAutoBattleOnToggle;
            this._disableOnLowTeamHpBtn.OnToggle += this.HandleLowTeamHpBtnToggle;
        }

        // Toggles are refreshed from preferences on every opening, which discards unsaved state
        // from a previous visit.
        this._autoBattleBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle;
        this._autoActivateSSBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoActivateSS;
        this._autoSell1StarBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoSell1Star;
        this._autoSell2StarBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoSell2Star;
        this._autoReplayBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoReplay;
        this._disableOnDoubleTapBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.DisableOnDoubleTap;
        this._disableOnLowTeamHpBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.DisableOnLowTeamHp;
        // Slider visibility follows the low-HP toggle. Its value is loaded only when it is
        // visible, so a hidden slider keeps whatever value it had.
        this._disableOnTeamHpPercentSlider.gameObject.SetActive(this._disableOnLowTeamHpBtn.IsOn);
        if (this._disableOnTeamHpPercentSlider.gameObject.activeSelf)
        {
            this._disableOnTeamHpPercentSlider.Value = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.DisableOnTeamPercentHp;
        }
    }

    private void HandleSaveAutoBattleOptions()
    {
        // The AI is told only when the auto battle flag actually changes: switching on processes
        // the current player's PVE turn, and switching off cancels PVE aiming. An unchanged flag
        // triggers neither call.
        if (this._autoBattleBtn.IsOn != SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle)
        {
            SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle = this._autoBattleBtn.IsOn;

            if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle)
            {
                SolvaraMonoSingleton<CoreGameAIController>.Instance.ProcessCurPlayerTurnPVE();
            }
            else
            {
                SolvaraMonoSingleton<CoreGameAIController>.Instance.CancelPVEAiming();
            }
        }

        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoActivateSS = this._autoActivateSSBtn.IsOn;
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoSell1Star = this._autoSell1StarBtn.IsOn;
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoSell2Star = this._autoSell2StarBtn.IsOn;
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoReplay = this._autoReplayBtn.IsOn;
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.DisableOnDoubleTap = this._disableOnDoubleTapBtn.IsOn;
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.DisableOnLowTeamHp = this._disableOnLowTeamHpBtn.IsOn;
        // The percent is written only while the low-HP option is on, so turning that option off
        // keeps the previously saved percent.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.DisableOnLowTeamHp)
        {
            SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.DisableOnTeamPercentHp = this._disableOnTeamHpPercentSlider.Value;
        }

        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

        this.AnimateOut();
    }

    private void HandleAutoBattleOnToggle(tk2dUIToggleButton obj)
    {
        // Switching off needs no check; only switching on is validated.
        if (!obj.IsOn)
        {			
            return;
        }
			
		Debug.Log(SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.IsShowing && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StageData.Id));
		// While the pre-battle panel is showing, the stage id comes from its stage data; otherwise
		// it comes from the game setup. In either case, an id missing from StagesCleared blocks
		// auto battle. For example, opening from pre-battle for an uncleared stage shows the
		// dialog and flips the toggle back off.
		if ((SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.IsShowing && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StageData.Id))
			|| (!SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.IsShowing && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(CoreGameManager.Setup.StageId)))
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("AUTO BATTLE", "You have to clear this stage once before Auto Battle is allowed.", "Ok");
			// Because the toggle is reset here, the save handler later sees false and never
			// enables auto battle for this stage.
			obj.IsOn = false;
		}
    }

    private void HandleLowTeamHpBtnToggle(tk2dUIToggleButton obj)
    {
        // Uses the same show-and-load logic as AnimateIn, so re-enabling the toggle reloads the
        // saved percent and drops any unsaved slider change.
        this._disableOnTeamHpPercentSlider.gameObject.SetActive(this._disableOnLowTeamHpBtn.IsOn);
        if (this._disableOnTeamHpPercentSlider.gameObject.activeSelf)
        {
            this._disableOnTeamHpPercentSlider.Value = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.DisableOnTeamPercentHp;
        }
    }
}
