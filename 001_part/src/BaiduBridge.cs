/*
 * Connects the game to an Android account and payment plugin through static Java calls, with one
 * C# override per action. Init must run first because it creates the Java class handle that every
 * other method uses; before Init, any call throws a NullReferenceException. Requests go out
 * through CallStatic, and results come back as strings to the private callbacks. The callbacks
 * read a non-empty string as success and null or empty as failure, then raise the matching base
 * event with a null second argument.
 */
using UnityEngine;



public class BaiduBridge : CNPlatformSingleton<BaiduBridge>
{
	private AndroidJavaClass _pluginClass;
	
	public override void Init()
	{
		_pluginClass = new AndroidJavaClass("com.battlespheres.baidu.Baidu");
		_pluginClass.CallStatic("doInit");
	}
	
	public override void  Login()
	{
		_pluginClass.CallStatic("doLogin");
		// The spinner goes up after the request is sent and only LoginCallback hides it, so it
		// stays visible until the plugin reports a login result.
		LoadSpinnerDialogPanel.Instance.AnimateIn();
	}
	
	public override void  Logout()
	{
		_pluginClass.CallStatic("doLogout");
	}
	
	public override void  Pay (string productId, string packageId)
	{
		base.Pay(productId, packageId);
		
		base.Pay(productId, packageId);
		
		// Uses the production callback address by default and swaps in the staging one when the
		// connection type is Staging. The plugin receives the address as the third argument, after
		// the translated name and description.
		var url = "https://servercn.game-server.example/iapServerCallback_Baidu.php";
		if(GameGlobals.ConnectionType == ServerTypeEnum.Staging)
		{
			url = "https://staging.game-server.example/iapServerCallback_Baidu.php";
		}
		
		// Name and description pass through the language pack, so the plugin shows translated
		// text. The user's MongoId, both ids and the region price follow them.
		var itemData = IAPService.Instance.GetIAPItemCN(productId);
		_pluginClass.CallStatic("doPay", 
		    PersistentDataController.Instance.LanguagePack.Translate(itemData.CNItemData.Name),
		    PersistentDataController.Instance.LanguagePack.Translate(itemData.CNItemData.Description),
		    url,
		    PersistentDataController.Instance.User.MongoId,
		    productId,
		    packageId,
		    itemData.CNItemData.RegionPrice);
	}

	public override bool  Quit()
	{
		_pluginClass.CallStatic("doQuit1");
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
			{
				OnLogoutComplete (true, null);
				ShowAccountSwitchCompleteDialog();
			}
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
