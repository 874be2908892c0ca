/*
 * Runs a sign-in and registration panel whose outcome depends on Mode. Button clicks call into
 * MelveLor.MelveLor.Instance, and its OnLogin and OnRegister events come back to the handlers
 * here. Each time the panel animates in, the current session is logged out and the buttons are
 * laid out for the mode. A successful register is followed by a login with the same typed
 * credentials. A successful login then either hands back to LoginPanel, restores data through
 * UserDataService, or links the account and stores the session locally. Failures show a
 * DialogPanel message and log out again.
 */
using System;
using UnityEngine;

/// <summary>
/// Panel for signing in to or registering a FenroRia account, then starting a new game, restoring
/// progress or linking the current account, depending on Mode.
/// </summary>
public class FenroRiaLoginPanel : NonStackablePanel<FenroRiaLoginPanel>
{
    public tk2dUIItem FenroRiaNodeBackBtn;
    public TextMeshProTextInput FenroRiaUsernameInput;
    public TextMeshProTextInput PasswordInput;
    public TextMeshProTextInput EmailInput;
    public TextMeshProTextInput ReferralInput;
    public tk2dUIItem FenroRiaLoginBtn;
    public tk2dUIItem FenroRiaRegisterBtn;
    public Transform RegisterBtnInitPos;
    public Transform LoginBtnInitPos;

    /// <summary>
    /// Not serialised, so the caller must set it before AnimateIn. It picks the button layout, the
    /// back-button target and what a successful login does.
    /// </summary>
    [NonSerialized]
    public ModeEnum Mode;

    /// <summary>
    /// Guards the one-time subscriptions in AnimateIn, so repeated showings do not add the same
    /// handlers again and run them several times per click or event.
    /// </summary>
    bool _isInitialised = false;

    public enum ModeEnum
    {
        NewUser,
        Link,
        Restore
    }

    public override void AnimateIn(float offset = 0)
    {
        base.AnimateIn(offset);
        if (!_isInitialised)
        {
            _isInitialised = true;
            FenroRiaLoginBtn.OnClick += HandleFenroRiaLoginOnClick;
            FenroRiaRegisterBtn.OnClick += HandleFenroRiaRegisterOnClick;
            FenroRiaNodeBackBtn.OnClick += HandleBackBtnOnClick;
            MelveLor.MelveLor.Instance.OnLogin += HandleOnFenroRiaLogin;
            MelveLor.MelveLor.Instance.OnRegister += HandleOnFenroRiaRegister;
            MelveLor.MelveLor.Instance.OnLogOut += HandleOnLogOut;
        }

        // Logging out on every showing starts each visit without a session; HandleOnLogOut does
        // nothing in response.
        MelveLor.MelveLor.Instance.LogOut();

        // Restore offers only login: the register button is hidden and the login button takes the
        // register button's slot.
        if (Mode == ModeEnum.Restore)
        {
            FenroRiaRegisterBtn.gameObject.SetActive(false);
            FenroRiaLoginBtn.transform.localPosition = RegisterBtnInitPos.localPosition;
        }
        else
        {
            FenroRiaRegisterBtn.gameObject.SetActive(true);
            FenroRiaLoginBtn.transform.localPosition = LoginBtnInitPos.localPosition;
            FenroRiaRegisterBtn.transform.localPosition = RegisterBtnInitPos.localPosition;
        }

        // The email and referral fields belong to the registration step, so each showing returns
        // to the login step with them hidden and the login button visible.
        EmailInput.gameObject.SetActive(false);
        ReferralInput.gameObject.SetActive(false);
        FenroRiaLoginBtn.gameObject.SetActive(true);
        FenroRiaRegisterBtn.transform.localPosition = RegisterBtnInitPos.localPosition;
    }

    /// <summary>
    /// NewUser returns to LoginPanel, Link returns to SettingsPanel, and Restore only closes this
    /// panel.
    /// </summary>
    void HandleBackBtnOnClick()
    {
        if (Mode == ModeEnum.NewUser)
        {
            SolvaraMonoSingletonPanel<LoginPanel>.Instance.AnimateIn();
        }
        else if (Mode == ModeEnum.Restore)
        {
            AnimateOut();
        }
        else if (Mode == ModeEnum.Link)
        {
            SolvaraMonoSingletonPanel<SettingsPanel>.Instance.AnimateIn();
        }
    }

    public override void AnimateOut(bool setInactiveAfterAnimateOut = true)
    {
        base.AnimateOut(setInactiveAfterAnimateOut);
    }

