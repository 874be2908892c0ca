/*
 * Acts as the settings hub: its buttons open other panels, link Facebook or FenroRia accounts,
 * open external pages, and run log-out, quit and account-deletion flows through the shared
 * DialogPanel. All button handlers, the tall-screen enlargement, the China-region hiding and the
 * vertical layout of ButtonTransforms are set up once, on the first AnimateIn. Confirmation
 * dialogs add handlers to DialogPanel's OkBtn and CancelBtn, and each such handler removes both
 * again, so a later dialog does not fire stale actions.
 */
using UnityEngine;


using UnityEngine.SceneManagement;

public class SettingsPanel : NonStackablePanel<SettingsPanel> 
{
    [SerializeField]
    private tk2dUIItem  _playerInfoBtn;
    [SerializeField]
    private tk2dUIItem  _facebookLoginBtn;
    [SerializeField]
    private tk2dUIItem  _calendarBtn;
    [SerializeField]
    private tk2dUIItem  _newsBtn;
    [SerializeField]
    private tk2dUIItem  _gameForumBtn;
    [SerializeField]
    private tk2dUIItem  _unitsListBtn;
    [SerializeField]
    private tk2dUIItem  _guideBtn;
    [SerializeField]
    private tk2dUIItem  _preferenceBtn;
    [SerializeField]
    private tk2dUIItem  _languageBtn;
    [SerializeField]
    private tk2dUIItem  _restoreAcctBtn;
    [SerializeField]
    private tk2dUIItem  _fenroRiaLoginBtn;
    [SerializeField]
    private tk2dUIItem  _logOutBtn;
    [SerializeField]
    private tk2dUIItem  _wipeBtn;
    [SerializeField]
    private tk2dUIItem _changeNameBtn;

    [SerializeField]
    private tk2dUIScrollableArea _scrollArea;
    /// <summary>
    /// Buttons in display order; inactive ones are skipped during layout so the rest close up
    /// without gaps.
    /// </summary>
    [SerializeField]
    private Transform[] ButtonTransforms;

    private bool _isInitialised;
    private float _playerInfoBtnHoldDownStartTime;

