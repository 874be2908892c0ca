/*
 * Drives the demo canvas: it finds the panel handlers under pnContent, registers callbacks on the
 * MelveLor singleton, and switches which panel is visible. Unity runs Awake before Start, so the
 * handler fields are filled before InitMelveLor attaches the callbacks that forward results to
 * them. A successful login or register stores the profile in the static _loginResult, shows the
 * signed-in panel and enables the function buttons; TrackingScreenHandler's logout hides that
 * panel and disables the buttons again. IsInLoginSession and the canvas's enabled flag are shared
 * with TrackingScreenHandler, which hides the canvas while the login screen is open.
 */
using MelveLor;
using UnityEngine;
using UnityEngine.UI;

public class TestMelveLor : MonoBehaviour
{
	private TrackingScreenHandler m_trackingHandler = null;
	private PaymentGatewayHandler m_paymentGatewayHandler = null;
	private AccountPnHandler m_accountPnHandler = null;
	private TransactionAPIsHandler m_transasctionAPIHandler = null;
	private GameAPIsHandler m_gameAPIsHandler = null;
	private VersionChangeLogsHandler m_versionChangedLogHandler = null;

	private ResultTextHandler m_resultTextHandler = null;
	
	public BaseScreenHandler m_screenCurr = null;
	
	// Share Button
	public Button btnPaymentGateway;
	public Button btnTransactionAPIs;
	public Button btnGameAPIs;
	public Button btnAccountAPIs;
	public Button btnLogOutMain;
	
	public bool IsInLoginSession;
	
	public enum SCREENS
	{	
		KOCHAVA_TRACKING,
		PAYMENT_GATEWAY,
		TRANSACTION_APIS,
		GAME_APIS,
		ACCOUNT_APIS,
		VERSION_CHANGES
	};
	
	/// <summary>
	/// Filled lazily by GetInstance and kept for the rest of the run.
	/// </summary>
	private static TestMelveLor instance = null;
	
	public static TestMelveLor GetInstance()
	{
		// Only the first call searches the scene; it takes the TestMelveLor component from the
		// object named Canvas, and later calls return that cached component.
		if(instance == null)
		{
			instance = (TestMelveLor)GameObject.Find("Canvas").GetComponent("TestMelveLor");	
		}
		
		return instance;
	}
	
    public void InitMelveLor(){
		/**BRAROLIN**/
		FenroriaAndroidHandler.gI(); // Must be called at first line (Before calling any method in Playground)
    	MelveLor.MelveLor.Instance.TYPE_DEVICE = 0;
		UnityEngine.Debug.Log("TYPE_DEVICE: " + MelveLor.MelveLor.Instance.TYPE_DEVICE);
		MelveLor.MelveLor.Instance.UseLiveServer  = false;
		// Each += adds one more subscription, so calling InitMelveLor a second time would make
		// every handler run twice per event; Start calls it once.
		MelveLor.MelveLor.Instance.OnLogin += HandleOnLogin;
		MelveLor.MelveLor.Instance.OnRegister += HandleOnRegister;
		MelveLor.MelveLor.Instance.OnLogOut += HandleOnLogOut;
		MelveLor.MelveLor.Instance.OnGetUnFullFilledExchanges += HandleOnGetUnFullFilledExchanges;
		MelveLor.MelveLor.Instance.OnFullFillExchange += HandleOnFullFillExchange;
		MelveLor.MelveLor.Instance.OnUpdateExternalExchange += HandleOnUpdateExternalExchange;
		MelveLor.MelveLor.Instance.OnRejectExchange += HandleOnRejectExchange;
		MelveLor.MelveLor.Instance.OnGetProgress += HandleOnGetProgress;
		MelveLor.MelveLor.Instance.OnSaveProgress += HandleOnSaveProgress;
		MelveLor.MelveLor.Instance.OnReadProgress += HandleOnReadProgress;
		// Profile edits go to a static method on AccountPnHandler, not through the
		// m_accountPnHandler instance found in Awake.
		MelveLor.MelveLor.Instance.OnEditProfile += AccountPnHandler.OnEditProfile;
		MelveLor.MelveLor.Instance.OnUpdateGameStats += HandleUpdatGameStats;

		MelveLor.MelveLor.Instance.OnPackageItem += HandleOnPackageItem;
		MelveLor.MelveLor.Instance.OnPaymentDetail += HandleOnPaymentDetail;
    }
	
