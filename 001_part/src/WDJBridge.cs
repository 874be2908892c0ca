/*
 * Wraps an Android Java plugin behind the CNPlatform methods through static JNI calls, as a
 * singleton. Init only creates the plugin handle, which every other method needs first. Pay passes
 * the product and package ids as one comma-joined string. The private callbacks receive native
 * result strings and raise the inherited completion events.
 */
using UnityEngine;

/// <summary>
/// This class handles all the Wan Dou Jia SDK bridge function to Unity
/// </summary>
public class WDJBridge : CNPlatformSingleton<WDJBridge>
{
	/// <summary>
	/// Null until Init, so an earlier call to any other method throws.
	/// </summary>
	private AndroidJavaClass _pluginClass;

	public override void Init()
	{
		_pluginClass = new AndroidJavaClass("com.battlespheres.wdj.WDJ");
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

		IAPService.ItemData item = IAPService.Instance.GetIAPItemCN(productId);
		// The ids are joined with a comma, so productId "p1" and packageId "k2" become "p1,k2".
		// Casting the price to long makes the JNI argument a Java long.
		_pluginClass.CallStatic("doPay", new object[]
        {
			PersistentDataController.Instance.LanguagePack.Translate(item.CNItemData.Name),
            productId+","+packageId,
            (long)item.CNItemData.RegionPrice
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

		// Success depends only on a non-empty payload.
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
			// Records the purchase and shows the dialog before OnPayComplete fires.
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