    public override void AnimateIn(float offset = 0)
    {
        base.AnimateIn(offset);

        if (!_isInitialised)
        {
            _isInitialised = true;

            // Back goes to the bottom bar's home button rather than to a previous panel.
            _backBtn.OnClick += () => SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
            _playerInfoBtn.OnClick += () => SolvaraMonoSingletonPanel<PlayerInfoPanel>.Instance.AnimateIn();

            _facebookLoginBtn.OnClick += () => 
            {
                // An id longer than 2 characters counts as already bound, and only an information
                // dialog is shown.
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.FacebookId != null && SolvaraMonoSingleton<PersistentDataController>.Instance.User.FacebookId.Length > 2)
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Already Bound", "Game account is already bound to a Facebook Account.", "OK", null, true, false);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                }
                else
                {
                    // Linking runs in three asynchronous steps: Facebook login, then fetching the
                    // profile with GetMe, then sending its id and name to UserDataService. A
                    // failure in either of the first two steps ends with an error dialog.
                    SolvaraMonoSingleton<SolvaraFacebook>.Instance.InitAndLogin((success) => 
                    {
                        if (!success)
                        {
                            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "Failed to connect to Facebook!", "Ok", null, true, false);
                        }
                        else
                        {
                            SolvaraMonoSingleton<SolvaraFacebook>.Instance.GetMe((error, result) => 
                            {
                                if (error != null)
                                {
                                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "Failed to connect to Facebook!", "Ok", null, true, false);
                                }
                                else
                                {
                                    // Removing before adding keeps exactly one subscription even
                                    // after several link attempts, so the completion dialog
                                    // appears once per result.
                                    SolvaraMonoSingleton<UserDataService>.Instance.OnFacebookLinkComplete -= HandleOnFacebookLinkComplete;
                                    SolvaraMonoSingleton<UserDataService>.Instance.OnFacebookLinkComplete += HandleOnFacebookLinkComplete;
                                    SolvaraMonoSingleton<UserDataService>.Instance.LinkFacebookAccount(result.id, result.name, null);
                                }
                            }, false);
                        }
                    });
                }
            };

            _calendarBtn.OnClick += () => 
            {
                // If FindCalendarRewards returns null the click does nothing.
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.FindCalendarRewards() != null)
                    SolvaraMonoSingletonPanel<CalendarPanel>.Instance.AnimateIn(0f);
            };

            _newsBtn.OnClick += () => SolvaraMonoSingletonPanel<WebViewPanel>.Instance.AnimateIn();

            _gameForumBtn.OnClick += () => Application.OpenURL("http://forums.publisher.example/forum/battlespheres");

            _unitsListBtn.OnClick += () => 
            {
                // Mode is set before AnimateIn so the inventory opens in Pokedex mode.
                SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode = UnitsInventoryPanel.ModeEnum.Pokedex;
                SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateIn();
            };

            _preferenceBtn.OnClick += () => SolvaraMonoSingletonPanel<PreferencePanel>.Instance.AnimateIn(0f);

            _guideBtn.OnClick += () => Application.OpenURL("http://battlespheres.wikia.com/");

            _logOutBtn.OnClick += () =>
            {
                // Only the RestOfWorld region offers logging out; every other region gets a quit
                // prompt instead.
                if (GameGlobals.Region == ReleaseRegion.RestOfWorld)
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                    // The labels are passed in the same order as the quit dialog's "Ok", "Cancel",
                    // so OkBtn shows Cancel and CancelBtn shows Log Out. The handlers below match
                    // this, with OkBtn only unhooking and CancelBtn performing the logout.
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Log Out", "Do you wish to log out?", "Cancel", "Log Out", true, true);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleLogoutNotOkOnClick;
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleLogoutOkOnClick;
                }
                else
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Quit?", "Do you wish to quit the game?", "Ok", "Cancel", true, false);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += () => Application.Quit();
                }
            };

            _wipeBtn.OnClick += () =>
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("WARNING", "This account will be PERMANENTLY deleted on the server!", "Cancel", "DELETE", true, true);
                // Same crossed layout as logout: OkBtn, labelled Cancel, only unhooks, and
                // CancelBtn, labelled DELETE, deletes the account.
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleWipeNotOkOnClick;
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleWipeOkOnClick;
            };

            _restoreAcctBtn.OnClick += () =>
            {
                SolvaraMonoSingletonPanel<PromoCodePanel>.Instance.AnimateIn(0f);
                // Switches the promo code panel into account-restore mode after it has been
                // opened.
                SolvaraMonoSingletonPanel<PromoCodePanel>.Instance.SetDisplayType(PromoCodePanel.Mode.AccountRestore);
            };

            _languageBtn.OnClick += () =>
            {
                SolvaraMonoSingletonPanel<LanguagePanel>.Instance.AnimateIn(0f);
            };

            _fenroRiaLoginBtn.OnClick += () => 
            {
                // A nonzero FenroRiaId means an account is already bound; zero opens the login
                // panel in Link mode.
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.FenroRiaId != 0)
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Already Bound", "Game account is already bound to a FenroRia Account.", "OK", null, true, false);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                }
                else
                {
                    SolvaraMonoSingletonPanel<FenroRiaLoginPanel>.Instance.Mode = FenroRiaLoginPanel.ModeEnum.Link;
                    SolvaraMonoSingletonPanel<FenroRiaLoginPanel>.Instance.AnimateIn();
                }
            };

            _changeNameBtn.OnClick += () =>
            {
                SolvaraMonoSingletonPanel<ChangeNamePanel>.Instance.AnimateIn(0f);
            };

            // Same tall-screen rule as the player info panel, but adds 215 units; a screen 1920
            // high and 1080 wide gives about 1.78 and qualifies.
            if ((tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width) > 1.75f)
                _scrollArea.VisibleAreaLength += 215f;

            // These two buttons are hidden before the layout pass, so the loop below leaves them
            // out and closes the gap.
            if (GameGlobals.Region == ReleaseRegion.China)
            {
                _facebookLoginBtn.gameObject.SetActive(false);
                _gameForumBtn.gameObject.SetActive(false);
            }
            // Each active button takes 160 units, starting 100 units below the top.
            int spacing = 160;

            int activeCount = 0;
            for(var i=0;i<ButtonTransforms.Length; ++i)
            {
                var item = ButtonTransforms[i];
                if (!item.gameObject.activeSelf)
                    continue;
                
                // For the kth active button, counting from zero, y is -100 - 160k: the first sits
                // at -100 and the third at -420, however many inactive buttons lie between them.
                item.localPosition = new Vector3(0, -100 - (activeCount * spacing), -1);
                ++activeCount;
            }
            // Covers only active buttons, so for example 10 active buttons give 1600 units;
            // positions and length are computed once, on the first open.
            _scrollArea.ContentLength = activeCount * spacing;
        }

        // Runs on every open so the bottom bar marks Settings as the current tab.
        SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HighlightBtn(MainMenuBtmBar.Buttons.Settings);
    }

    /// <summary>
    /// Reached through OkBtn, labelled Cancel: removes both logout handlers and does nothing else.
    /// </summary>
    private void HandleLogoutNotOkOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleLogoutNotOkOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleLogoutOkOnClick;
    }

    /// <summary>
    /// Reached through CancelBtn, labelled Log Out; both handlers are removed first so the shared
    /// dialog is left without them.
    /// </summary>
    private void HandleLogoutOkOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleLogoutNotOkOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleLogoutOkOnClick;

        // Clears stored user data and every PlayerPrefs key, then quits, so the next launch starts
        // without the current account.
        SolvaraMonoSingleton<PersistentDataController>.Instance.ClearUserData();
        PlayerPrefs.DeleteAll();
        Application.Quit();
    }

    private void HandleWipeOkOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleWipeNotOkOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleWipeOkOnClick;

        // Local data is cleared only after the server reports success. On failure the local
        // account stays and a retry message is shown.
        SolvaraMonoSingleton<UserDataService>.Instance.DeleteAccount((success) => 
        {
            if (success)
            {
                SolvaraMonoSingleton<PersistentDataController>.Instance.ClearUserData();
                PlayerPrefs.DeleteAll();
                // Loads build index 0, restarting the game flow with no user data stored.
                SceneManager.LoadScene(0);
            }
            else
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(null, "Failed to delete account. Please try again.", "Ok", null, true, false);
            }
        });
    }

    /// <summary>
    /// Reached through OkBtn, labelled Cancel: unhooks both delete handlers so the dialog can be
    /// reused.
    /// </summary>
    private void HandleWipeNotOkOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleWipeNotOkOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleWipeOkOnClick;
    }

    /// <summary>
    /// Unsubscribes itself first so a single link attempt triggers it only once.
    /// </summary>
    private void HandleOnFacebookLinkComplete(bool success, string msg)
    {
        SolvaraMonoSingleton<UserDataService>.Instance.OnFacebookLinkComplete -= HandleOnFacebookLinkComplete;

        if (!success)
        {
            // Strips the "error: " prefix from the server message before showing it. It then logs
            // out of Facebook, so the failed login does not stay active.
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", msg.Replace("error: ", string.Empty), "Ok", null, true, false);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingleton<SolvaraFacebook>.Instance.Logout();
        }
        else
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success!", "Facebook login success!", "Ok", null, true, false);
        }
    }
}
