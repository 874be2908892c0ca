/*
 * Lets the player choose one of five languages from a toggle group and applies the choice on
 * confirm. On the first showing it wires the buttons, hides the back button in PreLoadScene, and
 * preselects a toggle from the stored preferred language, or from GameGlobals.Region when none is
 * stored. Confirming stores the new preference, pulls a language pack when needed, reloads build
 * index 0 if another scene is active, asks ChatService for a channel derived from the language,
 * and closes the panel.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LanguagePanel : NonStackablePanel<LanguagePanel>
{
    public tk2dUIItem ConfirmBtn;
    public tk2dUIToggleButtonGroup LanguageBtnGrp;

    /// <summary>
    /// Wiring and preselection run only once, so later showings keep whichever toggle the player
    /// last left selected.
    /// </summary>
    bool _isInitialised = false;

    public override void AnimateIn(float offset = 0)
    {
        base.AnimateIn(offset);

        if (!_isInitialised)
        {
            _isInitialised = true;

            // In PreLoadScene the back button is hidden and gets no handler; in any other scene it
            // is shown and opens SettingsPanel.
            if (SceneManager.GetActiveScene().name.Equals("PreLoadScene", StringComparison.OrdinalIgnoreCase))
            {
                _backBtn.gameObject.SetActive(false);
            }
            else
            {
                _backBtn.gameObject.SetActive(true);
                _backBtn.OnClick += () => { SolvaraMonoSingletonPanel<SettingsPanel>.Instance.AnimateIn(); };
            }

            ConfirmBtn.OnClick += HandleChooseLanguageOnClick;

            // Toggle indices map to languages in a fixed order: 0 English, 1 ChineseSimplified, 2
            // ChineseTraditional, 3 Thai, 4 Vietnamese. HandleChooseLanguageOnClick relies on the
            // same order, and any other stored language leaves the group's current selection.
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.None)
            { 
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.English)
                {
                    LanguageBtnGrp.SelectedIndex = 0;
                }
                else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.ChineseSimplified)
                {
                    LanguageBtnGrp.SelectedIndex = 1;
                }
                else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.ChineseTraditional)
                {
                    LanguageBtnGrp.SelectedIndex = 2;
                }
                else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Thai)
                {
                    LanguageBtnGrp.SelectedIndex = 3;
                }
                else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Vietnamese)
                {
                    LanguageBtnGrp.SelectedIndex = 4;
                }
            }
            else
            {
                // With no stored preference, RestOfWorld selects English and China selects
                // ChineseSimplified; any other region leaves the current selection.
                if(GameGlobals.Region == ReleaseRegion.RestOfWorld)
                {
                    LanguageBtnGrp.SelectedIndex = 0;
                }
                else if (GameGlobals.Region == ReleaseRegion.China)
                {
                    LanguageBtnGrp.SelectedIndex = 1;
                }
            }

        }
    }
    void HandleChooseLanguageOnClick()
    {
        // English is compared with the stored preference, while the other four languages are
        // compared with the loaded pack's CurrentLanguage.
        if (LanguageBtnGrp.SelectedIndex == 0)
        {
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English)
            {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.English;
                // For English a pack is pulled only when some pack is already loaded, that is,
                // when CurrentLanguage is not None.
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage != Language.None)
                {
                    SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PullLanguagePack();
                }

                // After a 0.3 second fade, scene 0 is loaded so the new language takes effect; if
                // scene 0 is already active, nothing is reloaded.
                if (SceneManager.GetActiveScene().buildIndex != 0)
                {
                    FadeCamera.FadeOut(0.3f, () => { SceneManager.LoadScene(0); });
                }
            }
        }
        else if (LanguageBtnGrp.SelectedIndex == 1)
        {
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage != Language.ChineseSimplified)
            {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.ChineseSimplified;
                SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PullLanguagePack();

                if (SceneManager.GetActiveScene().buildIndex != 0)
                {
                    FadeCamera.FadeOut(0.3f, () => { SceneManager.LoadScene(0); });
                }
            }
        }
        else if (LanguageBtnGrp.SelectedIndex == 2)
        {
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage != Language.ChineseTraditional)
            {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.ChineseTraditional;
                SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PullLanguagePack();

                if (SceneManager.GetActiveScene().buildIndex != 0)
                {
                    FadeCamera.FadeOut(0.3f, () => { SceneManager.LoadScene(0); });
                }
            }
        }
        else if (LanguageBtnGrp.SelectedIndex == 3)
        {
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage != Language.Thai)
            {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.Thai;
                SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PullLanguagePack();

                if (SceneManager.GetActiveScene().buildIndex != 0)
                {
                    FadeCamera.FadeOut(0.3f, () => { SceneManager.LoadScene(0); });
                }
            }
        }
        else if (LanguageBtnGrp.SelectedIndex == 4)
        {
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage != Language.Vietnamese)
            {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.Vietnamese;
                SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PullLanguagePack();

                if (SceneManager.GetActiveScene().buildIndex != 0)
                {
                    FadeCamera.FadeOut(0.3f, () => { SceneManager.LoadScene(0); });
                }
            }
        }
        else
        {
            // An index outside 0 to 4 returns without touching chat or closing the panel.
            return;
        }
        // The enum's integer value is clamped into 1..MaxChatChannel to choose the chat channel: a
        // value of 0 becomes 1, and a value above MaxChatChannel becomes MaxChatChannel. This runs
        // for every valid index, even when the language did not change.
        SolvaraMonoSingleton<ChatService>.Instance.Get(Mathf.Clamp((int)SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage,1, SolvaraMonoSingleton<PersistentDataController>.Instance.User.MaxChatChannel));
        AnimateOut();
    }

}
