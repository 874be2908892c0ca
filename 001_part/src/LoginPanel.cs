/*
 * Drives the sign-up and login screen shown before play. AnimateIn sets the panel up once: it
 * generates a random default username, lays out the buttons by region and subscribes the click
 * handlers. The guest, Facebook and FenroRia paths and the BackendStorm register, login and reset
 * forms all check the typed username with BSNameCheckValid before calling UserDataService.
 * Sign-ups report back through the one-shot HandleOnSignupComplete, which records the starting
 * units and closes the panel on success. Several handlers reshape the BackendStorm form by
 * toggling and moving its inputs, and SetInitialBSLoginDisplay puts it back.
 */
#region using

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Prime31;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;

#endregion

public class LoginPanel : NonStackablePanel<LoginPanel>
{
    public TextMeshProTextInput NameInput;
    public GameObject NameInputHintGO;

    public GameObject LoginMethodNode;
    public tk2dUIItem PlatformLoginBtn;
    public tk2dSprite PlatformLoginSprite;
    public TextMeshPro PlatformLoginText;
    public tk2dUIItem FacebookLoginBtn;
    public tk2dUIItem GuestLoginBtn;

    public GameObject RegisterMethodNode;
    public TextMeshProTextInput PasswordInputField;
    public TextMeshProTextInput EmailInputField;
    public tk2dUIItem BSRegisterBtn;
    public tk2dUIItem BSLoginBtn;
    public tk2dUIItem BSResetPasswordBtn;
    public tk2dUIItem BSForgetPasswordBtn;

    public Transform BindYourAcountText;
    public Transform NoSocialBindingText;

    /// <summary>
    /// Guards the one-time setup in AnimateIn, so handlers are not subscribed again each time the
    /// panel reopens.
    /// </summary>
    private bool _isInitialised;
    /// <summary>
    /// Set by each sign-up button handler and read only by analytics events; it stays empty for the
    /// BackendStorm paths.
    /// </summary>
    private string _signupMethod = string.Empty;
    /// <summary>
    /// Written back into NameInput whenever validation fails, and regenerated after a failed
    /// sign-up that used it.
    /// </summary>
    private string _defaultUsername;
    /// <summary>
    /// The email field's designed position, captured before any handler moves the field, so
    /// SetInitialBSLoginDisplay can restore it.
    /// </summary>
    private Vector3 _bsEmailInputPosition;
    /// <summary>
    /// Counts every BSNameCheckValid call from any path during the panel's lifetime; it is never
    /// reset.
    /// </summary>
    private int _attempts;

    public override void AnimateIn(float offset = 0)
    {
        base.AnimateIn(offset);
        // The setup runs only on the first AnimateIn, but the back button is hidden on every call.
        if (!_isInitialised)
        {
            _isInitialised = true;
            // Random.Range with integers excludes its upper bound, so the name is "user1" to
            // "user99999999", i.e. 5 to 12 characters, inside the 4 to 16 limit.
            _defaultUsername = "user" + UnityEngine.Random.Range(1, 100000000);
            NameInput.Text = _defaultUsername;
            // Captured here, before HandleBSLostPasswordOnClick can move the email field into the
            // password field's slot.
            _bsEmailInputPosition = EmailInputField.transform.localPosition;

            // In China the Facebook button is hidden, the guest button takes its slot, both labels
            // are lined up with the remaining buttons, and only two handlers are wired.
            if (GameGlobals.Region == ReleaseRegion.China)
            {
                GuestLoginBtn.transform.localPosition = FacebookLoginBtn.transform.localPosition;
                NoSocialBindingText.transform.localPosition = new Vector3(NoSocialBindingText.transform.localPosition.x, GuestLoginBtn.transform.localPosition.y, NoSocialBindingText.transform.localPosition.z);
                BindYourAcountText.transform.localPosition = new Vector3(BindYourAcountText.transform.localPosition.x, PlatformLoginBtn.transform.localPosition.y, BindYourAcountText.transform.localPosition.z);
                FacebookLoginBtn.gameObject.SetActive(false);

                GuestLoginBtn.OnClick += HandleGuestLoginOnClick;
                PlatformLoginBtn.OnClick += HandleFenroRiaLoginOnClick;
            }
            else
            {
                LoginMethodNode.gameObject.SetActive(true);
                RegisterMethodNode.gameObject.SetActive(false);

                FacebookLoginBtn.OnClick += HandleFBLoginOnClick;
                GuestLoginBtn.OnClick += HandleGuestLoginOnClick;
                PlatformLoginBtn.OnClick += HandleFenroRiaLoginOnClick;

                // An existing FenroRia session is logged out at first display; the handler is
                // attached only for the duration of the LogOut call.
                if (MelveLor.MelveLor.Instance.UserSession.HasLoggedIn)
                {
                    MelveLor.MelveLor.Instance.OnLogOut += HandleOnFenroRiaLogOut;
                    MelveLor.MelveLor.Instance.LogOut();
                    MelveLor.MelveLor.Instance.OnLogOut -= HandleOnFenroRiaLogOut;
                }
            }
        }
        _backBtn.gameObject.SetActive(false);

    }

