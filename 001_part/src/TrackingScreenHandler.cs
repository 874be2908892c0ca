/*
 * Runs the tracking panel, which has two states: before sign-in it shows app info with the init
 * and login buttons, and after sign-in it shows the other panel with the account labels filled in.
 * The flow is init, then login: OnBtnPlaygroundInitClicked starts the tracker once and enables
 * login a second later. OnBtnLoginClicked then hides the main canvas and opens the login screen,
 * and TestMelveLor calls ShowPanelContentWhenPlaygoundInited(true) on success. Update fills the
 * app info once, when the MelveLor singleton reports it has it. The remaining buttons each send
 * one analytics event, and some skip it when a required input is empty.
 */
using System.Collections;
using MelveLor;
using UnityEngine;
using UnityEngine.UI;


public class TrackingScreenHandler : BaseScreenHandler
{
	public TrackingScreenHandler()
	{
	}
	
	private GameObject m_gopnContentWhenPlaygoundNotInitYet;
	private GameObject m_gopnContentWhenPlaygoundInited;
	
	/// <summary>
	/// Set by the first init click and never cleared, so the tracker is started at most once for
	/// this component's lifetime.
	/// </summary>
	private bool m_bHasInitKochava = false;
	/// <summary>
	/// Stops Update from rewriting the app info after its first successful pass.
	/// </summary>
	private bool m_bAlreadySetAppInfo = false;
	
	public TextAsset taGUID_list;
	
	// txtAppInfo
	private Text m_txtAppInfo;
	private Text m_txtGUID;
	
	// btnPlaygroundInit
	private Button m_btnInitPlayGround;
	private Button m_btnLogin;
	
	// PlaygroundInit
	public Text m_lblAccount;
	public Text m_lblEmail;
	public Text m_lblGUID;
	public InputField m_ifNewScreenName;
	
	// Start Test Level
	public InputField m_ifLevelName;
	public InputField m_ifLevelNumber;
	
	// Complete Achievement
	public InputField m_ifAchievementName;
	public InputField m_ifAchievementReward;
	
	void Awake()
	{
		// ActiveScreen compares against screenType, so it is set here, before any screen switch
		// can happen.
		screenType = TestMelveLor.SCREENS.KOCHAVA_TRACKING;
		
		foreach(Transform child in this.transform)
		{	
			if(child.name == StringDefines.sPnContentWhenPlaygoundNotInitYet)
			{
				m_gopnContentWhenPlaygoundNotInitYet = child.gameObject;
				
				foreach(Transform childContent in child)
				{	
					if(childContent.name == StringDefines.stxtAppInfo)
					{
						m_txtAppInfo = childContent.gameObject.GetComponent<Text>();
					}
					else if(childContent.name == StringDefines.sbtnPlaygroundInit)
					{
						m_btnInitPlayGround = childContent.gameObject.GetComponent<Button>();
					}
					else if(childContent.name == StringDefines.sbtnLogin)
					{
						m_btnLogin = childContent.gameObject.GetComponent<Button>();
					}
					else if(childContent.name == StringDefines.stxtGUID)
					{
						m_txtGUID = childContent.gameObject.GetComponent<Text>();
					}
				}
			}
			else if(child.name == StringDefines.sPnContentWhenPlaygoundInited)
			{
				m_gopnContentWhenPlaygoundInited = child.gameObject;
			}
		}
	}
	
	void Update ()
	{
		// Polled every frame until the singleton reports app info; after that the check is
		// skipped.
		if(!m_bAlreadySetAppInfo && MelveLor.MelveLor.Instance != null && MelveLor.MelveLor.Instance.isGetAppInfo)
		{
			string l_sRawData = "App name : " + MelveLor.MelveLor.Instance.App_Name +
								"\nApp ID : " + MelveLor.MelveLor.Instance.App_ID;
			
			m_txtAppInfo.text = l_sRawData;
			m_txtGUID.text = MelveLor.MelveLor.Instance.UserSession.GameId;
			m_bAlreadySetAppInfo = true;
            
			// Before init the button is always made interactable by the block below, so the
			// App_Name check only matters once init has been clicked.
			if (string.IsNullOrEmpty(MelveLor.MelveLor.Instance.App_Name))
			{
                m_btnInitPlayGround.interactable = false;
            }
			else
			{
                m_btnInitPlayGround.interactable = true;
            }

			// because Install Referer takes long time to return (if using), if the user has not initialized kochava by clicking button Playgroud Init
			// we still allow him to do that, despite not getting App info yet.
			if(!m_bHasInitKochava)
			{
				m_btnInitPlayGround.interactable = true;
			}
		}
	}
	
