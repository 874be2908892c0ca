/*
 * In-game pause menu that shows the chapter, stage and wave, or the two opponents' names. It also
 * holds BGM and sound toggles, a link to the auto battle panel and a quit option. Handlers and
 * layout tweaks are set once, on the first opening, while labels and toggle states are refreshed
 * on every opening. Quitting goes through the shared dialog panel: this panel subscribes to the
 * dialog's Ok and Cancel buttons and removes both subscriptions whichever one is pressed.
 */
using UnityEngine;

public class CoreGameMenuPanel : StackablePanel<CoreGameMenuPanel>
{
    [SerializeField]
    private TMPro.TextMeshPro _chapterTextMesh;
    [SerializeField]
    private TMPro.TextMeshPro _stageTextMesh;
    [SerializeField]
    private TMPro.TextMeshPro _waveTextMesh;
    [SerializeField]
    private tk2dUIToggleButton _bgmToggleBtn;
    [SerializeField]
    private tk2dUIToggleButton _soundToggleBtn;
    [SerializeField]
    private tk2dUIItem _quitBtn;
    [SerializeField]
    private tk2dUIItem _autoBattleBtn;

    private bool _isInitialised = false;

    public override void AnimateIn(float offset = 0f)
    {
        base.AnimateIn(offset);

        if (!this._isInitialised)
        {
            this._isInitialised = true;

            this._backBtn.OnClick += () =>
            {
                this.AnimateOut();
            };

            // Closes this menu before opening the auto battle panel, so the two panels are never
            // shown together.
            this._autoBattleBtn.OnClick += () =>
            {
                this.AnimateOut();
                SolvaraMonoSingletonPanel<AutoBattlePanel>.Instance.AnimateIn();
            };

            this._quitBtn.OnClick += this.HandleQuitOnClick;
            this._bgmToggleBtn.OnToggle += this.HandleBGMOnToggle;
            this._soundToggleBtn.OnToggle += this.HandleSoundOnToggle;

            // Hidden outside Story mode, during the demo game and in the BattleTower world. This
            // is decided only once, inside the initialisation block, so later setup changes do not
            // bring the button back.
            if (CoreGameManager.Setup.GameMode != GameModeEnum.Story || CoreGameTutorialManager.RunDemoGame || CoreGameManager.Setup.WorldType == WorldTypeEnum.BattleTower)
            {
                this._autoBattleBtn.gameObject.SetActive(false);
            }

            // For Arabic, the parents of both toggles move to x = -180 while keeping their y and
            // z; this also runs only once.
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Arabic)
            {
                this._soundToggleBtn.transform.parent.localPosition =
                    new Vector3(-180f, this._soundToggleBtn.transform.parent.localPosition.y, this._soundToggleBtn.transform.parent.localPosition.z);
                this._bgmToggleBtn.transform.parent.localPosition =
                    new Vector3(-180f, this._bgmToggleBtn.transform.parent.localPosition.y, this._bgmToggleBtn.transform.parent.localPosition.z);
            }
        }

        if (CoreGameManager.Setup.GameMode == GameModeEnum.Story || CoreGameManager.Setup.GameMode == GameModeEnum.Coop)
        {
            // Literal backslash-n sequences in the chapter name are replaced with spaces.
            this._chapterTextMesh.text = CoreGameManager.Setup.ChapterName.Replace("\\n", " ");
            this._stageTextMesh.text = CoreGameManager.Setup.StageData.Name;
            // WaveNumber counts from zero: with WaveNumber 0 and 5 creep waves, the label reads
            // "Wave 1/5".
            this._waveTextMesh.text = "Wave " + (SolvaraMonoSingleton<CoreGameManager>.Instance.WaveNumber + 1) + "/" +
                CoreGameManager.Setup.StageData.CreepWaves.Length;
        }
        else if (CoreGameManager.Setup.GameMode == GameModeEnum.Arena)
        {
            this._chapterTextMesh.text = "Arena";
            // In versus modes the stage label holds player names, so translation is switched off
            // and a fixed font asset is assigned.
            this._stageTextMesh.doNotTranslate = true;
            this._stageTextMesh.font = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PassionOneFontData;
            this._stageTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name + " VS " + CoreGameManager.Setup.OpponentName;
            this._waveTextMesh.text = string.Empty;
        }
        else if (CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
        {
            this._chapterTextMesh.text = "Live Duel";
            this._stageTextMesh.doNotTranslate = true;
            this._stageTextMesh.font = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PassionOneFontData;
            this._stageTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name + " VS " + CoreGameManager.Setup.OpponentName;
            this._waveTextMesh.text = string.Empty;
        }

        // Toggle states are set from saved preferences on every opening.
        this._bgmToggleBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.BGMOn;
        this._soundToggleBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.SoundOn;
    }

    private void HandleQuitOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
		// The dialog warns about losing the match in Arena and Duel, and about losing coins and
		// captured units in all other modes.
		if (CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Quit?", "You will lose the match if you quit. Are you sure?", "Ok", "Cancel");
		}
		else
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Quit?", "You will lose all of the coins and units captured. Are you sure?", 
       			"Ok", "Cancel");
		}
        // These subscriptions are added on each quit press. Both handlers remove both of them, so
        // the next press starts without leftovers.
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += this.HandleQuitOkOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += this.HandleQuitCancelOnClick;
    }

    private void HandleQuitOkOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= this.HandleQuitOkOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= this.HandleQuitCancelOnClick;

        // Background music is faded before leaving the game.
        tk2dUIAudioManager.Instance.FadeBgm(1f);
        SolvaraMonoSingleton<CoreGameManager>.Instance.LeaveGame();
    }

    private void HandleQuitCancelOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= this.HandleQuitOkOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= this.HandleQuitCancelOnClick;
    }

    private void HandleBGMOnToggle(tk2dUIToggleButton obj)
    {
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.BGMOn = obj.IsOn;
        // The audio manager reads the value just stored in preferences, and the change is then
        // saved locally.
        tk2dUIAudioManager.Instance.BgmOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.BGMOn;
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
    }

    private void HandleSoundOnToggle(tk2dUIToggleButton obj)
    {
        // Only the preference is stored and saved; unlike BGM, no audio manager property is set
        // here.
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.SoundOn = obj.IsOn;
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
    }
}
