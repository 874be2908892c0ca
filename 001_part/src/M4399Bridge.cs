/*
 * Passes account, payment and quit requests to a static Java plugin class through CallStatic,
 * after Init has created the class handle. Replies come back as strings to the private callbacks.
 * A non-empty string counts as success and null or empty as failure, and each callback raises its
 * base event with a null second argument. Neither Login nor LoginCallback touches the loading
 * spinner.
 */
using UnityEngine;



public class M4399Bridge : CNPlatformSingleton<M4399Bridge>
{
	private AndroidJavaClass _pluginClass;
	
	public override void Init()
	{
		_pluginClass = new AndroidJavaClass("com.battlespheres.m4399.M4399");
		_pluginClass.CallStatic("doInit");
	}
	
	public override void  Login()
	{
		_pluginClass.CallStatic("doLogin");
	}
	
	public override void  Logout()
	{
		_pluginClass.CallStatic("doLogout");
	}

	public override bool Quit()
	{
		_pluginClass.CallStatic("doQuit");
		// Returns true as soon as the quit request is sent, without waiting for the plugin.
		return true;
	}
	
	public override void  Pay (string productId, string packageId)
	{
		base.Pay(productId, packageId);
		
		var itemData = IAPService.Instance.GetIAPItemCN(productId);
		// M4399Id is sent as text, so the Java side receives a string. No server address and no
		// user id are passed.
		_pluginClass.CallStatic("doPay", 
		                        itemData.CNItemData.M4399Id.ToString(), //platformId
		                        packageId,
		                        PersistentDataController.Instance.LanguagePack.Translate(itemData.CNItemData.Name),
		                        itemData.CNItemData.RegionPrice);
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
	
	private void LoginCallback(string data)
	{
		Debug.Log ("LoginCallback: "+data);
		
		if (!string.IsNullOrEmpty(data))
		{
			if (OnLoginComplete != null)
				OnLoginComplete (true, null);
		}
		else
		{
			if (OnLoginComplete != null)
				OnLoginComplete (false, null);
		}
	}
	
	private void LogoutCallback(string data)
	{
		Debug.Log ("LogoutCallback: "+data);
		
		if (!string.IsNullOrEmpty(data))
		{
			if (OnSwitchAccountComplete != null)
				OnSwitchAccountComplete (true, null);
		}
		else
		{
			if (OnSwitchAccountComplete != null)
				OnSwitchAccountComplete (false, null);
		}
	}
	
	private void SwitchAccountCallback(string data)
	{
		Debug.Log ("SwitchAccountCallback: "+data);

		if (!string.IsNullOrEmpty(data))
		{
			if (OnLogoutComplete != null)
				OnLogoutComplete (true, null);
			
			// On success the account switch dialog follows OnLogoutComplete, whether or not a
			// handler is attached.
			ShowAccountSwitchCompleteDialog();
		}
		else
		{
			if (OnLogoutComplete != null)
				OnLogoutComplete (false, null);
		}
	}
	
	private void PayCallback(string data)
	{
		Debug.Log ("PayCallback: "+data);
		
		if (!string.IsNullOrEmpty(data))
		{
			if (OnPayComplete != null)
			{
				OnPayComplete (true, null);
				ShowPurchaseCompleteDialog();
			}
		}
		else
		{
			if (OnPayComplete != null)
				OnPayComplete (false, null);
		}
	}
}
