/*
 * Sends account, payment and quit requests to a static Java plugin class through CallStatic, and
 * receives results as strings in the private callbacks. Init creates the class handle, and every
 * later call depends on it. EarlyLogin and Login send the same doLogin request. LoginCallback
 * hides the loading spinner on every result and raises OnLoginComplete, with true for a non-empty
 * string and false otherwise. Quit returns true right away, and QuitCallback closes the app when
 * the plugin answers.
 */
using UnityEngine;



public class LenovoBridge : CNPlatformSingleton<LenovoBridge>
{
	private AndroidJavaClass _pluginClass;
	
	public override void Init()
	{
		_pluginClass = new AndroidJavaClass("com.battlespheres.lenovo.Lenovo");
		_pluginClass.CallStatic("doInit");
	}
	
	public override void  EarlyLogin()
	{
		_pluginClass.CallStatic("doLogin");
	}

	public override void  Login()
	{
		_pluginClass.CallStatic("doLogin");
	}
	
	public override void  Logout()
	{
		_pluginClass.CallStatic("doLogout");
	}
	
	public override void  Pay (string productId, string packageId)
	{
		base.Pay(productId, packageId);

		var itemData = IAPService.Instance.GetIAPItemCN(productId);
		// No server address is sent here. The plugin gets the LenovoWareId, the user's MongoId,
		// both ids and the region price.
		_pluginClass.CallStatic("doPay", 
		                        itemData.CNItemData.LenovoWareId,
		                        PersistentDataController.Instance.User.MongoId,
		                        productId,
		                        packageId,
		                        itemData.CNItemData.RegionPrice);
	}
	
	public override bool Quit()
	{
		_pluginClass.CallStatic("doQuit");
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
	
	private void LoginCallback(string data)
	{
		Debug.Log ("LoginCallback: "+data);

		LoadSpinnerDialogPanel.Instance.AnimateOut();
		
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
			// On success the purchase dialog is requested before OnPayComplete is raised.
			ShowPurchaseCompleteDialog();
			
			if (OnPayComplete != null)
				OnPayComplete (true, null);
		}
		else
		{
			if (OnPayComplete != null)
				OnPayComplete (false, null);
		}
	}
	
	private void QuitCallback(string data)
	{
		// Closes the app on any reply, whatever data holds.
		Application.Quit();
	}
}
