/*
 * Runs the arena screen. On its first AnimateIn it wires the click handlers once, then shows the
 * panel only when the arena service holds three lists: the top rankings, the weekly rewards and
 * the opponents. Any missing list is fetched behind a loading spinner, and each fetch callback
 * re-runs HandleLoadIfReady, so the panel appears after the last outstanding request returns. Once
 * ready, it fills the rating, valor and league widgets, opens the Battlers tab and starts a
 * half-second ticket coroutine. While the panel is showing, that coroutine regenerates arena
 * tickets locally from server time, updates the timer text and queues a local notification.
 * HandleSetTab hides the current tab before activating the requested one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ArenaPanel : NonStackablePanel<ArenaPanel>
{
	/// <summary>
	/// Null is the default value of _activeTab, so the first HandleSetTab call sees Null and resets
	/// all three tab frames and tabs.
	/// </summary>
	private enum Tabs
	{
		Null,
		Battlers,
		Rankings,
		WeeklyRewards
	}
	
	#region From Editor
	
	[SerializeField]
	private tk2dUIItem _leagueSpriteUIItem;
	[SerializeField]
	private tk2dSprite _leagueSprite;
	
	[SerializeField]
	private tk2dUIItem _ratingUIItem;
	[SerializeField]
	private TMPro.TextMeshPro _ratingTextMesh;
	
	[SerializeField]
	private tk2dUIItem _staminaUIItem;
	[SerializeField]
	private TMPro.TextMeshPro _staminaTextMesh;
	[SerializeField]
	private TMPro.TextMeshPro _staminaTimerTextMesh;
	
	[SerializeField]
	private tk2dUIItem _valorUIItem;
	[SerializeField]
	private TMPro.TextMeshPro _valorTextMesh;
	
	[SerializeField]
	private tk2dUIItem _battlersBtn;
	[SerializeField]
	private tk2dSlicedSprite _battlersBtnFrame;
	[SerializeField]
	private tk2dUIItem _rankingsBtn;
	[SerializeField]
	private tk2dSlicedSprite _rankingsBtnFrame;
	[SerializeField]
	private tk2dUIItem _weeklyRewardsBtn;
	[SerializeField]
	private tk2dSlicedSprite _weeklyRewardsBtnFrame;
	[SerializeField]
	private tk2dUIItem _shopBtn;
	
	[SerializeField]
	private BattlersTab _battlersTab;
	[SerializeField]
	private RankingsTab _rankingsTab;
	[SerializeField]
	private WeeklyRewardsTab _weeklyRewardsTab;
	
	[SerializeField]
	private GameObject _hintGO;
	[SerializeField]
	private TMPro.TextMeshPro _hintTextMesh;
	
	#endregion
	
	#region Public Properties

	public BattlersTab BattlersTab
	{
	    get { return _battlersTab; }
	}

	#endregion

	#region Local Variables
	
	/// <summary>
	/// Set on the first AnimateIn so that reopening the panel does not subscribe the click lambdas
	/// again, which would run each handler once per open.
	/// </summary>
	private bool _isInitialised;
	
	private Tabs _activeTab;
	private Tabs _lastActiveTab;
	
	/// <summary>
	/// Both ids are looked up once from the battlers frame's sprite collection and then applied to
	/// all three tab frames.
	/// </summary>
	private int _selectedFrameId;
	private int _nonSelectedFrameId;
	
	#endregion

	override public void AnimateIn(float offset = 0.0f)
	{
		if (!_isInitialised)
		{
			_isInitialised = true;
			
			_backBtn.OnClick += () =>
			{
				AnimateOut(true);
			};

			// The hint text is the Name of the weekly-rewards entry indexed by MyLeague. The hint
			// moves to the mouse's world position but keeps its own z, so its depth is unchanged.
			_leagueSpriteUIItem.OnClick += () =>
			{
				_hintTextMesh.text = SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList[SolvaraMonoSingleton<ArenaService>.Instance.MyLeague].Name;
				
				Vector3 worldPos = tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition);
				_hintGO.transform.position = new Vector3(worldPos.x, worldPos.y, _hintGO.transform.position.z);
				_hintGO.SetActive(true);
				
				// Keeps the hint visible until the next time the left mouse button is held or the
				// panel stops showing.
				StartCoroutine(SetInactiveOnClickCoroutine());
			};
			
			_ratingUIItem.OnClick += () =>
			{
				_hintTextMesh.text = "Arena Rating";
				
				Vector3 worldPos = tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition);
				_hintGO.transform.position = new Vector3(worldPos.x, worldPos.y, _hintGO.transform.position.z);
				_hintGO.SetActive(true);
				
				StartCoroutine(SetInactiveOnClickCoroutine());
			};
			
			_staminaUIItem.OnClick += () =>
			{
				_hintTextMesh.text = "Arena Tickets";
				
				Vector3 worldPos = tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition);
				_hintGO.transform.position = new Vector3(worldPos.x, worldPos.y, _hintGO.transform.position.z);
				_hintGO.SetActive(true);
				
				StartCoroutine(SetInactiveOnClickCoroutine());
			};

			
			_valorUIItem.OnClick += () =>
			{
				_hintTextMesh.text = "Valor Points";
				
				Vector3 worldPos = tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition);
				// Unlike the other hints, x is clamped to 280 units left of the screen's right
				// extent. For example, with xMax 640 a click at x 600 places the hint at 360.
				_hintGO.transform.position = new Vector3(Mathf.Min(worldPos.x, tk2dCamera.Instance.ScreenExtents.xMax - 280.0f), worldPos.y, _hintGO.transform.position.z);
				_hintGO.SetActive(true);
				
				StartCoroutine(SetInactiveOnClickCoroutine());
			};
			
			_hintGO.SetActive(false);

			
			_battlersBtn.OnClick += () =>
			{
				HandleSetTab(Tabs.Battlers);
			};
			
			_rankingsBtn.OnClick += () =>
			{
				HandleSetTab(Tabs.Rankings);
			};
			
			_weeklyRewardsBtn.OnClick += () =>
			{
				HandleSetTab(Tabs.WeeklyRewards);
			};

			// Opens the shop and immediately selects its Valor section.
			_shopBtn.OnClick += () =>
			{
				SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn();
				SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Valor);
			};

			
			_selectedFrameId = _battlersBtnFrame.GetSpriteIdByName("sliceSpriteArenaTabSelected");
			_nonSelectedFrameId = _battlersBtnFrame.GetSpriteIdByName("sliceSpriteArenaTabDeselect");
		}
		
		
		// If all three lists are cached, HandleLoadIfReady has already animated the panel in and
		// selected Battlers. The check below then switches to Rankings while the ranked-user
		// detail panel is still showing.
		if (HandleLoadIfReady())
		{
			base.AnimateIn(0.0f);
			
			if (SolvaraMonoSingletonPanel<ArenaRankedUserDetailPanel>.Instance.IsShowing)
			{
				HandleSetTab(Tabs.Rankings);
			}
		}
		else
		{
			((PanelBase)SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance).AnimateIn();
			
			// The didSucceed results are not checked. Readiness depends only on all three lists
			// being non-null, so the spinner is dismissed only once every list exists.
			if (SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList == null)
			{
				SolvaraMonoSingleton<ArenaService>.Instance.GetRankingRewards (() => {
					HandleLoadIfReady();
				});
			}
			
			if (SolvaraMonoSingleton<ArenaService>.Instance.ArenaRankingTopList == null)
			{
				SolvaraMonoSingleton<ArenaService>.Instance.GetArenaTopRankings ((didSucceed) => {
					HandleLoadIfReady();
				});
			}
			
			if (SolvaraMonoSingleton<ArenaService>.Instance.OpponentList == null)
			{
				SolvaraMonoSingleton<ArenaService>.Instance.GetArenaOpponents(false, () => {
					HandleLoadIfReady();
				});
			}
		}
	}
	
	/// <summary>
	/// The single readiness gate for AnimateIn and for every fetch callback. It returns false and
	/// does nothing until all three arena lists are non-null. When they are, it hides the spinner,
	/// animates in, starts a new StaminaTimerCoroutine and fills the header.
	/// </summary>
	private bool HandleLoadIfReady()
	{
		if (SolvaraMonoSingleton<ArenaService>.Instance.ArenaRankingTopList != null
			&& SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList != null 
			&& SolvaraMonoSingleton<ArenaService>.Instance.OpponentList != null)
		{
			SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(false);
			base.AnimateIn(0.0f);
			
			StartCoroutine(StaminaTimerCoroutine());

			_ratingTextMesh.text = SolvaraMonoSingleton<ArenaService>.Instance.MyRating.ToString();
			_valorTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints.ToString();
			// The sprite name is built from the league number, so league 3 loads "iconLeague3".
			_leagueSprite.SetSprite("iconLeague" + SolvaraMonoSingleton<ArenaService>.Instance.MyLeague);
			
			HandleSetTab(Tabs.Battlers);

			return true;
		}
		else
		{
			return false;
		}
	}
	
	
	/// <summary>
	/// The first switch tears down the current tab and the second builds the requested one.
	/// Selecting the tab that is already active hides it and then re-initialises it.
	/// </summary>
	private void HandleSetTab(Tabs tab)
	{
		switch (_activeTab)
		{
		case Tabs.Battlers:
			_battlersBtnFrame.SetSprite(_nonSelectedFrameId);
			_battlersTab.gameObject.SetActive(false);
			break;
		case Tabs.Rankings:
			_rankingsBtnFrame.SetSprite(_nonSelectedFrameId);
			_rankingsTab.gameObject.SetActive(false);
			break;
		case Tabs.WeeklyRewards:
			_weeklyRewardsBtnFrame.SetSprite(_nonSelectedFrameId);
			_weeklyRewardsTab.gameObject.SetActive(false);
			break;
		case Tabs.Null:
			_battlersBtnFrame.SetSprite(_nonSelectedFrameId);
			_battlersTab.gameObject.SetActive(false);
			
			_rankingsBtnFrame.SetSprite(_nonSelectedFrameId);
			_rankingsTab.gameObject.SetActive(false);
			
			_weeklyRewardsBtnFrame.SetSprite(_nonSelectedFrameId);
			_weeklyRewardsTab.gameObject.SetActive(false);
			break;
		}
		
		_activeTab = tab;

		switch (_activeTab)
		{
		case Tabs.Battlers:
			_battlersBtnFrame.SetSprite(_selectedFrameId);
			_battlersTab.gameObject.SetActive(true);
			_battlersTab.Initialise();
			break;
		// Rankings refetches the top rankings every time it is selected. The tab is activated only
		// inside the callback, whatever didSucceed reports, so no tab is visible until the request
		// returns.
		case Tabs.Rankings:
			((PanelBase)SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance).AnimateIn();
			SolvaraMonoSingleton<ArenaService>.Instance.GetArenaTopRankings((didSucceed) => {
				_rankingsBtnFrame.SetSprite(_selectedFrameId);
				_rankingsTab.gameObject.SetActive(true);
				_rankingsTab.Initialise();
				SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(false);
			});
			break;
		case Tabs.WeeklyRewards:
			_weeklyRewardsBtnFrame.SetSprite(_selectedFrameId);
			_weeklyRewardsTab.gameObject.SetActive(true);
			_weeklyRewardsTab.Initialise();
			break;
		}
	}
	
	/// <summary>
	/// Loops every half second for as long as IsShowing is true. Each successful HandleLoadIfReady
	/// starts another instance.
	/// </summary>
	private IEnumerator StaminaTimerCoroutine()
	{
		// A sentinel that makes the first pass write the ticket text and set the notification for
		// any non-negative ticket count.
		int displayedTixValue = -1;
		
		var userData = SolvaraMonoSingleton<PersistentDataController>.Instance.User;
		var currArenaTix = userData.Currencies.ArenaTickets;
		var lastArenaTixRegen = userData.Currencies.LastArenaTicketsRefresh;
		var curTime = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
		var timeToNextTixGain = GameGlobals.ArenaStaminaGainInterval - (curTime - lastArenaTixRegen);

		while (IsShowing)
		{
			// Get userData data
			currArenaTix = userData.Currencies.ArenaTickets;
			
			if (currArenaTix < GameGlobals.ArenaStaminaCap) 
			{
				lastArenaTixRegen = userData.Currencies.LastArenaTicketsRefresh;
				curTime = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
				// Time left is the interval minus the seconds elapsed since the last refresh. With
				// a 600-second interval and 130 seconds elapsed, this gives 470, shown as
				// "(7:50)".
				timeToNextTixGain = GameGlobals.ArenaStaminaGainInterval - (curTime - lastArenaTixRegen);

				// Just update time left to next tix
				if (timeToNextTixGain >= 0) 
				{
					var timeToNextTixGainMins = timeToNextTixGain/60;
					var timeToNextTixGainSecs = timeToNextTixGain%60;
					_staminaTimerTextMesh.text = "(" + timeToNextTixGainMins + ":" + timeToNextTixGainSecs.ToString("00") + ")";
				}
				// Refresh date on arena tix data and update arena tix data if needed
				else 
				{
					// At least one full interval has passed, so whole intervals are credited as
					// tickets. With interval 600, 1300 seconds elapsed, 2 tickets and a cap of 5,
					// this credits 2 tickets for a total of 4.
					var tixGainTime = (curTime - lastArenaTixRegen);
					var tixWholeRegen = tixGainTime/GameGlobals.ArenaStaminaGainInterval;
					
					// Reaching the cap clamps tickets to it and restarts the refresh time at now,
					// discarding any leftover seconds.
					if (tixWholeRegen + currArenaTix >= GameGlobals.ArenaStaminaCap)
					{
						userData.Currencies.ArenaTickets = GameGlobals.ArenaStaminaCap;
						currArenaTix = GameGlobals.ArenaStaminaCap;
						
						userData.Currencies.LastArenaTicketsRefresh = curTime;
						lastArenaTixRegen = curTime;
						
						if (Debug.isDebugBuild)
						{
							Debug.Log("Regen arena tickets to full");
						}
					}
					else 
					{
						// The refresh time advances by exactly the credited intervals. In the
						// example above it moves forward 1200 seconds, so the leftover 100 seconds
						// count toward the next ticket.
						var tixRegenRefreshDate = tixWholeRegen*GameGlobals.ArenaStaminaGainInterval + lastArenaTixRegen;
						userData.Currencies.LastArenaTicketsRefresh = tixRegenRefreshDate;
						lastArenaTixRegen = tixRegenRefreshDate;
						
						userData.Currencies.ArenaTickets += tixWholeRegen;
						currArenaTix = userData.Currencies.ArenaTickets;
					}
				}
			}
			// Full arena tix
			else 
			{
				// At the cap the timer shows a full interval, so 600 seconds displays "(10:00)".
				_staminaTimerTextMesh.text = "(" + GameGlobals.ArenaStaminaGainInterval/60 + ":00)";
			}
			
			// Update local notifs and arena tix ui text mesh
			if (displayedTixValue != currArenaTix)
			{
				displayedTixValue = currArenaTix;
				_staminaTextMesh.text = userData.Currencies.ArenaTickets + "/" + GameGlobals.ArenaStaminaCap;
				
				if (currArenaTix >= GameGlobals.ArenaStaminaCap) 
				{
					SolvaraLocalNotification.EmptyArenaLivesFullLocalNotification();
				}
				else 
				{
					// Seconds until full are the interval times the missing tickets, minus the
					// time already elapsed in the current interval. With interval 600, 4 of 5
					// tickets and 100 seconds elapsed, this gives 500.
					var tixFullSeconds = GameGlobals.ArenaStaminaGainInterval*(GameGlobals.ArenaStaminaCap - currArenaTix);
					tixFullSeconds -= SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp - lastArenaTixRegen;
					SolvaraLocalNotification.QueueArenaLivesFullLocalNotification(tixFullSeconds);
				}
			}
			
			yield return new WaitForSeconds(0.5f);
		}
	}
	
	/// <summary>
	/// Checks once per frame and hides the hint as soon as the left button is held or _isShowing
	/// becomes false.
	/// </summary>
	private IEnumerator SetInactiveOnClickCoroutine()
	{
		while (!Input.GetMouseButton(0) && _isShowing)
		{
			yield return null;
		}
		
		_hintGO.SetActive(false);
	}
}
