using System;
using UnityEngine;

/// <summary>
/// depends on the deployment CPI, it will create the corresponding script. e.g Mz, UC, OPPO
/// </summary>
public class CNPlatform : SolvaraMonoBehaviour
{
	/// <summary>
	/// Listeners get success plus an optional message. The bridges here always pass null.
	/// </summary>
	[NonSerialized]
	public Action<bool, string> OnLoginComplete;		// error message
	[NonSerialized]
	public Action<bool, string> OnLogoutComplete;
	[NonSerialized]
	public Action<bool, string> OnSwitchAccountComplete;
	[NonSerialized]
	public Action<bool, string> OnPayComplete;

	/// <summary>
	/// Kept obscured in memory. It holds the latest Pay product id until a callback records it.
	/// </summary>
	protected CodeStage.AntiCheat.ObscuredTypes.ObscuredString _lastPayingProductId;
	public string LastPayingProductId { get { return _lastPayingProductId; } }

	public virtual void Init() {}
	public virtual void EarlyLogin() {} // login when game start
	public virtual void Login() {}
	public virtual void Logout() {}
	public virtual bool Quit() {return false;}
	/// <summary>
	/// Subclasses must call this before starting native payment.
	/// </summary>
	public virtual void Pay(string productId, string packageId) { _lastPayingProductId = productId; }
	public virtual bool IsLoggedIn() {return false;}
	public virtual string GetPlatformUserId() {return string.Empty;}
	public virtual string GetPlatformUsername() {return string.Empty;}
	public virtual string GetPlatformSessionKey() {return string.Empty;}
	public virtual void SetDebugMode() {}
}