    public override void AnimateOut(bool setInactiveAfterAnimateOut = true)
    {
        base.AnimateOut(setInactiveAfterAnimateOut);
    }


    /// <summary>
    /// Returns the BackendStorm form to plain login: name and password visible, email hidden, and
    /// login, register and forgot-password buttons shown. It undoes the moves made by
    /// HandleBSRegisterOnClick and HandleBSLostPasswordOnClick.
    /// </summary>
    void SetInitialBSLoginDisplay()
    {
        RegisterMethodNode.gameObject.SetActive(true);
        NameInputHintGO.SetActive(false);

        PasswordInputField.gameObject.SetActive(true);
        EmailInputField.gameObject.SetActive(false);

        BSResetPasswordBtn.gameObject.SetActive(false);
        BSRegisterBtn.gameObject.SetActive(true);
        BSLoginBtn.gameObject.SetActive(true);
        BSForgetPasswordBtn.gameObject.SetActive(true);

        _backBtn.gameObject.SetActive(false);

        // Moves the register button into the reset button's slot; the reset button itself is
        // hidden above.
        BSRegisterBtn.transform.localPosition = BSResetPasswordBtn.transform.localPosition;
        EmailInputField.transform.localPosition = _bsEmailInputPosition;
    }

    #region BackendStorm UI handlers


    void HandleBackBtnOnClick()
    {
        SetInitialBSLoginDisplay();
    }

    /// <summary>
    /// Validates name then password, stopping at the first failure, which has already shown its own
    /// dialog. On failure the callback does nothing, so the panel stays open.
    /// </summary>
    void HandleBSLoginOnClick()
    {
        if (!BSNameCheckValid())
        {
            return;
        }
        if (!BSPasswordCheckValid())
        {
            return;
        }

        SolvaraMonoSingleton<UserDataService>.Instance.RestoreUsingPassword(NameInput.Text, PasswordInputField.Text, delegate(bool success, string s)
        {
            if (success)
            {
                // The same bookkeeping as a successful sign-up: the chosen starter unit plus three
                // tutorial units, then four added to the lifetime count.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.SelectedUnitNum);
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(TutorialUnits.FUSION_UNIT);
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(TutorialUnits.EVOLVE_UNIT);
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(TutorialUnits.EVOLVE_MAT_1);
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned += 4;
                AnimateOut();

                if(GameGlobals.ActivateAnalytics)
                {
                    Analytics.CustomEvent("UA: BSLogin Signup");
                }
                
            }
        });
    }


    /// <summary>
    /// Works in two clicks. The first reveals the email field, hides login and forgot-password,
    /// moves register into the login button's slot and shows back. The second validates name,
    /// password and email in that order, then signs up.
    /// </summary>
    void HandleBSRegisterOnClick()
    {
        if (!EmailInputField.gameObject.activeSelf)
        {
            _backBtn.gameObject.SetActive(true);

            EmailInputField.gameObject.SetActive(true);

            BSLoginBtn.gameObject.SetActive(false);
            BSForgetPasswordBtn.gameObject.SetActive(false);
            BSRegisterBtn.transform.localPosition = BSLoginBtn.transform.localPosition;
        }
        else
        {
            if (!BSNameCheckValid())
            {
                return;
            } 
            if (!BSPasswordCheckValid())
            {
                return;
            }
            if (!BSEmailCheckValid())
            {
                return;
            }

            // Removing before adding leaves exactly one subscription even after repeated clicks.
            // HandleOnSignupComplete also removes itself when it fires.
            SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete -= HandleOnSignupComplete;
            SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete += HandleOnSignupComplete;
            // Unlike the other sign-up paths, this call also passes the email and password.
            SolvaraMonoSingleton<UserDataService>.Instance.Signup(NameInput.Text, SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.SelectedUnitNum, "0", 0, EmailInputField.Text, PasswordInputField.Text);
        }
    }

    /// <summary>
    /// Turns the form into a reset request: email replaces password in its slot, and only the reset
    /// and back buttons remain.
    /// </summary>
    void HandleBSLostPasswordOnClick()
    {
        EmailInputField.transform.localPosition = PasswordInputField.transform.localPosition;
        EmailInputField.gameObject.SetActive(true);
        PasswordInputField.gameObject.SetActive(false);
        BSForgetPasswordBtn.gameObject.SetActive(false);
        BSResetPasswordBtn.gameObject.SetActive(true);
        BSLoginBtn.gameObject.SetActive(false);
        BSRegisterBtn.gameObject.SetActive(false);
        _backBtn.gameObject.SetActive(true);
    }

