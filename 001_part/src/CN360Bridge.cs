/*
 * Wraps a static Java class for account, payment and quit actions. Each request goes out through
 * CallStatic, and results come back as strings to the callback methods. Init only creates the
 * class handle; the field is static, so every instance shares it, and any other call before Init
 * throws a NullReferenceException. Login takes two steps: a non-empty login result triggers a user
 * info request, and only that reply hides the spinner and raises OnLoginComplete. LogoutCallback
 * and SwitchAccountCallback both report through OnLogoutComplete.
 */
using UnityEngine;


public class CN360Bridge : CNPlatformSingleton<CN360Bridge> {

	private static AndroidJavaClass _pluginClass;

	public override void Init() {

		_pluginClass = new AndroidJavaClass ("com.brarolin.battlespheres.cn86.qihoo.CN360");

	}

	public override void Login(){

		// The spinner goes up before the request and stays up through the user info step, until
		// GotUserInfoCallback hides it.
		LoadSpinnerDialogPanel.Instance.AnimateIn();
		_pluginClass.CallStatic ("doLogin");

	}


	public override void Logout() {

		_pluginClass.CallStatic("doLogout");

	}

	public override void Pay(string productId, string packageId){

		base.Pay (productId, packageId);

		var iapItem = IAPService.Instance.GetIAPItemCN (productId);

		// Uses the production callback address unless the connection type is Staging. The address
		// reaches the plugin right after the product id.
		var url = "https://servercn.game-server.example/iapServerCallback_CN360.php";
		if(GameGlobals.ConnectionType == ServerTypeEnum.Staging)
		{
			url = "https://staging.game-server.example/iapServerCallback_CN360.php";
		}
		// The price goes as hundredths, e.g. 30 becomes "3000".
		_pluginClass.CallStatic("doPay"
		                        , "BattleSpheres"
		                        , PersistentDataController.Instance.User.MongoId
		                        , PersistentDataController.Instance.LanguagePack.Translate(iapItem.CNItemData.Name)
		                        , productId
		                        , url
		                        , packageId
		                        , ""
		                        , (iapItem.CNItemData.RegionPrice*100).ToString());

	}
	
	/// <summary>
	/// Returns true right after sending the quit request, without waiting for a reply. The app
	/// actually closes later, in QuitCallback.
	/// </summary>
	public override bool Quit()
	{
		_pluginClass.CallStatic("doQuit");
		return true;
	}

	private void GetUserInfo()
	{
		_pluginClass.CallStatic("doGetUserInfo");
	}

	#region Callbacks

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
			// Showing the spinner again keeps it visible while the user info request runs.
			LoadSpinnerDialogPanel.Instance.AnimateIn();
			GetUserInfo();
		}
		else
		{
			// An empty result hides the spinner and does not raise OnLoginComplete.
			LoadSpinnerDialogPanel.Instance.AnimateOut();
		}
	}
	
	private void LogoutCallback(string data)
	{
		Debug.Log ("LogoutCallback: "+data);
		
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

	private void GotUserInfoCallback(string data)
	{
		Debug.Log ("GotUserInfoCallback: "+data);
		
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

	public void PayCallback(string data)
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

	private void QuitCallback(string data)
	{
		// Exits the app as soon as the plugin reports back, whatever data holds.
		Application.Quit();
	}

	#endregion
}
