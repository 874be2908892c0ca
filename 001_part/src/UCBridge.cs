/*
 * Links the game to an Android Java plugin by static JNI calls, as a CNPlatform singleton. Init
 * builds the plugin handle that all later calls need. Pay sends user and product data with a
 * callback URL that depends on the server type. Native results come back as one-string messages to
 * the private callbacks, which raise the inherited events. Quit defers the actual exit to
 * QuitCallback.
 */
using UnityEngine;

public class UCBridge : CNPlatformSingleton<UCBridge>
{
	/// <summary>
	/// Assigned only in Init. Calling any other method before Init throws.
	/// </summary>
	private AndroidJavaClass _pluginClass;

	public override void Init()
	{
		_pluginClass = new AndroidJavaClass("com.battlespheres.uc.UC");
		_pluginClass.CallStatic("doInit");
	}

	public override void Login()
	{
		_pluginClass.CallStatic("doLogin");
		LoadSpinnerDialogPanel.Instance.AnimateIn(0f);
	}

	public override void Logout()
	{
		_pluginClass.CallStatic("doLogout");
	}

	public override void Pay(string productId, string packageId)
	{
		base.Pay(productId, packageId);

		string serverUrlPath = "https://servercn.gameserver.example/iapServerCallback_UC.php";
		// Only the Staging connection type selects the staging host. Every other type keeps the
		// production URL.
		if(GameGlobals.ConnectionType == ServerTypeEnum.Staging)
			serverUrlPath = "https://staging.gameserver.example/iapServerCallback_UC.php";
			
		IAPService.ItemData item = IAPService.Instance.GetIAPItemCN(productId);
		// The price is boxed as a float, and that type sets the JNI parameter type the Java doPay
		// must declare.
		_pluginClass.CallStatic("doPay", new object[]
        {
			PersistentDataController.Instance.User.MongoId,
			PersistentDataController.Instance.User.Name,
			productId,
			packageId,
			(float)item.CNItemData.RegionPrice,
			serverUrlPath
        });
	}

	public override bool Quit()
	{
		_pluginClass.CallStatic("doQuit");
		// True tells the caller the platform handles the exit. The app closes later, in
		// QuitCallback.
		return true;
	}

	public override bool IsLoggedIn()
	{
		return _pluginClass.CallStatic<bool>("isLoggedIn");
	}

	public override string GetPlatformUserId()
	{
		return _pluginClass.CallStatic<string>("getPlatformUserId");
	}

	public override string GetPlatformUsername()
	{
		return _pluginClass.CallStatic<string>("getPlatformUsername");
	}

	public override string GetPlatformSessionKey()
	{
		return _pluginClass.CallStatic<string>("getPlatformSessionKey");
	}

	public override void SetDebugMode()
	{
		_pluginClass.CallStatic("setDebugMode");
	}

	void LoginCallback(string data)
	{
		Debug.Log("LoginCallback: "+data);
		LoadSpinnerDialogPanel.Instance.AnimateOut();

		// Null or empty means failure. Any other payload, whatever its content, means success.
		if(!string.IsNullOrEmpty(data))
		{
			if(OnLoginComplete != null)
				OnLoginComplete(true, null);
		}
		else 
		{
			if(OnLoginComplete != null)
				OnLoginComplete(false, null);
		}
	}

	void LogoutCallback(string data)
	{
		Debug.Log("LogoutCallback: "+data);

		if(!string.IsNullOrEmpty(data))
		{
			if(OnSwitchAccountComplete != null)
				OnSwitchAccountComplete(true, null);
		}
		else 
		{
			if(OnSwitchAccountComplete != null)
				OnSwitchAccountComplete(false, null);
		}
	}

	void SwitchAccountCallback(string data)
	{
		Debug.Log("SwitchAccountCallback: "+data);

		if(!string.IsNullOrEmpty(data))
		{
			if(OnLogoutComplete != null)
				OnLogoutComplete(true, null);
		}
		else 
		{
			if(OnLogoutComplete != null)
				OnLogoutComplete(false, null);
		}
	}

	void PayCallback(string data)
	{
		Debug.Log("PayCallback: "+data);

		if(!string.IsNullOrEmpty(data))
		{
			// Logs the purchase under _lastPayingProductId before listeners are told.
			base.ShowPurchaseCompleteDialog();

			if(OnPayComplete != null)
				OnPayComplete(true, null);
		}
		else 
		{
			if(OnPayComplete != null)
				OnPayComplete(false, null);
		}
	}

	void QuitCallback(string data)
	{
		Application.Quit();
	}
}
