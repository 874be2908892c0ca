/*
 * Connects the game to one Android Java plugin through static JNI calls, as a CNPlatform
 * singleton. Init must run first because it creates the plugin handle that every other method
 * uses. Login, Logout and Pay start work on the Java side. Results arrive later as single string
 * messages to the private callbacks, which raise the base class's completion events. Pay saves the
 * product id first, so the success dialog can record it.
 */
using MelveLor;
using UnityEngine;

public class MzBridge : CNPlatformSingleton<MzBridge>
{
	/// <summary>
	/// Stays null until Init runs, so any other method called earlier throws a
	/// NullReferenceException.
	/// </summary>
	private AndroidJavaClass _pluginClass;

	public override void Init()
	{
		_pluginClass = new AndroidJavaClass("com.battlespheres.mz.Mz");
		_pluginClass.CallStatic("doInit");
	}

	public override void Login()
	{
		_pluginClass.CallStatic("doLogin");
		// The spinner opens at once and stays open until LoginCallback closes it, whether the
		// login succeeds or fails.
		LoadSpinnerDialogPanel.Instance.AnimateIn(0f);
	}

	public override void Logout()
	{
		_pluginClass.CallStatic("doLogout");
	}

	public override void Pay(string productId, string packageId)
	{
		// Sets _lastPayingProductId, which ShowPurchaseCompleteDialog reads when PayCallback later
		// reports success.
		base.Pay(productId, packageId);

		string serverUrlPath = "https://servercn.gameserver.example/iapOrderCreate_Mz.php";
		if(GameGlobals.ConnectionType == ServerTypeEnum.Staging)
			serverUrlPath = "https://staging.gameserver.example/iapOrderCreate_Mz.php";

		IAPService.ItemData item = IAPService.Instance.GetIAPItemCN(productId);
		// The seven arguments are positional, and their boxed runtime types build the JNI
		// signature, so their order and types must match the Java method.
		_pluginClass.CallStatic("doPay", new object[]
        {
            PersistentDataController.Instance.LanguagePack.Translate(item.CNItemData.Name),
            PersistentDataController.Instance.LanguagePack.Translate(item.CNItemData.Description),
			PersistentDataController.Instance.User.MongoId,
			productId,
			packageId,
			item.CNItemData.RegionPrice,
			serverUrlPath
        });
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

		// Any non-empty payload counts as success and a null or empty one as failure. The payload
		// is only logged, and the message argument is always null.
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
}
