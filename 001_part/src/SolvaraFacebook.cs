using System;
using System.Collections;
using Prime31;
using UnityEngine;

/// <summary>
/// The game's use of Facebook through Prime31's plugin: sign-in with the read permissions, the
/// player's profile (id and name), log out, and sharing a screenshot.
/// </summary>
public class SolvaraFacebook : SolvaraMonoSingleton<SolvaraFacebook>
{
	#region Class-specific Constants
	static readonly string[] READ_PERMISSIONS = { "public_profile", "user_friends" };
	#endregion

	#region Private Fields
	bool _isInitialised;
	Action<bool> _onLoginComplete;
	FacebookMeResult _me;
	#endregion

	#region Init and Core Methods
	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(this);
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// Initialises the plugin on first use, then signs in unless a session is already open.
	/// onComplete tells whether a session is open.
	/// </summary>
	public void InitAndLogin(Action<bool> onComplete)
	{
		if (!_isInitialised)
		{
			_isInitialised = true;
			FacebookAndroid.init();
			FacebookManager.sessionOpenedEvent += HandleSessionOpened;
			FacebookManager.loginFailedEvent += HandleLoginFailed;
		}

		if (FacebookAndroid.isSessionValid())
		{
			onComplete(true);
			return;
		}

		_onLoginComplete = onComplete;
		FacebookAndroid.loginWithReadPermissions(READ_PERMISSIONS);
	}

	/// <summary>
	/// The signed-in player's profile. onComplete gets an error text, or null and the profile.
	/// Unless forceRefresh, the profile of an earlier call answers at once.
	/// </summary>
	public void GetMe(Action<string, FacebookMeResult> onComplete, bool forceRefresh)
	{
		if (!forceRefresh && _me != null)
		{
			onComplete(null, _me);
			return;
		}

		Facebook.instance.getMe((error, result) =>
		{
			if (error == null)
				_me = result;
			onComplete(error, result);
		});
	}

	public void Logout()
	{
		_me = null;
		FacebookAndroid.logout();
	}

	/// <summary>
	/// Posts a picture of the screen, signing in first when needed.
	/// </summary>
	public void ShareScreenshot()
	{
		InitAndLogin((success) =>
		{
			if (success)
				StartCoroutine(ShareScreenshotCoroutine());
		});
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// The screen is read once the frame is drawn.
	/// </summary>
	IEnumerator ShareScreenshotCoroutine()
	{
		yield return new WaitForEndOfFrame();

		Texture2D screenshot = new Texture2D(Screen.width, Screen.height);
		screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		screenshot.Apply();

		Facebook.instance.postImage(screenshot.EncodeToPNG(), "Look at my sphere!", (error, result) =>
		{
			if (error != null)
				Debug.LogWarning("Facebook share failed: " + error);
		});
	}

	void HandleSessionOpened()
	{
		CompleteLogin(true);
	}

	void HandleLoginFailed(P31Error error)
	{
		Debug.LogWarning("Facebook login failed: " + error.message);
		CompleteLogin(false);
	}

	void CompleteLogin(bool success)
	{
		Action<bool> onLoginComplete = _onLoginComplete;
		_onLoginComplete = null;
		if (onLoginComplete != null)
			onLoginComplete(success);
	}
	#endregion
}
