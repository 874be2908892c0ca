/*
 * Sets up the account panel. In Awake it fills the gender dropdown with every Gender enum name,
 * once. Each time the panel is enabled, it copies the session's current user into the fields. The
 * edit button sends the edited email, nickname and gender back through the MelveLor singleton's
 * EditProfile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelveLor;

public class AccountPnHandler   : BaseScreenHandler
{
    public Text txtAccount;
    public InputField ifNickName;
    public InputField ifEmail;
    public Dropdown ddGender;

    // Use this for initialization
    void Awake()
    {
        screenType = TestMelveLor.SCREENS.ACCOUNT_APIS;

        List<string> gender_options = new List<string>();
        foreach (Gender gender in Enum.GetValues(typeof(Gender)))
        {
            gender_options.Add(gender.ToString());
        }

        ddGender.AddOptions(gender_options);
    }

    // Filled each time the panel is shown, so it shows the user logged in now.
    void OnEnable()
    {
        UserProfile user_profile = MelveLor.MelveLor.Instance.UserSession.CurrentUser;

        txtAccount.text = user_profile.UserName;
        ifNickName.text = user_profile.NickName;
        ifEmail.text = user_profile.Email;
        // The option index stands in for the Gender value, here and in the cast on edit. This
        // matches only while the options were added in Enum.GetValues order, the dropdown started
        // empty, and the Gender values run 0, 1, 2 with no gaps.
        ddGender.value = (int)user_profile.Gender;
    }

    public void OnBtnEditProfileClicked()
    {
        MelveLor.MelveLor.Instance.EditProfile(ifEmail.text, ifNickName.text, (Gender)ddGender.value);
    }


    public static void OnEditProfile(IResult Result)
    {
    }
}
