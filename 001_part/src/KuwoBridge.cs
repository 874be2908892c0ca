/*
 * Bridges account and payment actions to a static Java plugin class. Each override forwards its
 * request with CallStatic, and replies come back as strings to the private callbacks. Init sets
 * the class handle and has to run before anything else, or the other methods throw on the null
 * field. The callbacks treat a non-empty string as success and null or empty as failure, and raise
 * their base event with a null second argument. Pay sends the CoolpadWareId together with two
 * server addresses.
 */
using UnityEngine;



public class KuwoBridge : CNPlatformSingleton<KuwoBridge>
{
	private AndroidJavaClass _pluginClass;
	
	public override void Init()
	{
		_pluginClass = new AndroidJavaClass("com.battlespheres.kuwo.Kuwo");
		_pluginClass.CallStatic("doInit");
	}
	
	public override void  Login()
	{
		_pluginClass.CallStatic("doLogin");
		LoadSpinnerDialogPanel.Instance.AnimateIn();
	}
	
	public override void  Logout()
	{
		_pluginClass.CallStatic("doLogout");
	}
	
	public override void  Pay (string productId, string packageId)
	{
		base.Pay(productId, packageId);
		
		// The payment result address and the order creation address change together to their
		// staging hosts when the connection type is Staging.
		var iapCallbackUrl = "https://servercn.game-server.example/iapServerCallback_Coolpad.php";
		var orderCreatCallbackUrl = "https://servercn.game-server.example/iapOrderCreate_Coolpad.php";
		if(GameGlobals.ConnectionType == ServerTypeEnum.Staging)
		{
			iapCallbackUrl = "https://staging.game-server.example/iapServerCallback_Coolpad.php";
			orderCreatCallbackUrl = "https://staging.game-server.example/iapOrderCreate_Coolpad.php";
		}
		
		var itemData = IAPService.Instance.GetIAPItemCN(productId);
		// The price is cast to double because CallStatic derives the Java method signature from
		// the C# argument types. Another type would make it look up a different Java method.
		_pluginClass.CallStatic("doPay", 
		                        itemData.CNItemData.CoolpadWareId,
		                        PersistentDataController.Instance.User.MongoId,
		                        productId,
		                        packageId,
		                        (double)itemData.CNItemData.RegionPrice,
		                        iapCallbackUrl,
		                        orderCreatCallbackUrl);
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
}