	// Use this for initialization
	void Awake ()
	{	
		// Only direct children of this object are scanned, and inside pnContent only its direct
		// children, so a panel nested one level deeper leaves its field null.
		foreach(Transform child in this.transform)
		{	
			if(child.gameObject.name == StringDefines.spnContent)
			{
				foreach(Transform childContent in child)
				{
					if(childContent.gameObject.name == StringDefines.spnTracking)
					{
						m_trackingHandler = childContent.gameObject.GetComponent<TrackingScreenHandler>();
						// The tracking panel becomes the starting screen; ActiveScreen reads
						// m_screenCurr.screenType, so pnTracking must exist for screen switching
						// to work.
						m_screenCurr = m_trackingHandler;
					}
					else if(childContent.gameObject.name == StringDefines.spnPaymentGateway)
					{
						m_paymentGatewayHandler = childContent.gameObject.GetComponent<PaymentGatewayHandler>();
					}
					else if(childContent.gameObject.name == StringDefines.spnAccountAPIs)
					{
						m_accountPnHandler = childContent.gameObject.GetComponent<AccountPnHandler>();
					}
					else if(childContent.gameObject.name == StringDefines.spnTransactionAPIs)
					{
						m_transasctionAPIHandler = childContent.gameObject.GetComponent<TransactionAPIsHandler>();
					}
					else if(childContent.gameObject.name == StringDefines.spnGameAPIs)
					{
						m_gameAPIsHandler = childContent.gameObject.GetComponent<GameAPIsHandler>();
					}
					else if(childContent.gameObject.name == StringDefines.spnVersionChangeLog)
					{
						m_versionChangedLogHandler = childContent.gameObject.GetComponent<VersionChangeLogsHandler>();
					}
				}
			}
			else if(child.gameObject.name == StringDefines.stxtCallAPIsResult)
			{
				// The result text is looked up one level below the matched child, on a grandchild
				// that has the same name.
				GameObject goResult = child.Find(StringDefines.stxtCallAPIsResult).gameObject;
				m_resultTextHandler = goResult.GetComponent<ResultTextHandler>();
			}
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		InitMelveLor();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// While no login screen is current, the canvas is enabled again every frame and
		// IsInLoginSession is cleared; this undoes the hiding done by
		// TrackingScreenHandler.OnBtnLoginClicked once the login screen goes away.
		if(CanvasBraroLin.currentScreen == null)
		{
			GetComponent<Canvas>().enabled = true;
			IsInLoginSession = false;
		}
		
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
		}
	}
	
	/// <summary>
	/// The three progress callbacks pass the raw result straight to the game APIs panel, so that
	/// panel must be found in Awake before any of them fires.
	/// </summary>
	void HandleOnGetProgress (MelveLor.IResult result)
	{
		m_gameAPIsHandler.OnLoadProgressCompleted(result);
	}
	
	void HandleOnSaveProgress (MelveLor.IResult result)
	{
		m_gameAPIsHandler.OnSaveProgressCompleted(result);
	}
	
	void HandleOnReadProgress (MelveLor.IResult result)
	{
		m_gameAPIsHandler.OnReadProgressCompleted(result);
	}
	
	public void HandleOnRejectExchange (MelveLor.IResult result)
	{
		if(result.Succeeded)
		{
		}
	}

	/// <summary>
	/// Both exchange lookups are passed to the transaction panel, which does its own handling of
	/// success and failure.
	/// </summary>
	void HandleOnFullFillExchange (MelveLor.IResult result)
	{	
		m_transasctionAPIHandler.OnGetFulFillExchangeComplete(result);
	}

	void HandleOnGetUnFullFilledExchanges (MelveLor.IResult result)
	{	
		m_transasctionAPIHandler.OnGetUnFulFillExchangeComplete(result);
	}

	void HandleOnLogOut (MelveLor.IResult result)
	{
		if(result.Succeeded)
		{
		}
		else
		{
		}
	}