    void HandleFenroRiaLoginOnClick()
    {
        // The spinner stays up until HandleOnFenroRiaLogin receives the OnLogin result and hides
        // it.
        SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn();
        MelveLor.MelveLor.Instance.Login(FenroRiaUsernameInput.Text, PasswordInput.Text);
    }

    void HandleFenroRiaRegisterOnClick()
    {
        // The register button works in two steps and uses the login button's visibility as its
        // state. The first click hides login, moves register into its place and reveals the email
        // and referral fields; the second click, with login hidden, sends the registration.
        if (!FenroRiaLoginBtn.gameObject.activeSelf)
        {
            SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn();
            // Only the username, password, email and referral text come from the panel; the three
            // null arguments and MelveLor.Gender.Other are fixed.
            MelveLor.MelveLor.Instance.Register(FenroRiaUsernameInput.Text, PasswordInput.Text, EmailInput.Text, null, null, null, MelveLor.Gender.Other, ReferralInput.Text);
        }
        else
        {
            FenroRiaLoginBtn.gameObject.SetActive(false);
            FenroRiaRegisterBtn.transform.localPosition = FenroRiaLoginBtn.transform.localPosition;
            EmailInput.gameObject.SetActive(true);
            ReferralInput.gameObject.SetActive(true);
        }
    }

    void HandleOnLogOut(MelveLor.IResult r)
    {
    }

    void HandleOnFenroRiaRegister(MelveLor.IResult result)
    {
        MelveLor.RegisterResult res = result as MelveLor.RegisterResult;
        // On success the spinner is left up, because the follow-up Login ends in
        // HandleOnFenroRiaLogin, which hides it.
        if (res.Succeeded)
        {
            MelveLor.MelveLor.Instance.Login(FenroRiaUsernameInput.Text, PasswordInput.Text);
        }
        else
        {
            SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(false);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            // Shows the server message when there is one, otherwise the error code as text.
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("FenroRia Error", res.Message == null ? res.ErrorCode.ToString() : res.Message, "Ok", null, true, false);

            MelveLor.MelveLor.Instance.LogOut();
        }
    }

    void HandleOnFenroRiaLogin(MelveLor.IResult result)
    {
        // Every OnLogin result passes through here, including logins started by the register flow,
        // and the spinner is hidden first in all cases.
        SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(false);

        MelveLor.LoginResult res = result as MelveLor.LoginResult;
        if (res.Succeeded)
        {
            if (Mode == ModeEnum.NewUser)
            {
                SolvaraMonoSingletonPanel<LoginPanel>.Instance.AnimateIn();
                SolvaraMonoSingletonPanel<LoginPanel>.Instance.AfterFenroRiaNewUserShortcutCall();
            }
            else if (Mode == ModeEnum.Restore)
            {
                // Passes the logged-in user's Id. On success the panel closes; on failure the
                // session is logged out and the panel stays open, and the second callback argument
                // is not used.
                SolvaraMonoSingleton<UserDataService>.Instance.RestoreUsingFenroRia(MelveLor.MelveLor.Instance.UserSession.CurrentUser.Id, (arg1, arg2) =>
                {
                    if (arg1)
                    {
                        AnimateOut();
                    }
                    else
                    {
                        MelveLor.MelveLor.Instance.LogOut();
                    }
                });
            }
            else if (Mode == ModeEnum.Link)
            {
                // OnFenroRiaLinkOnComplete receives the link outcome later.
                SolvaraMonoSingleton<UserDataService>.Instance.LinkFenroRiaAccount(MelveLor.MelveLor.Instance.UserSession.CurrentUser.Id, OnFenroRiaLinkOnComplete);

                // The session is saved locally as soon as the link request is sent, without
                // waiting for OnFenroRiaLinkOnComplete.
                SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.FenroRiaSession = MelveLor.MelveLor.Instance.UserSession;
                SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
            }

        }
        else
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("FenroRia Error", res.Message == null ? res.ErrorCode.ToString() : res.Message, "Ok", null, true, false);
            MelveLor.MelveLor.Instance.LogOut();
        }
    }

    void OnFenroRiaLinkOnComplete(bool arg1, string arg2)
    {
        if (arg1)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success", "Your account is succesfully linked to a FenroRia Account!", "Ok", null, true, false);
            AnimateOut();
        }
        else
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            // On failure the second argument becomes the dialog text with no title, and the
            // session is logged out.
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(null, arg2, "Ok", null, true, false);
            MelveLor.MelveLor.Instance.LogOut();
        }
    }
}