    /// <summary>
    /// Checks name then email. The callback always shows the server's message, and on success it
    /// clicks back so the form returns to its previous view.
    /// </summary>
    void HandleBSResetPasswordOnClick()
    {
        if (!BSNameCheckValid())
        {
            return;
        }
        else if (!BSEmailCheckValid())
        {
            return;
        }
        else
        {
            SolvaraMonoSingleton<UserDataService>.Instance.ForgetPassword(NameInput.Text,
                EmailInputField.Text, delegate(bool arg1, string arg2)
                    {
                        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Reset Pasword", arg2, "Ok");

                        if (arg1)
                        {
                            _backBtn.SimulateClick();
                        }
                    }
                );
        }
    }


    #endregion
    #region GoPlayyyyyyy

    private void HandleOnFenroRiaLogOut(MelveLor.IResult r)
    {
    }

    /// <summary>
    /// Same checks and sign-up as the logged-in branch of HandleFenroRiaLoginOnClick, but it leaves
    /// _signupMethod unchanged.
    /// </summary>
    public void AfterFenroRiaNewUserShortcutCall()
    {
        if (MelveLor.MelveLor.Instance.UserSession.HasLoggedIn && MelveLor.MelveLor.Instance.UserSession.CurrentUser != null && MelveLor.MelveLor.Instance.UserSession.CurrentUser.Id != 0 &&
            BSNameCheckValid())
        {
            SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete -= HandleOnSignupComplete;
            SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete += HandleOnSignupComplete;
            SolvaraMonoSingleton<UserDataService>.Instance.Signup(NameInput.Text, SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.SelectedUnitNum, "0", MelveLor.MelveLor.Instance.UserSession.CurrentUser.Id);
        }


    }
    void HandleFenroRiaLoginOnClick()
    {
        _signupMethod = "FenroRia";
        // A session counts only if it is logged in and has a user with a nonzero id. That id is
        // then passed to Signup in the position where the guest path passes 0.
        if (MelveLor.MelveLor.Instance.UserSession.HasLoggedIn && MelveLor.MelveLor.Instance.UserSession.CurrentUser != null && MelveLor.MelveLor.Instance.UserSession.CurrentUser.Id != 0)
        {
            if (BSNameCheckValid())
            {
                SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete -= HandleOnSignupComplete;
                SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete += HandleOnSignupComplete;

                SolvaraMonoSingleton<UserDataService>.Instance.Signup(NameInput.Text, SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.SelectedUnitNum, "0", MelveLor.MelveLor.Instance.UserSession.CurrentUser.Id);
            }
        }
        else
        {
            // Without such a session the name is still validated first, then the FenroRia panel
            // opens in NewUser mode.
            if (BSNameCheckValid())
            {
                SolvaraMonoSingletonPanel<FenroRiaLoginPanel>.Instance.Mode = FenroRiaLoginPanel.ModeEnum.NewUser;
                SolvaraMonoSingletonPanel<FenroRiaLoginPanel>.Instance.AnimateIn();
            }
        }
    }


    #endregion
    #region Facebook