	void HandleOnRegister (MelveLor.IResult result)
	{
		// A result of any other type makes this return without logging anything.
		MelveLor.RegisterResult rResult = result as MelveLor.RegisterResult;
		if (rResult == null) {
			return;
		}

		if (rResult.Succeeded) {

			// A LoginResult is created only when no login has happened yet; after a register, only
			// its Profile is replaced, filled field by field from the register profile into a new
			// UserProfile.
			if(_loginResult == null)
				_loginResult = new MelveLor.LoginResult();
			
			_loginResult.Profile = new MelveLor.UserProfile()
			{
				CountryCode = rResult.Profile.CountryCode,
				Email = rResult.Profile.Email,
				FreeBalance = rResult.Profile.FreeBalance,
				Gender = rResult.Profile.Gender,
				FenroRiaToken = rResult.Profile.FenroRiaToken,
				Id = rResult.Profile.Id,
				NickName = rResult.Profile.NickName,
				UserName = rResult.Profile.UserName,
				VipStatus = rResult.Profile.VipStatus
			};

			// On success the order is: close the register screen, show the signed-in tracking
			// panel, make sure this canvas object is active, then enable the function buttons.
			RegisterBrarolinScr.gI().Close();

			m_trackingHandler.ShowPanelContentWhenPlaygoundInited(true);
			gameObject.SetActive(true);
			
			EnableFunctionButtons(true);
		} else {
			Debug.Log("Register Fail! Error Message = " + rResult.Message);
		}
	}

	/// <summary>
	/// Shared static session data: a login replaces the whole object, and a register replaces only
	/// its Profile.
	/// </summary>
	public static LoginResult _loginResult;
	
	void HandleOnLogin (MelveLor.IResult result)
	{	
		MelveLor.LoginResult loginResult = result as MelveLor.LoginResult;
		if (loginResult == null)
		{
			MelveLor.Out.Log("HandleOnLogin result null");
			return;
		}

		if(loginResult.Succeeded)
		{
			MelveLor.Out.Log("login BraroLin is done");
			
			_loginResult = loginResult;
			// Only whether the session is set is logged, never its value.
			MelveLor.Out.Log("_loginResult.Session: " + (_loginResult.Session != null ? "[set]" : "null"));
			
			// The analytics login event is keyed by the user name from the returned profile.
			MelveLor.BraroLinAnalytics.loginTracking(loginResult.Profile.UserName);

			// Unlike the register path, this one enables the canvas and clears IsInLoginSession
			// directly instead of waiting for Update.
			LoginBrarolinScr.gI().Close();
			GetComponent<Canvas>().enabled = true;

			IsInLoginSession = false;
			
			m_trackingHandler.ShowPanelContentWhenPlaygoundInited(true);
			EnableFunctionButtons(true);
		}
		else
		{
			Debug.Log("Login Fail! Error Message = " + loginResult.Message);
		}
	}
    
	void HandleUpdatGameStats(MelveLor.IResult result)
	{
	}
	
	void HandleOnPackageItem (MelveLor.IResult result)
	{
		MelveLor.ItemPackageResult ipResult = result as MelveLor.ItemPackageResult;
		if (ipResult == null) {
			return;
		}
	
		// Each package is logged on one line with its index, for example "ItemPackage 0: "
		// followed by id, name, currency, game name and value.
		for (int i = 0; i < ipResult.items.Count; i++) {
			MelveLor.ItemPackage ip = ipResult.items[i];
			Debug.Log ("ItemPackage " + i + ": " + ip.id + " - " + ip.name + " - " + ip.currency + " - " + ip.game_Name + " - " + ip.value);
		}
	}
	
	void HandleOnPaymentDetail (MelveLor.IResult result)
	{
		MelveLor.PaymentDetailResult pdResult = result as MelveLor.PaymentDetailResult;
		
		if (pdResult == null) {
			return;
		}

		// The payment summary is logged first, then one line per entry in payment_results.
		MelveLor.PaymentDetail pd = pdResult.paymentDetail;
		Debug.Log ("HandleOnPaymentDetail: " + pd.payment_id + " " + pd.payment_response + " " + pd.short_description + 
			" " + pd.created_date + " " + pd.status + " " + pd.status_message + "  pd.private_info " + pd.private_info);

		for (int i = 0; i < pd.payment_results.Count; i++) {
			MelveLor.PaymentResult py = pd.payment_results[i];
			Debug.Log ("payment: " + py.amount + " " + py.exchange_option_identifier + " " + py.game_id + " " + 
				py.item_id + " " + py.created_date + " " + py.item_name);
		}
	}
	
