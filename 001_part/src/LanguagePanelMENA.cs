/*
 * Applies a choice between two toggles, index 0 for English and index 1 for Arabic. On the first
 * showing it wires the buttons and either hides the back button in PreLoadScene or makes it
 * trigger the home button of MainMenuBtmBar; it preselects no toggle. Confirming updates the
 * preference, reloads scene 0 when another scene is active, refreshes the chat channel and closes
 * the panel.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LanguagePanelMENA : NonStackablePanel<LanguagePanelMENA>
{
    public tk2dUIItem ConfirmBtn;
    public tk2dUIToggleButtonGroup LanguageBtnGrp;
    bool _isInitialised = false;

    public override void AnimateIn(float offset = 0)
    {
        base.AnimateIn(offset);

        if (!_isInitialised)
        {
            _isInitialised = true;

            if (SceneManager.GetActiveScene().name.Equals("PreLoadScene", StringComparison.OrdinalIgnoreCase))
            {
                _backBtn.gameObject.SetActive(false);
            }
            else
            {
                // Outside PreLoadScene the back button is not activated here; it only receives
                // this handler.
                _backBtn.OnClick += () => { SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn(); };
            }

            ConfirmBtn.OnClick += HandleChooseLanguageOnClick;
        }
    }
    void HandleChooseLanguageOnClick()
    {
        if (LanguageBtnGrp.SelectedIndex == 0)
        {
            // Switching to English only changes the preference and pulls no pack. Arabic is
            // compared with the preference and the loaded pack, and pulls a new pack if needed.
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English)
            {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.English;

                if (SceneManager.GetActiveScene().buildIndex != 0)
                {
                    FadeCamera.FadeOut(0.3f, () => { SceneManager.LoadScene(0); });
                }
            }
        }
        else if (LanguageBtnGrp.SelectedIndex == 1)
        {
            // Example: with the preference set to English and an Arabic pack still loaded, the
            // preference becomes Arabic and the scene reloads, but no pack is pulled.
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage != Language.Arabic
                || SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.Arabic)
            {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.Arabic;
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage != Language.Arabic)
                    SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PullLanguagePack();

                if (SceneManager.GetActiveScene().buildIndex != 0)
                {
                    FadeCamera.FadeOut(0.3f, () => { SceneManager.LoadScene(0); });
                }
            }
        }
        else
        {
            // Any other index returns early, leaving chat and the panel untouched.
            return;
        }
        // The chat channel is the language enum's integer value clamped into 1..MaxChatChannel,
        // requested even when nothing changed.
        SolvaraMonoSingleton<ChatService>.Instance.Get(Mathf.Clamp((int)SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage, 1, SolvaraMonoSingleton<PersistentDataController>.Instance.User.MaxChatChannel));
        AnimateOut();
    }

}
