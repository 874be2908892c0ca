/*
 * Sells in-app products and reports each purchase to the game server. Awake fills a fixed table of
 * product ids. The Start coroutine waits for persistent data, a user id and the server clock; in
 * the China region it then suffixes the ids and fetches local item data, starts Unity IAP where it
 * applies, fetches package data and re-sends any purchase left unclaimed. A purchase goes through
 * PurchaseIAPItem, BuyProduct and Unity IAP's ProcessPurchase, which saves the product as
 * unclaimed before InformGameServerOfSuccessfulPurchase posts an encrypted request whose reply
 * updates gems, records, package counts and the dialog. Server and store callbacks set three
 * pulled flags, which IsIAPDataPulled combines.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using GameAnalyticsSDK;
using Newtonsoft.Json;
using Prime31;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

/// <summary>
/// Implements IStoreListener, so Unity IAP reports back through OnInitialized, OnInitializeFailed,
/// ProcessPurchase and OnPurchaseFailed on this same instance.
/// </summary>
public class IAPService : SolvaraMonoSingleton<IAPService>, IStoreListener
{
	/// <summary>
	/// Raised only after a package response has been decrypted, deserialized and filtered; the
	/// error and exception paths of GetIAPPackageData do not raise it.
	/// </summary>
	public event OnIAPPackagePulledDelegate OnIAPPackagesPulled;
	public delegate void OnIAPPackagePulledDelegate();

	/// <summary>
	/// Raised after a server-confirmed purchase has been applied, and also by
	/// CNInformClientOfPotentialSuccessPurchase, which does no server check of its own.
	/// </summary>
	public event OnTransactionCompleteDelegate OnTransactionComplete;
	public delegate void OnTransactionCompleteDelegate();

	/// <summary>
	/// Deserialized from the dataIAPItems reply, keyed by product id; RegionPrice and
	/// RegionCurrency feed the analytics transaction in the China purchase path.
	/// </summary>
	public class IAPItemData
	{
		public string Name;
		public string Description;
		public string FirstPurchaseDesc;
		public string RegionCurrency;
		public int RegionPrice;

		public int LenovoWareId;
		public int CoolpadWareId;
		public int M4399Id;
	}

	/// <summary>
	/// GemsLeft is the new total balance, not the amount bought; the gain is derived by subtracting
	/// the gems held locally.
	/// </summary>
	public class IAPPurchaseReturnData
	{
		public int GemsLeft;
		public int Price;
		public IAPRecords IAPRecords;
	}

	/// <summary>
	/// Deserialized from the package reply. FilterIAPPackages keeps a package only while
	/// StartTimestamp &lt;= server time &lt; EndTimestamp and MaxPurchases is positive or -1;
	/// Duration is in seconds and is divided by 86400 for display.
	/// </summary>
	public class IAPPackage
	{
		public int _id;
		public int MaxPurchases;
		public string PackageName;
		public string PackageId;
		public string PackageImageName;
		public string PackageIngameSpriteName;
		public string AdditionalDescription;
		public int Duration;
		public int StartTimestamp;
		public int EndTimestamp;
		public RewardData[] PackageRewards;

		/// <summary>
		/// Stays null until GetIAPPackageImage's request returns a texture, which can be after the
		/// package list is already in use.
		/// </summary>
		public Texture2D PackageTexture = null;
	}

	/// <summary>
	/// Reads true from construction until Start finds no saved unclaimed purchase or a server reply
	/// for one has been handled.
	/// </summary>
	public bool UnclaimedPackagesPending
	{
		get
		{
			return _unclaimedPackagesPending;
		}
	}

    public bool IsIAPDataPulled
    {
        get
        {
            // Only the China region fetches item data, so only there does readiness also wait on
            // _iapItemsPulled.
            if (GameGlobals.Region == ReleaseRegion.China)
                return _iapPackagePulled && _iapItemsPulled && _unityIAPPulled;
            else
                return _iapPackagePulled && _unityIAPPulled;
        }
    }

    /// <summary>
    /// Null until OnInitialized stores it; it remains null when initialisation fails or is skipped
    /// for China on Android.
    /// </summary>
    IStoreController m_StoreController;
	IAppleExtensions m_AppleExtensions;
	ISamsungAppsExtensions m_SamsungExtensions;
	/// <summary>
	/// Set only after InitiatePurchase is called; ProcessPurchase and OnPurchaseFailed clear it.
	/// </summary>
	bool m_PurchaseInProgress;

	/// <summary>
	/// ProductId is changed in place by Start in the China region, so every lookup by id must use
	/// the suffixed form there.
	/// </summary>
	public class ItemData
	{
		public string ProductId;
		public IAPItemData CNItemData;

		public ItemData(string id)
		{
			ProductId = id;
		}
	}

	/// <summary>
	/// The vector string from the latest PurchaseIAPItem; it encrypts the store payload and is sent
	/// as developerPayload, falling back to the copy saved in user prefs.
	/// </summary>
	string _iv;

	/// <summary>
	/// Holds 17 entries, all created in Awake; the getters below call members on every slot, so no
	/// slot may be left null.
	/// </summary>
	ItemData[] _baseItemData = new ItemData[17];

	/// <summary>
	/// Starts true so callers treat pending state as unknown until Start has checked the saved
	/// purchase.
	/// </summary>
	bool _unclaimedPackagesPending = true;
    bool _iapPackagePulled = false;
    bool _iapItemsPulled = false;
    bool _unityIAPPulled = false;

    /// <summary>
    /// Null until the first package response arrives, and the lookups below iterate it without a
    /// null check, so they need a completed pull first.
    /// </summary>
    List<IAPPackage> _iapPackages;
    List<IAPPackage> _iapSubscriptions = new List<IAPPackage>();
    public List<IAPPackage> IAPPackages
    {
        get { return _iapPackages; }
    }

    public List<IAPPackage> IAPSubscriptions
    {
        get { return _iapSubscriptions; }
    }

    /// <summary>
    /// ObscuredInt keeps the value obscured in memory and converts to and from int implicitly in
    /// the property below.
    /// </summary>
    ObscuredInt _id;
    public int CurrentPackageId
    {
        get { return _id; }
        set { _id = value; }
    }

	/// <summary>
	/// Linear search through active packages first, then subscriptions; the first id match wins and
	/// null means no match.
	/// </summary>
	public IAPPackage GetIAPPackage(int id)
	{
		for(int i = 0; i < _iapPackages.Count; ++i)
		{
			if(_iapPackages[i]._id == id)
				return _iapPackages[i];
		}
        for (int i = 0; i < _iapSubscriptions.Count; ++i)
        {
            if (_iapSubscriptions[i]._id == id)
                return _iapSubscriptions[i];
        }
		return null;
	}

	/// <summary>
	/// Same search by PackageId; Equals is called on each stored PackageId, so a package with a
	/// null PackageId would throw here.
	/// </summary>
	public IAPPackage GetIAPPackage(string packageId)
	{
		for(int i = 0; i < _iapPackages.Count; ++i)
		{
			if(_iapPackages[i].PackageId.Equals(packageId))
				return _iapPackages[i];
		}

        for (int i = 0; i < _iapSubscriptions.Count; ++i)
        {
            if (_iapSubscriptions[i].PackageId.Equals(packageId))
                return _iapSubscriptions[i];
        }
		return null;
	}

	/// <summary>
	/// Built once on first access and never rebuilt, so the first read must come after the store
	/// controller exists; 7 is only a capacity hint.
	/// </summary>
	Product[] _iapShopItems;
	public Product[] IAPShopItems
	{
		get
		{
			if(_iapShopItems == null)
			{
				List<Product> tempList = new List<Product>(7);
				for(int i = 0; i < m_StoreController.products.all.Length; i++)
				{
					// Prefix match, so suffixed ids such as those from the China region still
					// count as gem products.
					if(m_StoreController.products.all[i].definition.id.StartsWith("caromgem"))
						tempList.Add(m_StoreController.products.all[i]);
				}
				_iapShopItems = tempList.ToArray();
			}
			return _iapShopItems;
		}
	}

	/// <summary>
	/// Same lazy cache as IAPShopItems, selecting products whose id starts with "caromsub".
	/// </summary>
	Product[] _iapSubscriptionItems;
	public Product[] IAPSubscriptionItems
	{
		get
		{
			if(_iapSubscriptionItems == null)
			{
				List<Product> tempList = new List<Product>(3);
				for(int i = 0; i < m_StoreController.products.all.Length; i++)
				{
					if(m_StoreController.products.all[i].definition.id.StartsWith("caromsub"))
						tempList.Add(m_StoreController.products.all[i]);
				}
				_iapSubscriptionItems = tempList.ToArray();
			}
			return _iapSubscriptionItems;
		}
	}

	/// <summary>
	/// Exact id match against the store's product list; returns null when nothing matches.
	/// </summary>
	public Product GetIAPItem(string productId)
	{
		// No store controller before Unity IAP initialises, nor after it fails to.
		if (m_StoreController == null)
			return null;
		for(int i = 0; i < m_StoreController.products.all.Length; i++)
		{
			if(m_StoreController.products.all[i].definition.id.Equals(productId))
				return m_StoreController.products.all[i];
		}
		return null;
	}

	/// <summary>
	/// Clears only the package flag, so IsIAPDataPulled reads false until the rerun Start coroutine
	/// gets a fresh package response; Start's other steps run again as well.
	/// </summary>
	public void Reset()
	{
        _iapPackagePulled = false;
        StartCoroutine(Start());
	}

	/// <summary>
	/// Same prefix filtering as the store-backed lists, but over the local table, which is what the
	/// China path uses in place of store products.
	/// </summary>
	ItemData[] _iapShopItemsCN;
	public ItemData[] IAPShopItemsCN
	{
		get
		{
			if(_iapShopItemsCN == null)
			{
				List<ItemData> tempList = new List<ItemData>(7);
				for(int i = 0; i < _baseItemData.Length; i++)
				{
					if(_baseItemData[i].ProductId.StartsWith("caromgem"))
						tempList.Add(_baseItemData[i]);
				}
				_iapShopItemsCN = tempList.ToArray();
			}
			return _iapShopItemsCN;
		}
	}

	ItemData[] _iapSubscriptionItemsCN;
	public ItemData[] IAPSubscriptionItemsCN
	{
		get
		{
			if(_iapSubscriptionItemsCN == null)
			{
				List<ItemData> tempList = new List<ItemData>(3);
				for(int i = 0; i < _baseItemData.Length; i++)
				{
					if(_baseItemData[i].ProductId.StartsWith("caromsub"))
						tempList.Add(_baseItemData[i]);
				}
				_iapSubscriptionItemsCN = tempList.ToArray();
			}
			return _iapSubscriptionItemsCN;
		}
	}

	/// <summary>
	/// Exact match, so in the China region the caller must pass the suffixed id.
	/// </summary>
	public ItemData GetIAPItemCN(string productId)
	{
		for(int i = 0; i < _baseItemData.Length; i++)
		{
			if(_baseItemData[i].ProductId.Equals(productId))
				return _baseItemData[i];
		}
		return null;
	}

	protected override void Awake()
	{
		base.Awake();
		// Keeps the service across scene loads so pending store and server callbacks still find
		// it.
		DontDestroyOnLoad(this);

        // Fixed layout: gem products at 0 to 5, subscriptions at 6 to 8, packages at 9 to 16;
        // InitializePurchasing registers all of them.
        _baseItemData[0] = new ItemData("caromgem1b");
        _baseItemData[1] = new ItemData("caromgem2");
        _baseItemData[2] = new ItemData("caromgem3");
        _baseItemData[3] = new ItemData("caromgem4");
        _baseItemData[4] = new ItemData("caromgem5");
        _baseItemData[5] = new ItemData("caromgem6");

        _baseItemData[6] = new ItemData("caromsubscription7day");
        _baseItemData[7] = new ItemData("caromsubscription30day");
        _baseItemData[8] = new ItemData("caromsubscription180day");

        _baseItemData[9] = new ItemData("carompackage2");
        _baseItemData[10] = new ItemData("carompackage3");
        _baseItemData[11] = new ItemData("carompackage4");
        _baseItemData[12] = new ItemData("carompackage5");
        _baseItemData[13] = new ItemData("carompackage6");
        _baseItemData[14] = new ItemData("carompackagestarters");
        _baseItemData[15] = new ItemData("carompackagepostsubscription");
        _baseItemData[16] = new ItemData("carompackagetimelimited");
    }

    /// <summary>
    /// Unity runs a Start returning IEnumerator as a coroutine, so each wait below yields one frame
    /// per check.
    /// </summary>
    IEnumerator Start()
	{
        while(!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
			yield return null;

		// Every server request here sends the user's MongoId, and GetIAPPackageData returns early
		// without one.
		while(string.IsNullOrEmpty(SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId))
			yield return null;

        // FilterIAPPackages compares package windows with server time, so package data is not
        // requested before the clock is loaded.
        while (!SolvaraMonoSingleton<GeneralService>.Instance.IsServerClockLoaded)
            yield return null;

        if (GameGlobals.Region == ReleaseRegion.China)
        {
            // Runs before InitializePurchasing and GetIAPData so both use the suffixed ids; for
            // example "caromgem2" becomes "caromgem2_china".
            for (int i = 0; i < _baseItemData.Length; ++i)
            {
                _baseItemData[i].ProductId += "_china";
            }

            //Only China needs to pull this from the server
            GetIAPData();
        }

		// If we haven't set up the Unity Purchasing reference
		if (m_StoreController == null && !(GameGlobals.Region == ReleaseRegion.China && Application.platform == RuntimePlatform.Android))
		{
			// Initialized Unity IAP
			InitializePurchasing();
		}
        else
        {
            // When Unity IAP is skipped or already has a controller, the flag is set here so
            // IsIAPDataPulled is not held back.
            _unityIAPPulled = true;
        }

		GetIAPPackageData();

		// ProcessPurchase saves the product before the server replies, so a session that ended
		// before the reply leaves it here for this re-send.
		if(SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.UnclaimedPurchase == null)
			_unclaimedPackagesPending = false;
		else
			InformGameServerOfSuccessfulPurchase(SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.UnclaimedPurchase);
	}

	/// <summary>
	/// Registers every table id as a consumable under the same id for the Apple and Google stores;
	/// the result arrives later through OnInitialized or OnInitializeFailed.
	/// </summary>
	public void InitializePurchasing()
	{
		if (IsInitialized())
		{
			return;
		}

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		for(int i = 0; i < _baseItemData.Length; i++)
		{
			builder.AddProduct(_baseItemData[i].ProductId, ProductType.Consumable, new IDs
				{
                { _baseItemData[i].ProductId, AppleAppStore.Name },
                { _baseItemData[i].ProductId, GooglePlay.Name }
            });
		}

		UnityPurchasing.Initialize(this, builder);
	}

	// Return true if Unity Purchasing has been initialized
	public bool IsInitialized()
	{
		// All three references are assigned together in OnInitialized, so this reads true only
		// after a successful initialisation.
		return m_StoreController != null && m_AppleExtensions != null && m_SamsungExtensions != null;
	}

	public string GetProductPriceString(string productId)
	{
		// WithID is called on the controller without checks, so this needs an initialised store
		// and an id it knows.
		return m_StoreController.products.WithID(productId).metadata.localizedPriceString;
	}

	// Buy the product with the corresponding product index. Ask the IAP service to buy the product.
	public void PurchaseIAPItem(string productId)
	{
        // A fresh vector per purchase, also saved to user prefs so
        // InformGameServerOfSuccessfulPurchase can recover it in a later session.
        _iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastPackageIV = _iv;

		if(GameGlobals.Region == ReleaseRegion.China)
		{
			// For non-gem items with no current package set (zero or less), the last saved package
			// id is used instead.
			if(!productId.StartsWith("caromgem") && CurrentPackageId <= 0)
				CurrentPackageId = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastPackageId;

            // In the China region no store call is made; an external exchange page opens instead.
            Application.OpenURL("https://playtoken.com/transaction/exchange/");
		}
		else
		{
			BuyProduct(productId);
		}
	}

	//Actual purchase
	public void BuyProduct(string productId)
	{
		// Ignores further requests while a store purchase awaits its callback.
		if(m_PurchaseInProgress)
			return;
		// If Purchasing has been initialized ...
		try
		{
			if (IsInitialized())
			{
	            // ... look up the Product reference with the general product identifier and the Purchasing 
	            // system's products collection.
	            Product product = m_StoreController.products.WithID(productId);
	            
	            // If the look up found a product for this device's store and that product is ready to be sold ... 
	            if (product != null && product.availableToPurchase)
	            {
	                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
	                // ... buy the product. Expect an asynchronous response.
					m_StoreController.InitiatePurchase(product, SolvaraAES.Instance.Encrypt(productId, _iv));
					// The store payload is the product id encrypted with _iv; the flag is set only
					// once the purchase has actually been started.
					m_PurchaseInProgress = true;
	            }
	            // Otherwise ...
	            else
	            {
	                // ... report the product look-up failure situation
	                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
					// A missing or unavailable product falls back to the same external exchange
					// page used in the China region.
					Application.OpenURL("https://playtoken.com/transaction/exchange/");
	            }
	        }
	        // Otherwise ...
	        else
	        {
	            // ... report the fact Purchasing has not succeeded initializing yet.
	            Debug.Log("BuyProductID FAIL. Not initialized.");
				Application.OpenURL("https://playtoken.com/transaction/exchange/");
	        }
		}
		catch(Exception e)
		{
			// Any exception while purchasing also falls back to the external page.
			Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
			Application.OpenURL("https://playtoken.com/transaction/exchange/");
		}
	}

	// Cross platform initialization sucess
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
        // Store information in class variables for future use
        if (Debug.isDebugBuild)
            Debug.Log("OnInitialized: PASS");

		this.m_StoreController = controller;
		this.m_AppleExtensions = extensions.GetExtension<IAppleExtensions>();
		this.m_SamsungExtensions = extensions.GetExtension<ISamsungAppsExtensions>();
		// The deferred listener only logs; deferred purchases reach ProcessPurchase later through
		// the normal callback.
		m_AppleExtensions.RegisterPurchaseDeferredListener (this.OnDeferred);

        if (Debug.isDebugBuild)
        {
            Debug.Log("Available items:");
            foreach (var item in controller.products.all)
            {
                if (item.availableToPurchase)
                {
                    Debug.Log(string.Join(" - ", new[]
                    {
                        item.metadata.localizedTitle,
                        item.metadata.localizedDescription,
                        item.metadata.isoCurrencyCode,
                        item.metadata.localizedPrice.ToString(),
                        item.metadata.localizedPriceString,
                        item.transactionID,
                        item.receipt
                    }));
                }
            }
        }

        // Set last, after the controller and extensions are stored, so readiness checks see a
        // usable controller.
        _unityIAPPulled = true;
    }

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		if (Debug.isDebugBuild)
            Debug.Log("Billing failed to initialize!");

        // Each failure reason is only logged; the controller stays null, so GetIAPItem returns
        // null and BuyProduct falls back to the external page.
        switch (error)
		{
		case InitializationFailureReason.AppNotKnown:
			Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
			break;
		case InitializationFailureReason.PurchasingUnavailable:
			Debug.Log("Billing disabled!");
			break;
		case InitializationFailureReason.NoProductsAvailable:
			Debug.Log("No products available for purchase!");
			break;
		}
        // Set on failure too, so anything waiting on IsIAPDataPulled is not held back
        // indefinitely.
        _unityIAPPulled = true;
	}
    
    // Called when a purchase completes
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Purchase OK: " + e.purchasedProduct.definition.id);
            Debug.Log( "Receipt: " + e.purchasedProduct.receipt);
        }
        // Cleared before the server call so another purchase can start while verification is still
        // running.
        m_PurchaseInProgress = false;

        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Shop", "Verifying Purchase...\nPlease do not turn off your device.", null, null, true);

        // Saved to disk before contacting the server; if the reply never arrives, Start re-sends
        // this product on the next launch.
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.UnclaimedPurchase = e.purchasedProduct;
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

        // The server call is asynchronous and Complete is returned right away, so the store
        // finishes the transaction whatever the server replies.
        InformGameServerOfSuccessfulPurchase(e.purchasedProduct);

        if (e.purchasedProduct.definition.id.Equals("caromgem6"))
        {
            // Only the exact id "caromgem6" sets a lock expiry 300 seconds past current server
            // time.
            SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LockPurchaseExpiry = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp + 300;
        }

        // Restores Android immersive mode after the store's purchase UI.
        EtceteraAndroid.enableImmersiveMode(true);
        
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
	{
		Debug.Log("Purchase failed: " + item.definition.id);
        Debug.Log(r);
        m_PurchaseInProgress = false;
        EtceteraAndroid.enableImmersiveMode(true);
	}

	void OnDeferred(Product item)
	{
		Debug.Log ("Purchase deferred: " + item.definition.id);
	}

	/// <summary>
	/// Posts user, item id, package id, receipt and developerPayload as JSON encrypted with a fresh
	/// vector sent as "iv"; the reply is decrypted with that same vector. The China region posts to
	/// a different endpoint.
	/// </summary>
	public void InformGameServerOfSuccessfulPurchase(Product e)
    {
        WWWForm form = new WWWForm();
        Hashtable ioData = new Hashtable(4);
        ioData["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        ioData["itemId"] = e.definition.id;

        // Same fallback as PurchaseIAPItem, needed because a re-send from Start in a new session
        // has no current package set.
        if (!e.definition.id.StartsWith("caromgem") && CurrentPackageId <= 0)
            CurrentPackageId = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastPackageId;

        ioData["packageId"] = CurrentPackageId;
        ioData["receipt"] = e.receipt;
		// In a new session _iv is empty, so the vector saved at purchase time is used to match the
		// store payload.
		if(string.IsNullOrEmpty(_iv))
			_iv = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastPackageIV;

        ioData["developerPayload"] = _iv;
        
        // A separate vector from _iv, used only for this request and its reply.
        string encryptedIV = SolvaraAES.Instance.GenerateEncryptionVectorString();
        form.AddField("iv", encryptedIV);
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(ioData), encryptedIV));

		string site = GameGlobals.WebServerAddr + "/setIAP.php";
		if(GameGlobals.Region == ReleaseRegion.China)
			site = GameGlobals.WebServerAddr + "/setIAP_CN.php";

        // The callback returns false on a transport error and true once a reply has been handled.
        WWWUtility.DialogIfUnsucessfulJob(site, form, true, true, www =>
        {
            if (www.error != null)
            {               
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }
            // These markers are checked in the plain reply text before any decryption is
            // attempted.
            if (www.text.Contains("invalid purchase"))
            {
                // At build index 0 a rejected purchase is dropped silently: the unclaimed record
                // is cleared and no dialog is shown.
                if(SceneManager.GetActiveScene().buildIndex == 0)
			    {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.UnclaimedPurchase = null;
                    _unclaimedPackagesPending = false;
                    return true;
                }   

                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(false);
                // Shows the server text from "Please" onward, turning escaped "\n" sequences into
                // real line breaks.
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Purchase Failed", www.text.Substring(www.text.IndexOf("Please")).Replace("\\n", "\n"), "OK");
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                return true;
            }
            if (www.text.Contains("duplicate transaction detected"))
            {
                if (SceneManager.GetActiveScene().buildIndex == 0)
			    {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.UnclaimedPurchase = null;
                    _unclaimedPackagesPending = false;
                    return true;
                }   

                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(false);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Purchase Failed", "Duplicate transaction detected. Please contact customer service.", "OK");
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                return true;
            }
            if (Debug.isDebugBuild)
                Debug.Log("IAP Data: " + www.text);
        
            string data = SolvaraAES.Instance.Decrypt(www.text, encryptedIV);
            IAPPurchaseReturnData res = JsonConvert.DeserializeObject<IAPPurchaseReturnData>(data);
        
            // Worked before Gems is overwritten: GemsLeft 500 with 380 held gives 120, which is
            // added to GemsPurchased and shown to the user.
            int gemIncrease = res.GemsLeft - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems;

            if (res.IAPRecords != null)
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.IAPRecords = res.IAPRecords;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems = res.GemsLeft;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsPurchased += gemIncrease;
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(false);

            if (e.definition.id.StartsWith("caromgem"))
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Purchase Successful", "You have successfully purchased " + gemIncrease + " gems.", "OK");
            else if (e.definition.id.StartsWith("carompackage"))
            {
                // A limited package loses one purchase locally; -1 (unlimited) is left alone, and
                // 1 becomes 0, so the next FilterIAPPackages run drops it.
                IAPPackage pkg = SolvaraMonoSingleton<IAPService>.Instance.GetIAPPackage(SolvaraMonoSingleton<IAPService>.Instance.CurrentPackageId);
                if (pkg != null)
                {
                    if (pkg.MaxPurchases > 0)
                        --pkg.MaxPurchases;
                }

                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Purchase Successful", "You have successfully purchased the " +
                 GetIAPPackage(CurrentPackageId).PackageName + ". Please check your mail to collect the additional package rewards.", "OK");
            }
            else if (e.definition.id.StartsWith("caromsub"))
            {
                // Duration is in seconds, so 604800 shows as a 7 Day subscription.
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Purchase Successful", "You have successfully purchased a " +
                 GetIAPPackage(CurrentPackageId).Duration / 86400 + " Day subscription.", "OK");

                // Adds a handler to the OK button so closing the dialog switches a visible shop to
                // the subscription tab.
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += () =>
                {
                    if (SolvaraMonoSingletonPanel<ShopPanel>.Instance.IsShowing)
                        SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Subscription);
                };
            }

            // Package rewards arrive as mail, so mail is refreshed after every confirmed purchase.
            SolvaraMonoSingleton<MailService>.Instance.RequestMailData();

            // Outside build index 0 the result dialog is shown again after its content is updated.
            if (SceneManager.GetActiveScene().buildIndex > 0)
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();

            // Cleared only on this path; the invalid and duplicate branches outside build index 0
            // return earlier and leave the record in place.
            SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.UnclaimedPurchase = null;
            _unclaimedPackagesPending = false;

            if (OnTransactionComplete != null)
                OnTransactionComplete();
            

            if (GameGlobals.ActivateAnalytics)
            {
                // The receipt is JSON whose "Payload" field is itself JSON; its "json" and
                // "signature" entries go to the Google Play business event, and the price is sent
                // in cents, so 4.99 becomes 499.
                var receipt = JsonConvert.DeserializeObject< Dictionary<string, string> >(e.receipt);
                var payload = JsonConvert.DeserializeObject<Dictionary<string, string>>(receipt["Payload"]);
                GameAnalytics.NewBusinessEventGooglePlay(e.metadata.isoCurrencyCode, (int)(e.metadata.localizedPrice * 100), CurrentPackageId.ToString(), e.definition.id, "Shop", payload.ContainsKey("json") ? payload["json"] : null, payload.ContainsKey("signature") ? payload["signature"] : null);
            }
            return true;
        });
	}

	/// <summary>
	/// Applies a China purchase on the client without a server reply: it logs analytics from the
	/// region price, decrements a package's count and refreshes mail. It needs the item data
	/// fetched by GetIAPData, since CNItemData is read without a check.
	/// </summary>
	public void CNInformClientOfPotentialSuccessPurchase(string itemId)
	{		
		ItemData item = GetIAPItemCN(itemId);
		
		if(GameGlobals.ActivateAnalytics)
			Analytics.Transaction(item.ProductId, item.CNItemData.RegionPrice, item.CNItemData.RegionCurrency);

		#region offline-SetIAP2
		if(itemId.StartsWith("carompackage"))
		{
			IAPPackage pkg = SolvaraMonoSingleton<IAPService>.Instance.GetIAPPackage(SolvaraMonoSingleton<IAPService>.Instance.CurrentPackageId);
            if (pkg != null)
            {
                if (pkg.MaxPurchases > 0)
                    --pkg.MaxPurchases;
            }

            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Shop", "Your purchase is complete. It will be sent your mailbox once it has been processed.", "Ok", null, true, false);
		}
		else if(itemId.StartsWith("caromsub"))
		{
            // Checks Reference first, so the shop is only touched when a panel instance exists and
            // is showing.
            if (SolvaraMonoSingletonPanel<ShopPanel>.Reference != null && SolvaraMonoSingletonPanel<ShopPanel>.Instance.IsShowing)
                SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Subscription);
        }
		#endregion

		SolvaraMonoSingleton<MailService>.Instance.RequestMailData();

		if(OnTransactionComplete != null)
			OnTransactionComplete();
	}

	/// <summary>
	/// Sends the vector, build and restart version, then decrypts the reply into a dictionary keyed
	/// by product id; ids missing from it keep a null CNItemData.
	/// </summary>
	public void GetIAPData(Action onComplete = null)
	{
		//China exclusive, pull all name and prices in local currency
        WWWForm form = new WWWForm();

        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        form.AddField("iv", iv);
        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string site = GameGlobals.WebServerAddr + "/dataIAPItems.php";
        WWWUtility.RepeatIfUnsucessfulJob(site, form, result: www =>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }
            
            // An "error:" reply ends the job without retrying, but _iapItemsPulled stays false.
            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                return true;
            }
            
            if (Debug.isDebugBuild)
                Debug.Log("dataIAPItems.php: " + www.text);
            
            string data = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild)
                Debug.Log("dataIAPItems.php: " + data);
            
            // Keys must match the suffixed ids set in Start, because the table's current ProductId
            // is what gets looked up.
            Dictionary<string, IAPItemData> dict = JsonConvert.DeserializeObject<Dictionary<string, IAPItemData>>(data);
            for (int i = 0; i < _baseItemData.Length; i++)
            {
                if (dict.ContainsKey(_baseItemData[i].ProductId))
                    _baseItemData[i].CNItemData = dict[_baseItemData[i].ProductId];
            }
            _iapItemsPulled = true;

            if (onComplete != null)
            {
                onComplete();
            }

            return true;
        });
	}

	/// <summary>
	/// Returns without a request when no MongoId is set; Start waits for one before calling this.
	/// </summary>
	public void GetIAPPackageData(Action OnComplete = null)
	{
		if(string.IsNullOrEmpty(SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId))
			return;

		if(Debug.isDebugBuild)
			Debug.Log("Pulling IAP package data from server");

		WWWForm form = new WWWForm();
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

		Hashtable ioData = new Hashtable();
		ioData["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;

		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(ioData), iv));
        form.AddField("iv", iv);
        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        
		string site = GameGlobals.WebServerAddr + "/dataIAPPackages.php";
		if(GameGlobals.Region == ReleaseRegion.China)
			site = GameGlobals.WebServerAddr + "/dataIAPPackages_CN.php";
		
        WWWUtility.RepeatIfUnsucessfulJob(site, form, result: www =>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }
            
            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                // An error reply leaves an empty list so lookups do not hit null, but
                // _iapPackagePulled stays false.
                _iapPackages = new List<IAPPackage>();
                return true;
            }
            
            if (Debug.isDebugBuild)
                Debug.Log("dataIAPPackages.php: " + www.text);

            try
            {
                string data = SolvaraAES.Instance.Decrypt(www.text, iv);
                if (Debug.isDebugBuild)
                    Debug.Log("dataIAPPackages.php: " + data);
            
                // Replaces the whole list, so older objects and any textures loaded into them are
                // no longer referenced from here.
                _iapPackages = JsonConvert.DeserializeObject<List<IAPPackage>>(data);

                for(int i = 0; i < _iapPackages.Count; ++i)
                {
                    // Images are requested before filtering, so packages that are filtered out
                    // still fetch their image.
                    GetIAPPackageImage(_iapPackages[i]);
                }

                // Cleared first because FilterIAPPackages only appends, so a repeated pull would
                // otherwise duplicate subscriptions.
                _iapSubscriptions.Clear();
                FilterIAPPackages();
                _iapPackagePulled = true;

                if (OnIAPPackagesPulled != null)
                    OnIAPPackagesPulled();

                if (OnComplete != null)
                    OnComplete();
                return true;
            }
            catch(Exception e)
            {
                // A decrypt or parse failure still marks the data pulled so waits end, but neither
                // completion event nor callback is raised.
                _iapPackages = new List<IAPPackage>();
                _iapPackagePulled = true;
                Debug.LogError(e.Message);
                return true;
            }
        });
	}

	/// <summary>
	/// Walks backwards so RemoveAt never skips an element. Subscriptions move to _iapSubscriptions
	/// in reverse order; other packages are kept only inside their time window with purchases left.
	/// For example, start 100, end 200, server time 150 and MaxPurchases 0 is removed.
	/// </summary>
	public void FilterIAPPackages()
	{
		//Filter out stuff that the user can't purchase now
        for (int i = _iapPackages.Count - 1; i >= 0; i--)
		{
            if (_iapPackages[i].PackageId.StartsWith("caromsub"))
            {
                _iapSubscriptions.Add(_iapPackages[i]);
                _iapPackages.RemoveAt(i);
            }
            else
            {
                if (_iapPackages[i].StartTimestamp <= SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime &&
                   SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime < _iapPackages[i].EndTimestamp &&
                    (_iapPackages[i].MaxPurchases > 0 || _iapPackages[i].MaxPurchases == -1))
                    continue;

                _iapPackages.RemoveAt(i);
            }
		}
	}

	/// <summary>
	/// Asks for an image named by the preferred language, an underscore and PackageImageName; a
	/// transport error or a missing texture returns false, and only success stores the texture.
	/// </summary>
	public void GetIAPPackageImage(IAPPackage package)
	{
		WWWForm form = new WWWForm();
		form.AddField ("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable ioData = new Hashtable();
        ioData["imageName"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage.ToString() + "_" + package.PackageImageName;
        form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(ioData), iv));
        form.AddField("iv", iv);
        
        string site = GameGlobals.WebServerAddr + "/IAPPackageImg.php";
        WWWUtility.RepeatIfUnsucessfulJob(site, form, result: www =>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            // Unity objects convert to false when null or destroyed, so this covers a reply that
            // did not decode as an image.
            if (!www.texture)
            {
                Debug.LogError("Missing image");
                return false;
            }

            package.PackageTexture = www.texture;
            return true;
        });
	}
}