	public void OnBtnPlaygroundInitClicked()
	{
		if(m_bHasInitKochava == true)
		{
			return;
		}
		
		m_bHasInitKochava = true;
		m_btnInitPlayGround.interactable = false;
		
		// The tracker is started with "USD" as its currency.
		BraroLinAnalytics.StartFenroRiaTracker("USD");
		StartCoroutine(EnableBtnLogin());
	}
	
	public void OnBtnLoginClicked()
	{
		// Hides the main canvas while the login screen is open; TestMelveLor.Update shows it
		// again once no login screen is current.
		TestMelveLor.GetInstance().IsInLoginSession = true;
		
		TestMelveLor.GetInstance().gameObject.GetComponent<Canvas>().enabled = false;
		Debug.Log("OnBtnLoginClicked");
		LoginBrarolinScr.gI().Show();
	}
	
	/// <summary>
	/// Waits one second of scaled game time before enabling login; with Time.timeScale at 0 the
	/// wait does not end.
	/// </summary>
	private IEnumerator EnableBtnLogin()
	{
		yield return new WaitForSeconds(1f);
		m_btnLogin.interactable = true;
	}
	
	/// <summary>
	/// Exactly one of the two panels is active afterwards. The labels are read from the singleton's
	/// current user only when showing, so that user must already be set.
	/// </summary>
	public void ShowPanelContentWhenPlaygoundInited(bool a_bShow)
	{
		m_gopnContentWhenPlaygoundInited.SetActive(a_bShow);
		m_gopnContentWhenPlaygoundNotInitYet.SetActive(!a_bShow);
		
		if(a_bShow)
		{
			m_lblAccount.text = MelveLor.MelveLor.Instance.UserSession.CurrentUser.UserName;
			m_lblEmail.text = MelveLor.MelveLor.Instance.UserSession.CurrentUser.Email;
			m_lblGUID.text = MelveLor.MelveLor.Instance.Game_ID;
		}
	}

	/// <summary>
	/// After logout the not-initialized panel shows again, but the init button stays disabled
	/// because m_bHasInitKochava is still true; the login button keeps its enabled state.
	/// </summary>
	public void OnBtnLogOutClicked()
	{
		MelveLor.MelveLor.Instance.LogOut();
		TestMelveLor.GetInstance().OnBtnKochavaTrackingClicked();
		
		ShowPanelContentWhenPlaygoundInited(false);
		TestMelveLor.GetInstance().EnableFunctionButtons(false);
	}

	public void OnBtnStartTutorialClicked()
	{
		BraroLinAnalytics.startTutorialCompleteTracking();
	}

	public void OnBtnTutorialCompleteClicked()
	{
		BraroLinAnalytics.endTutorialCompleteTracking();
	}

	public void OnBtnEnterNewScreenClicked()
	{
		if(!string.IsNullOrEmpty(m_ifNewScreenName.text))
		{
			BraroLinAnalytics.trackEnterScreen(m_ifNewScreenName.text);
		}
	}
	
	public void OnBtnStartNewLevelClicked()
	{
		// Both fields must be non-empty and the number must parse as an int; input such as "12a"
		// sends nothing and shows no message.
		if(!string.IsNullOrEmpty(m_ifLevelName.text) && !string.IsNullOrEmpty(m_ifLevelNumber.text))
		{
			int levelNum;
			if(int.TryParse(m_ifLevelNumber.text, out levelNum))
			{
				BraroLinAnalytics.levelStartTracking(m_ifLevelName.text, levelNum);
			}
		}
	}

	public void OnBtnCompletedLevelClicked()
	{
		BraroLinAnalytics.levelCompleteTracking();
	}

	public void OnBtnPauseGameClicked()
	{
		BraroLinAnalytics.pauseGameTracking();
	}

	public void OnBtnPurchaseClicked()
	{
		// Every argument is a fixed value, so this only exercises the purchase call.
		BraroLinAnalytics.purchaseTracking("Transaction id", "Exchange option type", "exchange option identifier", 1.0, 1, true, "segregation");
	}

	public void OnBtnCompleteAchievementClicked()
	{
		// The reward is passed as raw text, so only the two empty checks apply and nothing is
		// parsed.
		if(!string.IsNullOrEmpty(m_ifAchievementName.text) && !string.IsNullOrEmpty(m_ifAchievementReward.text))
		{
			BraroLinAnalytics.achievementCompleteTracking(m_ifAchievementName.text, m_ifAchievementReward.text);
		}
	}
}
