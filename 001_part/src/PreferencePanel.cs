/*
 * Lets the player switch music, sound effects, notifications and always-shown cutscenes. On each
 * open the four toggles are set from the stored user preferences. Each toggle handler writes its
 * new state back into UserPref, and closing the panel saves local data again. Handlers are
 * attached only once, on the first open.
 */
using UnityEngine;

public class PreferencePanel : NonStackablePanel<PreferencePanel> 
{
    [SerializeField]
    private tk2dUIToggleButton _bgmToggleBtn;
    [SerializeField]
    private tk2dUIToggleButton _soundToggleBtn;
    [SerializeField]
    private tk2dUIToggleButton _notificationToggleBtn;
    [SerializeField]
    private tk2dUIToggleButton _showCutsceneToggleBtn;

    private bool _isInitialised;

    public override void AnimateIn(float offset = 0)
    {
        base.AnimateIn(offset);

        if (!_isInitialised)
        {
            _isInitialised = true;

            // Back reopens the settings panel.
            _backBtn.OnClick += () => SolvaraMonoSingletonPanel<SettingsPanel>.Instance.AnimateIn();
            _bgmToggleBtn.OnToggle += HandleBGMOnToggle;
            _soundToggleBtn.OnToggle += HandleSoundOnToggle;
            _notificationToggleBtn.OnToggle += HandleNotificationsOnToggle;
            _showCutsceneToggleBtn.OnToggle += HandleShowCutsceneToggle;
        }

        // Refreshed on every open so the toggles show the currently stored values.
        _bgmToggleBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.BGMOn;
        _soundToggleBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.SoundOn;
        _notificationToggleBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.NotificationOn;
        _showCutsceneToggleBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.CutscenesAlwaysOn;
    }

    public override void AnimateOut(bool setInactiveAfterAnimateOut)
    {
        // Saves before the base close so that every preference changed while the panel was open is
        // persisted. This includes the notification setting, which its handler does not save.
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
        base.AnimateOut(setInactiveAfterAnimateOut);
    }

    private void HandleNotificationsOnToggle(tk2dUIToggleButton obj)
    {
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.NotificationOn = _notificationToggleBtn.IsOn;

        // Turning notifications off also clears every pending local notification; turning them on
        // schedules nothing here.
        if (!_notificationToggleBtn.IsOn)
            SolvaraLocalNotification.ClearAllNotification();
    }

    private void HandleBGMOnToggle(tk2dUIToggleButton obj)
    {
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.BGMOn = obj.IsOn;
        // Also pushes the new state to the audio manager, so the music setting takes effect now as
        // well as being stored.
        tk2dUIAudioManager.Instance.BgmOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.BGMOn;

        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
    }

    private void HandleSoundOnToggle(tk2dUIToggleButton obj)
    {
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.SoundOn = obj.IsOn;
        // Only stored and saved; no audio manager flag is changed for sound effects.
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
    }

    private void HandleShowCutsceneToggle(tk2dUIToggleButton obj)
    {
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.CutscenesAlwaysOn = obj.IsOn;
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
    }
}
