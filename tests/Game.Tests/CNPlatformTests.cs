/*
 * Drives the China platform bridges through their public calls and checks two sides: the Java
 * calls collected in AndroidJavaClass.Calls, and the events each bridge raises once Device answers
 * by SendMessage to the GameObject named after the bridge. The constructor clears the collected
 * calls, and SignUpInChina clears them again after signing up, so Calls.Last() is the bridge's own
 * call. Region is set on the object GameGlobals holds statically, so Dispose puts it back.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The China platform bridges: each call reaches the Android SDK (the device stand-in records it), and the
/// device's answer comes back as UnitySendMessage to the bridge's GameObject, named after the bridge.</summary>
public class CNPlatformTests : GameTest
{
	/// <summary>
	/// Reads GameGlobals' private static _so field by reflection, so tests can set Region on the
	/// same object GameGlobals holds.
	/// </summary>
	static GameGlobalsSO Globals { get { return (GameGlobalsSO)typeof(GameGlobals).GetField("_so", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); } }
	static UserData User { get { return SolvaraMonoSingleton<PersistentDataController>.Instance.User; } }

	/// <summary>The scene camera the panels hang on.</summary>
	public CNPlatformTests()
	{
		EngineHost.CreateSceneObject<CameraAnchor>("CameraAnchor");
		// Calls is static and is compared as a whole in the login test, so entries from earlier
		// tests must go.
		AndroidJavaClass.Calls.Clear();
	}

	public override void Dispose()
	{
		// Restored before base.Dispose, so a later test that never sets the region starts in
		// RestOfWorld.
		Globals.Region = ReleaseRegion.RestOfWorld;
		base.Dispose();
	}

	/// <summary>What the Java side does: UnitySendMessage(bridge, method, data).</summary>
	static void Device(string bridge, string method, string data) { GameObject.Find(bridge).SendMessage(method, data); }

	/// <summary>A China build with a signed-up player and the CN item data pulled.</summary>
	static void SignUpInChina()
	{
		Globals.Region = ReleaseRegion.China;
		Accounts.SignUpNewPlayer();
		// Pay needs the CN item data, so the sign-up is not done until IsIAPDataPulled turns true
		// within the limit of 600.
		Assert.True(EngineHost.RunUntil(() => SolvaraMonoSingleton<IAPService>.Instance.IsIAPDataPulled, 600));
		// Drops the sign-up traffic, so Calls.Last() in a test is the bridge's own SDK call.
		AndroidJavaClass.Calls.Clear();
	}

	[Fact]
	public void InitLoginAndLogoutReachTheSdkAndCallBack()
	{
		var uc = UCBridge.Instance;
		bool? login = null, logout = null;
		uc.OnLoginComplete += (ok, message) => login = ok;
		uc.OnSwitchAccountComplete += (ok, message) => logout = ok;
		uc.Init();
		uc.Login();
		Assert.True(LoadSpinnerDialogPanel.Instance.IsShowing);
		// A body with a uid reports success and hides the spinner that Login opened.
		Device("UCBridge", "LoginCallback", "{\"uid\":\"42\"}");
		Assert.True(login);
		Assert.False(LoadSpinnerDialogPanel.Instance.IsShowing);
		// An empty body raises the same event with false.
		Device("UCBridge", "LoginCallback", "");
		Assert.False(login);

		uc.Logout();
		Device("UCBridge", "LogoutCallback", "ok");
		Assert.True(logout);
		// Exactly these three entries, in call order; the callbacks add none.
		Assert.Equal(new[] { "com.battlespheres.uc.UC.doInit()", "com.battlespheres.uc.UC.doLogin()", "com.battlespheres.uc.UC.doLogout()" }, AndroidJavaClass.Calls);
	}

	[Fact]
	public void PayReachesTheSdkAndItsCallbackRecordsThePurchase()
	{
		SignUpInChina();
		var uc = UCBridge.Instance;
		uc.Init();
		bool? paid = null;
		int transactions = 0;
		uc.OnPayComplete += (ok, message) => paid = ok;
		SolvaraMonoSingleton<IAPService>.Instance.OnTransactionComplete += () => transactions++;

		uc.Pay("caromgem1b_china", "1");
		// doPay receives the player's MongoId and name, the product id, the passed "1", a fixed 6
		// and the server callback address.
		Assert.Equal("com.battlespheres.uc.UC.doPay(" + User.MongoId + ", " + User.Name + ", caromgem1b_china, 1, 6, https://servercn.gameserver.example/iapServerCallback_UC.php)", AndroidJavaClass.Calls.Last());
		// An empty order id counts as a failed payment and records no purchase.
		Device("UCBridge", "PayCallback", "");
		Assert.False(paid);
		Assert.Empty(User.IAPRecords.IAPPurchased);

		// A non-empty order id records the product once, raises OnTransactionComplete once and
		// opens the completion dialog.
		Device("UCBridge", "PayCallback", "order-1");
		Assert.True(paid);
		Assert.Equal("caromgem1b_china", User.IAPRecords.IAPPurchased.Single().Id);
		Assert.Equal(1, transactions);
		Assert.True(DialogPanel.Instance.IsShowing);
		Assert.StartsWith("Your purchase is complete.", DialogPanel.Instance.DialogBoxText.text);
	}

	[Fact]
	public void QuitWaitsForThePlatformsAnswer()
	{
		var uc = UCBridge.Instance;
		uc.Init();
		// Quit returns true and asks the SDK, but the engine keeps running until QuitCallback
		// arrives.
		Assert.True(uc.Quit());
		Assert.Equal("com.battlespheres.uc.UC.doQuit()", AndroidJavaClass.Calls.Last());
		Assert.False(EngineHost.QuitRequested);
		Device("UCBridge", "QuitCallback", "");
		Assert.True(EngineHost.QuitRequested);
	}

	/// <summary>360 reports the login only after its user info arrives, and takes the price in hundredths.</summary>
	[Fact]
	public void CN360LogsInThroughUserInfoAndPaysInHundredths()
	{
		SignUpInChina();
		var qihoo = CN360Bridge.Instance;
		bool? login = null;
		qihoo.OnLoginComplete += (ok, message) => login = ok;
		qihoo.Init();
		qihoo.Login();
		// The token alone raises no login event; the bridge requests the user info first.
		Device("CN360Bridge", "LoginCallback", "token");
		Assert.Null(login);
		Assert.Equal("com.brarolin.battlespheres.cn86.qihoo.CN360.doGetUserInfo()", AndroidJavaClass.Calls.Last());
		Device("CN360Bridge", "GotUserInfoCallback", "{\"id\":\"7\"}");
		Assert.True(login);
		Assert.False(LoadSpinnerDialogPanel.Instance.IsShowing);

		qihoo.Pay("caromgem2_china", "2");
		// Only the tail of doPay is checked: the passed "2", an empty field, and 3000 as the
		// amount.
		Assert.EndsWith(", 2, , 3000)", AndroidJavaClass.Calls.Last());
	}
}