    /// <summary>
    /// Validates the name before starting the Facebook login. A failed login returns silently,
    /// while a failed GetMe (a non-null error string) shows an error dialog.
    /// </summary>
    void HandleFBLoginOnClick()
    {
        _signupMethod = "FB";
        if (!BSNameCheckValid())
        {
            return;
        }

        SolvaraMonoSingleton<SolvaraFacebook>.Instance.InitAndLogin(delegate(bool obj)
            {
                if (!obj)
                {
                    return;
                }
                SolvaraMonoSingleton<SolvaraFacebook>.Instance.GetMe(delegate(string arg1, FacebookMeResult arg2)
                {
                    if (arg1 != null)
                    {
                        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "Failed to connect to Facebook!", "Ok");
                    }
                    else
                    {
                        SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete -= HandleOnSignupComplete;
                        SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete += HandleOnSignupComplete;
                        // The Facebook id goes in the string argument where the guest path passes
                        // "0".
                        SolvaraMonoSingleton<UserDataService>.Instance.Signup(NameInput.Text, SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.SelectedUnitNum, arg2.id, 0);
                    }
                }, false);
            }
        );
    }
    #endregion
    #region Guest

    /// <summary>
    /// The plainest path: validate the name, then sign up with "0" and 0 in place of any external
    /// account.
    /// </summary>
    void HandleGuestLoginOnClick()
    {
        _signupMethod = "Guest";
        if (!BSNameCheckValid())
        {
            return;
        }

        SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete -= HandleOnSignupComplete;
        SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete += HandleOnSignupComplete;
        SolvaraMonoSingleton<UserDataService>.Instance.Signup(NameInput.Text, SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.SelectedUnitNum, "0", 0);
    }
    #endregion

    /// <summary>
    /// Fires once per sign-up attempt because it unsubscribes itself first; every path resubscribes
    /// before calling Signup.
    /// </summary>
    void HandleOnSignupComplete(bool success, string msg)
    {
        SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete -= HandleOnSignupComplete;
        if (!success)
        {
            SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(false);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", msg, "Ok");
            // Only a name the user left at the generated default is replaced, so the next try
            // sends a fresh random name; a typed name is kept.
            if (NameInput.Text.Equals(_defaultUsername))
            {
                _defaultUsername = "user" + UnityEngine.Random.Range(1, 100000000);
                NameInput.Text = _defaultUsername;
            }
        }
        else
        {
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.SelectedUnitNum);
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(TutorialUnits.FUSION_UNIT);
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(TutorialUnits.EVOLVE_UNIT);
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(TutorialUnits.EVOLVE_MAT_1);
            // Four matches the four units passed above, whether or not each was already recorded.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned += 4;
            AnimateOut();

            if(GameGlobals.ActivateAnalytics)
            {
                Analytics.CustomEvent("UA: Signup Complete", new Dictionary<string, object> {{"Signup Method", _signupMethod}});
            }
        }
    }


    /// <summary>
    /// Checks the name and shows one dialog for the first rule it breaks. On failure it resets
    /// NameInput to _defaultUsername. Analytics is logged whether the name passes or fails.
    /// </summary>
    private bool BSNameCheckValid()
    {
        bool isValid = true;
        string regx = "^[a-zA-Z0-9.\\-_]+$";
        // Counted before validation, so both valid and invalid tries add one.
        _attempts++;
        // The pattern allows letters, digits, '.', '-' and '_' only, and it is enforced only in
        // RestOfWorld. There an empty name fails here and gets this message rather than the
        // empty-name one.
        if (!Regex.IsMatch(NameInput.Text, regx) && GameGlobals.Region == ReleaseRegion.RestOfWorld)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            Language lang = SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage;
            if (lang == Language.Arabic)
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Your username should contain only alphanumeric characters.", "Ok");
            }
            else
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Your username can contain only alphanumeric and the following special characters [-/./_].", "Ok");
            }
            isValid = false;
        }
        else if (NameInput.Text.Length <= 0)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Username cannot be empty.", "Ok");
            isValid = false;
        }
        else if (NameInput.Text.Length < 4)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Your username should have 4 to 16 characters.", "Ok");
            isValid = false;
        }
        else if (NameInput.Text.Length != NameInput.Text.TrimEnd(' ').Length)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Your username should not contain spaces at the end.", "Ok");
            isValid = false;
        }
        else if (NameInput.Text.Length > 16)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Your username should have 4 to 16 characters.", "Ok");
            isValid = false;
        }

        // Logs the name as typed, before the reset below.
        if(GameGlobals.ActivateAnalytics)
        {
            Analytics.CustomEvent("UA: Username Selection", new Dictionary<string, object> { { "Signup Method", _signupMethod },
            { "Is Username Valid?", isValid },
            { "Number of Attempts", _attempts },
            { "Username", NameInput.Text} });
        }

        if (!isValid)
            NameInput.Text = _defaultUsername;
        
        return isValid;

    }

    /// <summary>
    /// Accepts 4 to 16 characters inclusive; content is not checked.
    /// </summary>
    private bool BSPasswordCheckValid()
    {
        bool isValid = true;
        if (PasswordInputField.Text.Length < 4)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Password", "Your password should have 4 to 16 characters.", "Ok");
            isValid = false;
        }
        else if (PasswordInputField.Text.Length > 16)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Password", "Your password should have 4 to 16 characters.", "Ok");
            isValid = false;
        }
        
        return isValid;
    }

    /// <summary>
    /// Requires at least 4 characters, an '@', and at least three characters after the first '@'.
    /// </summary>
    private bool BSEmailCheckValid()
    {
        bool isValid = true;
        if (EmailInputField.Text.Length < 4)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Email", "Invalid email.", "Ok");
            isValid = false;
        }
        else if (!EmailInputField.Text.Contains("@"))
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Email", "Invalid email.", "Ok");
            isValid = false;
        }
        else if (EmailInputField.Text.Length - EmailInputField.Text.IndexOf("@") < 4)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Email", "Invalid email.", "Ok");
            isValid = false;
        }

        return isValid;
    }
}