	void HandleOnUpdateExternalExchange (MelveLor.IResult result)
	{
		if(result.Succeeded)
		{
		}
		else
		{
		}
	}
	
	/// <summary>
	/// Returns at once if the requested screen is already current. Otherwise it hides the current
	/// panel, shows the requested one and makes it current; for example, from tracking, GAME_APIS
	/// hides pnTracking, shows pnGameAPIs and sets m_screenCurr to the game handler. A value
	/// outside the enum hides the current panel, logs, and leaves m_screenCurr pointing at that
	/// hidden panel.
	/// </summary>
	public void ActiveScreen(SCREENS a_screen)
	{
		if(a_screen == m_screenCurr.screenType)
		{
			return;
		}
		
		m_screenCurr.gameObject.SetActive(false);
		
		switch(a_screen)
		{
			case SCREENS.KOCHAVA_TRACKING:
			{
				m_trackingHandler.gameObject.SetActive(true);
				m_screenCurr = m_trackingHandler;
			}	break;
			case SCREENS.PAYMENT_GATEWAY:
			{
				m_paymentGatewayHandler.gameObject.SetActive(true);
				m_screenCurr = m_paymentGatewayHandler;
			}	break;
	        case SCREENS.ACCOUNT_APIS:
			{
				m_accountPnHandler.gameObject.SetActive(true);
				m_screenCurr = m_accountPnHandler;
			}	break;
			case SCREENS.TRANSACTION_APIS:
			{
				m_transasctionAPIHandler.gameObject.SetActive(true);
				m_screenCurr = m_transasctionAPIHandler;
			}	break;
			case SCREENS.GAME_APIS:
			{
				m_gameAPIsHandler.gameObject.SetActive(true);
				m_screenCurr = m_gameAPIsHandler;
			}	break;
			case SCREENS.VERSION_CHANGES:
			{
				m_versionChangedLogHandler.gameObject.SetActive(true);
				m_screenCurr = m_versionChangedLogHandler;
			}	break;
			default:
			{
				Debug.Log("Handle me, please!");
			}	break;
		}
	}
	
	/// <summary>
	/// Each button callback below maps to exactly one SCREENS value.
	/// </summary>
	public void OnBtnKochavaTrackingClicked()
	{
		ActiveScreen(SCREENS.KOCHAVA_TRACKING);
	}
	
	public void OnBtnPaymentGatewayClicked()
	{
		ActiveScreen(SCREENS.PAYMENT_GATEWAY);
	}
	
	public void OnBtnAccountAPIsClicked()
	{
		ActiveScreen(SCREENS.ACCOUNT_APIS);
	}
	
	public void OnBtnTransactionAPIsClicked()
	{
		ActiveScreen(SCREENS.TRANSACTION_APIS);
	}
	
	public void OnBtnGameAPIsClicked()
	{
		ActiveScreen(SCREENS.GAME_APIS);
	}
	
	public void OnBtnVersionChangeLogClicked()
	{
		ActiveScreen(SCREENS.VERSION_CHANGES);
	}
	
	/// <summary>
	/// Success defaults to true, so callers pass false only to report a failed call.
	/// </summary>
	public void ShowResultCallAPIs(Vector3 a_v3Pos, string a_sMessage, bool a_bSuccess = true)
	{
		if(m_resultTextHandler == null)
		{
			Debug.Log("ShowResultCallAPIs m_resultTextHandler == null");
		}
		
		m_resultTextHandler.ShowResult(a_v3Pos, a_sMessage, a_bSuccess);
	}
	
	/// <summary>
	/// These five buttons are switched together; the tracking and version log buttons are not in
	/// this set, so they stay usable while signed out.
	/// </summary>
	public void EnableFunctionButtons(bool a_bEnable)
	{
		btnPaymentGateway.interactable = a_bEnable;
        btnTransactionAPIs.interactable = a_bEnable;
        btnGameAPIs.interactable = a_bEnable;
        btnAccountAPIs.interactable = a_bEnable;
		btnLogOutMain.interactable = a_bEnable;
	}
}
