using UnityEngine;

/// <summary>
/// Basic Singleton.
/// </summary>
public abstract class CNPlatformSingleton<T> : CNPlatform where T : CNPlatformSingleton<T>
{
	/// <summary>
	/// Singleton design pattern
	/// </summary>
	protected static T _instance;
	public static T Instance {
		get {
			// Lookup order is: the cached instance, then one found in the scene, then a new
			// GameObject.
			if(!_instance)
			{
				_instance = FindObjectOfType(typeof(T)) as T;

				if (!_instance)
				{
					_instance = new GameObject(typeof(T).ToString(), typeof(T)).GetComponent<T>(); // Add it to a new gameobject

					if(!_instance && Application.isEditor) // Ensure it gets assigned;
						Debug.LogError("Problem during the creation of " + typeof(T).ToString());
				}

				// Ensure that the instance is fully constructor
				if(_instance)
					_instance.InstanceContructor();
			}

			return _instance;
		}
	}
	public static T Reference
	{
		get 
		{
			// Never creates an instance. It returns null until one exists.
			return _instance; 
		}
	}
	
	protected virtual void Awake()
	{
		// The first instance to wake keeps the slot. Later ones still survive scene loads.
		if (!_instance)
			_instance = this as T;

		DontDestroyOnLoad(this.gameObject);
	}
	
	protected virtual void OnDestroy()
	{
		// This clears the slot even when a different instance is destroyed.
		_instance = null;
	}

	/// <summary>
	/// This is the real constructor for this singleton, but will only be called when the instance is created
	/// </summary>
	protected virtual void InstanceContructor() {}

	protected void ShowPurchaseCompleteDialog()
	{
		DialogPanel.Instance.AnimateIn();
		DialogPanel.Instance.UpdatePanel("Shop", "Your purchase is complete. It will be sent your mailbox once it has been processed.", "Ok", null, true, false);

		// The purchase is recorded locally with the server time, before the server confirms it.
		PersistentDataController.Instance.User.IAPRecords.IAPPurchased.Add (new IAPPurchaseRecord ()
        {
            Id = _instance.LastPayingProductId,
            Timestamp = GeneralService.Instance.TryGetServerTime
        });

		// Refresh only an open shop. A Reference that is null means it was never created.
		if(ShopPanel.Reference != null && ShopPanel.Reference.IsShowing)
			ShopPanel.Reference.RefreshGemShop();

		IAPService.Instance.CNInformClientOfPotentialSuccessPurchase(LastPayingProductId);
	}

	protected void ShowAccountSwitchCompleteDialog()
	{
		DialogPanel.Instance.AnimateIn();
		DialogPanel.Instance.UpdatePanel("Account", "Account switch detected. Please restart the game.", "Ok", null, true, false);
		// Each call adds one more handler to the OK button.
		DialogPanel.Instance.OkBtn.OnClick += delegate {
			// User data and prefs are wiped before quitting, so the restart starts clean.
			PersistentDataController.Instance.ClearUserData();
			PlayerPrefs.DeleteAll();
			Application.Quit();
		};
	}
}
