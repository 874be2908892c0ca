/*
 * Runs the co-op lobby panel over Photon. A host publishes its team and name as player properties,
 * connects, waits for the lobby and creates a room named after its user name plus "coop". A joiner
 * picks one of its saved teams, types the host's name and joins that room. Both paths end in the
 * Room view, where UpdateUnitsListingInRoom rebuilds the shared squad in _partyTeam and
 * _partyTeamPlayerIdx from each player's properties, with players sorted by Photon ID. When the
 * host starts, it hides the room, asks a service to start the stage, then sends an encrypted
 * CoreGameSetup by RPC, and every client loads the core game scene.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Collections;
using Newtonsoft.Json;
using ExitGames.Client.Photon;
using UnityEngine.Analytics;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Shows one of three views at a time through SetDisplayType. The one-time wiring in AnimateIn is
/// guarded by _isInitialised and is undone in OnDestroy.
/// </summary>
public class CoOpPanel : NonStackablePanel<CoOpPanel>
{
	/// <summary>
	/// Carries the PrepareStartCoOpGame and StartCoOpGame RPCs. AnimateIn sets its viewID to 1 on
	/// every client, so the view ID is the same on both sides, which PUN uses to route the RPCs.
	/// </summary>
	[SerializeField]
	private PhotonView _photonView;
	[SerializeField]
	private GameObject _mainNode;
	/// <summary>
	/// Holds the joiner's team picker together with the host name field and its search button.
	/// </summary>
	[SerializeField]
	private GameObject _joinGameSelectTeam;
	[SerializeField]
	private GameObject _joinedRoomNode;
	
	[SerializeField]
	private tk2dUIItem _joinGameBtn;
	
	[SerializeField]
	private TextMeshProTextInput _hostNameInput;

	[SerializeField]
	private tk2dUIItem _selectedTeamSearchGameBtn;
	
	[SerializeField]
	private tk2dUIItem _teamSelectLeftBtn;
	[SerializeField]
	private tk2dUIItem _teamSelectRightBtn;
	[SerializeField]
	private tk2dUIScrollableArea _teamSelectScrollableArea;
	/// <summary>
	/// Used as scroll slot 0. SetupTeamSelect clones it for every other team and places each clone
	/// one spacing step further along x.
	/// </summary>
	[SerializeField]
	private TeamPanelScrollItem _teamSelectScrollItemTemplate;
	/// <summary>
	/// Distance in local units between neighbouring team cards. It is also used as the visible area
	/// length, so exactly one card fits in view.
	/// </summary>
	[SerializeField]
	private int _teamSelectScrollItemXSpacing;



	/// <summary>
	/// Static, so it outlives this panel instance. It is copied into the host name input only when
	/// non-empty, and any edit to that input clears it.
	/// </summary>
	public static string HostNameInputString = string.Empty;


	[SerializeField]
	private tk2dSprite _chapterIcon;
	[SerializeField]
	private TMPro.TextMeshPro _stageNameTextmesh;
	[SerializeField]
	private tk2dUIQuickScrollableArea _joinedRoomQuickScroll;
	[SerializeField]
	private tk2dSlicedSprite _joinedRoomQuickScrollBg;
	[SerializeField]
	private Transform _joinRoomQuickScrollBtmMaskTransform;

	[SerializeField]
	private tk2dUIItem _startBattleBtn;
	[SerializeField]
	private TMPro.TextMeshPro _waitForHostTextmesh;

	[SerializeField]
	private tk2dUIItem _worldChatBtn;

	[SerializeField]
	private AudioClip _startBattleSfx;

	/// <summary>
	/// Each sprite gets a language suffix once on first AnimateIn when the user's language is not
	/// English.
	/// </summary>
	[SerializeField]
	private tk2dSprite[] _panelBtnTexts;

	/// <summary>
	/// Guards the one-time event subscriptions in AnimateIn. OnDestroy removes them only when this
	/// is true.
	/// </summary>
	private bool _isInitialised = false;

	/// <summary>
	/// Handle to the running hosting coroutine. Both host handlers kill an unfinished one before
	/// starting another, so only one tries to create a room.
	/// </summary>
	private Job _hostGameJob;
	/// <summary>
	/// Handle to the running join coroutine. HandleFinishJoinGameTeamSelection kills an unfinished
	/// one before starting a new search.
	/// </summary>
	private Job _searchForGamesJob;

	/// <summary>
	/// BattleTower rooms carry a "coOpType" room property. A room without it is read as AdvNEvents.
	/// </summary>
	private enum CoOpType
	{
		AdvNEvents,
		BattleTower
	}
	/// <summary>
	/// Set only by the two host handlers. The back button and the start button read it to pick the
	/// matching panel or service.
	/// </summary>
	private CoOpType _coOpType;

	public enum DisplayType
	{
		Main,
		JoinGameSelectTeam,
		Room
	}
	/// <summary>
	/// Photon callbacks return early unless this is Room, and the team picker's magnet loop runs
	/// only while it is JoinGameSelectTeam.
	/// </summary>
	private DisplayType _curDisplayType;

	/// <summary>
	/// True makes the Room view show the start button instead of the wait text. It also lets
	/// HandleStartBattleBtnOnClick proceed and makes the back button reopen the selection panel
	/// instead of leaving the room.
	/// </summary>
	private bool _isHost;
	public bool IsHost
	{
		get
		{
			return _isHost;
		}
		set
		{
			_isHost = value;
		}
	}

	public TextMeshProTextInput HostNameInput
	{
		get
		{
			return _hostNameInput;
		}
	}
	/// <summary>
	/// Activates exactly one of the three nodes and records the type last. Entering
	/// JoinGameSelectTeam also rebuilds the team picker and restores the stored host name.
	/// </summary>
	public void SetDisplayType(DisplayType type)
	{
		if(type == DisplayType.Main)
		{
			_mainNode.SetActive(true);
			_joinedRoomNode.SetActive(false);
			_joinGameSelectTeam.SetActive(false);
		}
		else if(type == DisplayType.JoinGameSelectTeam)
		{
			_mainNode.SetActive(false);
			_joinedRoomNode.SetActive(false);
			_joinGameSelectTeam.SetActive(true);

			SetupTeamSelect();

			// The check skips an empty stored name, so text already in the field is not
			// overwritten with nothing.
			if (!string.IsNullOrEmpty(HostNameInputString))
			{
				_hostNameInput.Text = HostNameInputString;
			}
		}
		else
		{
			_mainNode.SetActive(false);
			_joinedRoomNode.SetActive(true);
			_joinGameSelectTeam.SetActive(false);
		}
	
		_curDisplayType = type;
	}

	/// <summary>
	/// Publishes the given team as JSON, the user name and playerIdx 0 as player properties before
	/// hosting. UpdateUnitsListingInRoom can then read "team" and "name" from the host's entry. It
	/// then restarts the Battle Tower hosting coroutine.
	/// </summary>
	public void HandleHostFinishBattleTowerSelection(UserUnitData[] team)
	{
		var customProperties = new Hashtable();
		var teamString = JsonConvert.SerializeObject(team);
		customProperties.Add("team", teamString);
		customProperties.Add("name", SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name);
		customProperties.Add("playerIdx", 0);
		PhotonNetwork.SetPlayerCustomProperties(customProperties);

		// Kills a hosting attempt that is still running, so two coroutines never create rooms at
		// the same time.
		if (_hostGameJob != null && !_hostGameJob.Completed)
		{
			_hostGameJob.Kill();
		}

		_isHost = true;
		_coOpType = CoOpType.BattleTower;
		_hostGameJob = Job.Make(HostBattleTowerCoroutine());
	}
	/// <summary>
	/// Does the same as the Battle Tower handler, but takes its team from the pre-battle panel and
	/// runs the AdvNEvents hosting coroutine.
	/// </summary>
	public void HandleHostFinishPrebattleSelection()
	{
		var customProperties = new Hashtable();
		var teamString = JsonConvert.SerializeObject(SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.UserTeam);
		customProperties.Add("team", teamString);
		customProperties.Add("name", SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name);
		customProperties.Add("playerIdx", 0);
		PhotonNetwork.SetPlayerCustomProperties(customProperties);


		if (_hostGameJob != null && !_hostGameJob.Completed)
		{
			_hostGameJob.Kill();
		}

		_coOpType = CoOpType.AdvNEvents;

		_hostGameJob = Job.Make(HostGameCoroutine());
	}

	/// <summary>
	/// Checks the joiner's input in a fixed order: the chosen team must hold a unit, the host name
	/// must be at least four characters, and it must not be the user's own name. Only then does it
	/// publish the team and name, without playerIdx, and restart the search coroutine.
	/// </summary>
	public void HandleFinishJoinGameTeamSelection()
	{
		var userUnitArr = SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(_curTeamShown);
		// The loop breaks at the first non-null slot, and reaching the last index means every slot
		// was null. For example, [null, null, X] breaks at i=2, while [null, null, null] shows the
		// dialog at i=2. An empty team skips the loop and passes this check.
		for (var i = 0; i < userUnitArr.Length; ++i)
		{
			if (userUnitArr[i] != null)
			{
				break;
			}

			if (i == userUnitArr.Length - 1)
			{
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle", "Bring some units along to battle!", "Ok", null, true, false);
				return;
			}
		}

		// A length below 4 rejects names of up to three characters, which matches the dialog's
		// "more than 3".
		if (_hostNameInput.Text.Length < 4)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Host's username should be more than 3 characters long.", "Ok", null, true, false);
			return;
		}

		// Room names are built from the user name. A case-sensitive match here would mean joining
		// the player's own room, so it is refused.
		if (_hostNameInput.Text.Equals(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name))
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "You cannot join your own game.", "Ok", null, true, false);
			return;
		}

		var customProperties = new Hashtable();
		var teamString = JsonConvert.SerializeObject(SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(_curTeamShown));
		customProperties.Add("team", teamString);
		customProperties.Add("name", SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name);
		// No playerIdx is set here. StartCoOpGame assigns the joiner's index when the game starts.
		PhotonNetwork.SetPlayerCustomProperties(customProperties);

		if (_searchForGamesJob != null && !_searchForGamesJob.Completed)
		{
			_searchForGamesJob.Kill();
		}

		_searchForGamesJob = Job.Make(SearchForGamesCoroutine());
	}

	/// <summary>
	/// Calls the base animation first. On the first call only, it wires buttons, Photon message
	/// delivery, the service event and the tall-screen layout.
	/// </summary>
	public override void AnimateIn(float offset = 0)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;

			_photonView.viewID = 1;

			// Appends "_" plus the language enum name to each current sprite name, so a sprite
			// named X becomes X_<language>. This runs once, because a second pass would add a
			// second suffix.
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English)
			{
				for (int i = 0; i < _panelBtnTexts.Length; ++i)
				{
					_panelBtnTexts[i].SetSprite(_panelBtnTexts[i].CurrentSprite.name + "_" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage.ToString());
				}
			}

			_backBtn.OnClick += HandleOnBackBtnClick;

			_joinGameBtn.OnClick += HandleJoinGameBtnOnClick;
			_selectedTeamSearchGameBtn.OnClick += HandleFinishJoinGameTeamSelection;
			
			_startBattleBtn.OnClick += HandleStartBattleBtnOnClick;
			_joinedRoomQuickScroll.Initialise();
			_joinedRoomQuickScroll.OnUpdateScrollItem += HandleOnUpdateJoinedRoomScrollItem;
			// Creates PUN's message target set if needed and adds this GameObject. PUN then
			// delivers callbacks such as OnPhotonPlayerConnected and OnPhotonJoinRoomFailed to the
			// methods of this panel.
			if (PhotonNetwork.SendMonoMessageTargets == null)
			{
				PhotonNetwork.SendMonoMessageTargets = new HashSet<GameObject>();
			}
			PhotonNetwork.SendMonoMessageTargets.Add(gameObject);

			// Removed again in OnDestroy.
			SolvaraMonoSingleton<UserDataService>.Instance.OnStartCoOpGameComplete += HandleOnStartCoOpGameComplete;

			// On tall screens, such as a height-to-width ratio of 2160/1080 = 2.0, the room list
			// and its background grow by 240 units. The bottom mask, start button and wait text
			// move down by the same 240 so they stay under the longer list. The _isInitialised
			// guard stops this shift from repeating.
			if (tk2dCamera.Instance.ScreenExtents.height/tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				_joinedRoomQuickScroll.ScrollableArea.VisibleAreaLength += 240;
				var dimensions = _joinedRoomQuickScrollBg.dimensions;
				dimensions.y += 240;
				_joinedRoomQuickScrollBg.dimensions = dimensions;
				_joinRoomQuickScrollBtmMaskTransform.Translate(0, -240, 0, Space.World);

				_startBattleBtn.transform.Translate(0, -240, 0, Space.World);
				_waitForHostTextmesh.transform.Translate(0, -240, 0, Space.World);
			}

			_worldChatBtn.OnClick += delegate
			{
				SolvaraMonoSingleton<ChatInterface>.Instance.OpenFullFrame();
			};

			// Any edit clears the stored name, so the next visit to the picker does not restore an
			// old name over what the player typed.
			_hostNameInput.OnTextChange += delegate (TextMeshProTextInput obj)
			{
				HostNameInputString = string.Empty;
			};
		}
	}

	/// <summary>
	/// Disconnects first, so leaving the panel always clears the party and ends the Photon session
	/// before the base animation runs.
	/// </summary>
	public override void AnimateOut(bool setInactiveAfterAnimateOut = true)
	{
		Disconnect();
		base.AnimateOut(setInactiveAfterAnimateOut);
	}

	/// <summary>
	/// Undoes the one-time wiring only when it happened. The service is unsubscribed only while its
	/// Reference is set.
	/// </summary>
	protected override void OnDestroy()
	{
		if (_isInitialised)
		{
			if (SolvaraMonoSingleton<UserDataService>.Reference)
			{
				SolvaraMonoSingleton<UserDataService>.Reference.OnStartCoOpGameComplete -= HandleOnStartCoOpGameComplete;
			}
			PhotonNetwork.SendMonoMessageTargets.Remove(gameObject);
		}	
		
		base.OnDestroy();
	}

	private void HandleJoinGameBtnOnClick()
	{
		_isHost = false;
		SetDisplayType(DisplayType.JoinGameSelectTeam);
	}

	/// <summary>
	/// Main closes the panel, which also disconnects, and the team picker returns to Main. In the
	/// Room view a host reopens its selection panel and stays in the room, while a joiner leaves
	/// the room and goes back to the team picker.
	/// </summary>
	private void HandleOnBackBtnClick()
	{
		if(_curDisplayType == DisplayType.Main)
		{
			AnimateOut(true);
		}
		else if(_curDisplayType == DisplayType.JoinGameSelectTeam)
		{
			SetDisplayType(DisplayType.Main);
		}
		else if(_curDisplayType == DisplayType.Room)
		{
			if (_isHost)
			{
				if (_coOpType == CoOpType.AdvNEvents)
				{
					SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.AnimateIn(0f);
				}
				else
				{
					SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.AnimateIn(0f);
				}
			}
			else
			{
				LeaveRoom();
				SetDisplayType(DisplayType.JoinGameSelectTeam);
			}
		}
	}

	/// <summary>
	/// Index of the centred team card. It is also the team index HandleFinishJoinGameTeamSelection
	/// passes to GetTeam.
	/// </summary>
	private int _curTeamShown;
	private bool _teamSelectorInitialised = false;
	/// <summary>
	/// Builds the NumTeamsTotal cards the first time it runs. Every call resets the selection to
	/// the user's active team, refreshes every card and starts the magnet coroutine.
	/// </summary>
	void SetupTeamSelect()
	{
		if (!_teamSelectorInitialised)
		{
			_teamSelectorInitialised = true;

			_teamSelectLeftBtn.OnDown += OnLeftBtnClick;
			_teamSelectRightBtn.OnDown += OnRightBtnClick;

			// The template fills slot 0 and clones fill slots 1 to N-1 at x = i × spacing. For
			// example, with a spacing of 600 and 4 teams the cards sit at 0, 600, 1200 and 1800.
			// That gives a content length of 2400 and a visible length of 600.
			_scrollItems[0] = _teamSelectScrollItemTemplate;

			for (int i = 1; i < GameGlobals.NumTeamsTotal; ++i)
			{
				var instance = (TeamPanelScrollItem)Instantiate(_teamSelectScrollItemTemplate);
				instance.transform.parent = _teamSelectScrollItemTemplate.transform.parent;
				instance.transform.localPosition = new Vector3(i * _teamSelectScrollItemXSpacing, _teamSelectScrollItemTemplate.transform.localPosition.y, _teamSelectScrollItemTemplate.transform.localPosition.z);
	
		
				_scrollItems[i] = instance;
			}

			_teamSelectScrollableArea.ContentLength = GameGlobals.NumTeamsTotal * _teamSelectScrollItemXSpacing;
			_teamSelectScrollableArea.VisibleAreaLength = _teamSelectScrollItemXSpacing;
		}
	
		_curTeamShown = SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex;
		// The scroll position for a team is index/(N-1). For example, team 2 of 4 gives 2/3 ≈
		// 0.667, placing card 2 in view.
		_scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal-1);
		_teamSelectScrollableArea.SetScrollPercentWithoutEvent(_scrollPercent);
		for (int i = 0; i < _scrollItems.Length; ++i)
		{
			_scrollItems[i].SetDisplayUnitCount(GameGlobals.MaxCharsPerTeam);
			_scrollItems[i].SetDisplayTeam(i);
		}

		// The coroutine animates toward _scrollPercent. The arrow handlers below only change that
		// target.
		StartCoroutine(MagnetScrollableAreaCoroutine());
	}

	/// <summary>
	/// Moves the target one card right, clamped to 0..N-1. The magnet coroutine does the actual
	/// scrolling.
	/// </summary>
	void OnRightBtnClick()
	{
		_curTeamShown++;
		_curTeamShown = Mathf.Clamp(_curTeamShown, 0, GameGlobals.NumTeamsTotal - 1);
		_scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
	}

	void OnLeftBtnClick()
	{
		_curTeamShown--;
		_curTeamShown = Mathf.Clamp(_curTeamShown, 0, GameGlobals.NumTeamsTotal - 1);
		_scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
	}
	/// <summary>
	/// Each arrow is shown only when there is a neighbouring team on its side.
	/// </summary>
	void SetLeftRightBtnActive()
	{
		_teamSelectRightBtn.gameObject.SetActive(_curTeamShown + 1 < GameGlobals.NumTeamsTotal);
		_teamSelectLeftBtn.gameObject.SetActive(_curTeamShown > 0);
	}

	private float _scrollPercent;
	/// <summary>
	/// Vector2.zero marks "no drag in progress". The first pressed frame records the start position
	/// and the team shown at that moment.
	/// </summary>
	private Vector2 _touchInitPosition;
	private int _initCurTeamShown;
	private Vector2 _lastTouchPosition;
	/// <summary>
	/// Waits one frame, then runs every frame while the panel shows the picker. While pressed, the
	/// target snaps to the card nearest the scroll value and the drag start is recorded. On
	/// release, a long swipe that did not change card moves one card in the swipe's direction. The
	/// drag markers are then reset and the area eases toward the target.
	/// </summary>
	IEnumerator MagnetScrollableAreaCoroutine()
	{
		yield return null;
		while (IsShowing && _curDisplayType == DisplayType.JoinGameSelectTeam)
		{
			SetLeftRightBtnActive();

			if (_teamSelectScrollableArea.backgroundUIItem.IsPressed)
			{
				// Rounds the scroll value to the nearest card. For example, a value of 0.4 with 4
				// teams gives round(1.2) = 1 and a target of 0.333.
				_curTeamShown = Mathf.RoundToInt(_teamSelectScrollableArea.Value * (GameGlobals.NumTeamsTotal - 1));
				_scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
				if (_touchInitPosition == Vector2.zero)
				{
					_initCurTeamShown = _curTeamShown;
					_touchInitPosition = Input.mousePosition;
					_lastTouchPosition = Input.mousePosition;
				}
				_lastTouchPosition = Input.mousePosition;
			}
			else
			{
				// A swipe counts only if the drag left the card unchanged, and it must move more
				// than 15% of the screen width. On a 1080-pixel-wide screen that is 162 pixels, so
				// a 200-pixel drag to the left moves to the next team.
				if (_initCurTeamShown == _curTeamShown)
				{
					// A negative x delta, from a leftward swipe, moves to the higher index. A
					// rightward swipe moves to the lower one.
					if (_lastTouchPosition.x - _touchInitPosition.x < -Screen.width * 0.15f)
					{
						_curTeamShown = Mathf.Min(_curTeamShown + 1, GameGlobals.NumTeamsTotal - 1);
						_scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
					}
					else if (_lastTouchPosition.x - _touchInitPosition.x > Screen.width * 0.15f)
					{
						_curTeamShown = Mathf.Max(_curTeamShown - 1, 0);
						_scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
					}
				}

				// Resets the drag markers so the next press starts a new drag.
				_touchInitPosition = Vector3.zero;
				_lastTouchPosition = Vector3.zero;


				// Clears swipe velocity so scroll momentum does not fight the easing. The factor
				// deltaTime × 7 is about 0.117 at 60 fps, so each frame closes roughly 12% of the
				// remaining gap.
				_teamSelectScrollableArea.SwipeScrollingVelocity = 0;
				_teamSelectScrollableArea.SetScrollPercentWithoutEvent(Mathf.Lerp(_teamSelectScrollableArea.Value, _scrollPercent, Time.deltaTime * 7f));
			}

			yield return null;
		}
	}

	/// <summary>
	/// Does nothing outside a room. Otherwise it leaves and shows a wait dialog that closes once
	/// the room is gone and at least 0.7 s have passed, so the dialog never just flashes.
	/// </summary>
	void LeaveRoom()
	{
		if (PhotonNetwork.room != null)
		{
			PhotonNetwork.LeaveRoom();

			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Disconnecting.\nPlease wait...", null, null, true, false);

			var animateInTime = Time.timeSinceLevelLoad;
			ContinuationManager.Add(() => PhotonNetwork.room == null
				&& Time.timeSinceLevelLoad - animateInTime > 0.7f, () =>
				{
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(false);
				});
		}
	}

	/// <summary>
	/// Always clears the party slots. It disconnects only when connected and not already
	/// disconnecting. The wait dialog closes once the state reaches Disconnected and 0.7 s have
	/// passed.
	/// </summary>
	void Disconnect()
	{
		System.Array.Clear(_partyTeam, 0, _partyTeam.Length);

		if (PhotonNetwork.connected && PhotonNetwork.connectionState != ConnectionState.Disconnecting)
		{
			PhotonNetwork.Disconnect();

			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Disconnecting.\nPlease wait...", null, null, true, false);

			var animateInTime = Time.timeSinceLevelLoad;
			ContinuationManager.Add(() => PhotonNetwork.connectionState == ConnectionState.Disconnected 
				&& Time.timeSinceLevelLoad - animateInTime > 0.7f, () =>
				{
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(false);
				});
		}
	}

	/// <summary>
	/// Goes through three stages, each with its own 10-second limit: connect (skipped when already
	/// connected), wait for the lobby, then create a room for up to five players. The room is named
	/// after the user name plus "coop", which is the text joiners type. It stores the stage name
	/// and chapter icon as room properties for UpdateUnitsListingInRoom.
	/// </summary>
	IEnumerator HostGameCoroutine()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
		var startTime = Time.timeSinceLevelLoad;
		if (!PhotonNetwork.connected)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Connecting to server...", null, null, true, false);

			// The player name is set to the user's MongoId. HandleStartBattleBtnOnClick later
			// collects these names for the server call.
			PhotonNetwork.playerName = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
			PhotonNetwork.ConnectUsingSettings(GameGlobals.PhotonBuildString);

			// Polls once per frame until the peer is ready or 10 seconds have passed since the
			// start of this attempt.
			while (!PhotonNetwork.connectedAndReady
				&& (Time.timeSinceLevelLoad - startTime < 10f))
			{
				yield return null;
			}

			if (!PhotonNetwork.connectedAndReady)
			{
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Fail to join server!", "Ok", null, true, false);
				yield break;
			}
		}
		startTime = Time.timeSinceLevelLoad;
		// Rewrites the dialog each frame while waiting. After each frame it gives up on a
		// Disconnected state or after 10 seconds.
		while (!PhotonNetwork.networkingPeer.insideLobby)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Connected!\nAuthenticating...", null, null, true, false);
			yield return null;
			if (PhotonNetwork.connectionStateDetailed == ClientState.Disconnected 
			    || Time.timeSinceLevelLoad - startTime > 10f)
			{
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Fail to join server!", "Ok", null, true, false);
				yield break;
			}
		}

		startTime = Time.timeSinceLevelLoad;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Creating room...", null, null, true, false);

		var options = new RoomOptions();
		options.MaxPlayers = 5;

		var ht = new Hashtable();
		// Flattens newlines in the chapter name and puts the stage name on a second line. For
		// example, "Dark\nForest" with "Stage 3" becomes "Dark Forest\nStage 3".
		var stageNChapterName = SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.ChapterData.Name.Replace('\n', ' ') + "\n" + SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StageData.Name;
		ht.Add("stageNChapterName", stageNChapterName);

		// The icon is added only when the map node is found. Without it, UpdateUnitsListingInRoom
		// leaves the chapter sprite as it was.
		var chapterBtn = SolvaraMonoSingleton<AdventureMap>.Instance.FindNode(SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.WorldData.Id, AdvMapNodeType.AdventureChapter, SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.ChapterData.Id);
		if (chapterBtn != null)
		{
			ht.Add("chapterIcon", chapterBtn.IconSprite.CurrentSprite.name);
		}

		options.CustomRoomProperties = ht;
		options.IsVisible = true;

		PhotonNetwork.CreateRoom(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name + "coop", options, null);

		// The loop also stops when the dialog is dismissed, for example after
		// OnPhotonCreateRoomFailed offers "Ok". The coroutine then ends without entering the Room
		// view.
		while (!PhotonNetwork.inRoom 
			&& (SolvaraMonoSingletonPanel<DialogPanel>.Instance.IsShowing)
			&& Time.timeSinceLevelLoad - startTime < 10f)
		{
			yield return null;
		}

		if (!PhotonNetwork.inRoom)
		{
			yield break;
		}

		// The host may arrive here from another panel while this one is hidden, so it is shown
		// before switching to the Room view.
		if (!IsShowing)
		{
			AnimateIn(0);
		}
		SetDisplayType(DisplayType.Room);
		UpdateUnitsListingInRoom();

		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(false);
	}

	/// <summary>
	/// Follows the same three stages as HostGameCoroutine. It creates a two-player room with a
	/// fixed title prefix, a fixed icon name and the "coOpType" marker that
	/// UpdateUnitsListingInRoom reads.
	/// </summary>
	IEnumerator HostBattleTowerCoroutine()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
		var startTime = Time.timeSinceLevelLoad;
		if (!PhotonNetwork.connected)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Connecting to server...", null, null, true, false);

			PhotonNetwork.playerName = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
			PhotonNetwork.ConnectUsingSettings(GameGlobals.PhotonBuildString);

			while (!PhotonNetwork.connectedAndReady 
				&& Time.timeSinceLevelLoad - startTime < 10f)
			{
				yield return null;
			}

			if (!PhotonNetwork.connectedAndReady)
			{
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Fail to join server!", "Ok", null, true, false);
				yield break;
			}
		}

		startTime = Time.timeSinceLevelLoad;
		while (!PhotonNetwork.networkingPeer.insideLobby)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Connected!\nAuthenticating...", null, null, true, false);
			yield return null;
			if (PhotonNetwork.connectionStateDetailed == ClientState.Disconnected 
			    || Time.timeSinceLevelLoad - startTime > 10f)
			{
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Fail to join server!", "Ok", null, true, false);
				yield break;
			}
		}

		startTime = Time.timeSinceLevelLoad;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Creating room...", null, null, true, false);


		var options = new RoomOptions();
		options.MaxPlayers = 2;

		var ht = new Hashtable();
		var stageNChapterName = "Battle Tower Stage " + SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay;
		ht.Add("stageNChapterName", stageNChapterName);
		ht.Add("chapterIcon", "iconBattleTower");
		// Stored as the enum value. UpdateUnitsListingInRoom casts it straight back to CoOpType.
		ht.Add("coOpType", CoOpType.BattleTower);

		options.CustomRoomProperties = ht;
		options.IsVisible = true;

		PhotonNetwork.CreateRoom(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name + "coop", options, null);

		while (!PhotonNetwork.inRoom 
			&& (SolvaraMonoSingletonPanel<DialogPanel>.Instance.IsShowing) 
			&& Time.timeSinceLevelLoad - startTime < 10f)
		{
			yield return null;
		}

		if (!PhotonNetwork.inRoom)
		{
			yield break;
		}

		if (!IsShowing)
		{
			AnimateIn(0);
		}
		SetDisplayType(DisplayType.Room);
		UpdateUnitsListingInRoom();

		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(false);
	}

	/// <summary>
	/// Replaces the hosting dialog with an "Ok" message. Dismissing it also ends the hosting
	/// coroutine's wait for the room.
	/// </summary>
	void OnPhotonCreateRoomFailed(object[] codeAndMsg)
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Failed to create room", "Ok", null, true, false);
	}

	/// <summary>
	/// Shows this panel and connects the same way the host does, but waits for the lobby without
	/// the authenticating message. It then joins the room named after the typed host name plus
	/// "coop". A joined room that is no longer visible is left again.
	/// </summary>
	IEnumerator SearchForGamesCoroutine()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
		if (!IsShowing)
		{
			AnimateIn(0);
		}
		var startTime = Time.timeSinceLevelLoad;
		if (!PhotonNetwork.connected)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Connecting to server...", null, null, true, false);

			PhotonNetwork.playerName = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
			PhotonNetwork.ConnectUsingSettings(GameGlobals.PhotonBuildString);

			while (!PhotonNetwork.connectedAndReady 
				&& Time.timeSinceLevelLoad - startTime < 10f)
			{
				yield return null;
			}

			if (!PhotonNetwork.connectedAndReady)
			{
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Fail to join server!", "Ok", null, true, false);
				yield break;
			}
		}

		startTime = Time.timeSinceLevelLoad;
		while (!PhotonNetwork.networkingPeer.insideLobby)
		{
			yield return null;
			if (PhotonNetwork.connectionStateDetailed == ClientState.Disconnected 
			    || Time.timeSinceLevelLoad - startTime > 10f)
			{
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Fail to join server!", "Ok", null, true, false);
				yield break;
			}
		}

		startTime = Time.timeSinceLevelLoad;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Connected! Looking for host...", null, null, true, false);
		// Must match the host's room name exactly, which is the host's user name followed by
		// "coop".
		PhotonNetwork.JoinRoom(_hostNameInput.Text + "coop");

		while (!PhotonNetwork.inRoom 
			&& (SolvaraMonoSingletonPanel<DialogPanel>.Instance.IsShowing) 
			&& Time.timeSinceLevelLoad - startTime < 10f)
		{
			yield return null;
		}

		if (!PhotonNetwork.inRoom)
		{
			yield break;
		}

		// HandleStartBattleBtnOnClick makes the room invisible when the host starts. A joiner that
		// lands in an invisible room therefore leaves it and reports failure.
		if (!PhotonNetwork.room.visible)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Unable to join room", "Ok", null, true, false);
			PhotonNetwork.LeaveRoom();
			yield break;
		}

		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(false);


		if (!IsShowing)
		{
			AnimateIn(0);
		}
		SetDisplayType(DisplayType.Room);
		UpdateUnitsListingInRoom();
	}

	/// <summary>
	/// In PUN the second element is the server's message, which is shown when present. Otherwise a
	/// generic text is shown.
	/// </summary>
	void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		if (codeAndMsg != null && codeAndMsg.Length > 1)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", codeAndMsg[1].ToString(), "Ok", null, true, false);
		}
		else
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Unable to join room", "Ok", null, true, false);
		}
	}

	/// <summary>
	/// Refreshes the listing only in the Room view, so a player joining changes the squad slots at
	/// once.
	/// </summary>
	void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		if (_curDisplayType != DisplayType.Room)
		{
			return;
		}

		UpdateUnitsListingInRoom();


	}

	/// <summary>
	/// If the player who left was the master client, this client also leaves and returns to Main
	/// with a notice. Otherwise the squad is rebuilt without the player who left.
	/// </summary>
	void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
	{
		if (_curDisplayType != DisplayType.Room)
		{
			return;
		}

		if (otherPlayer.isMasterClient)
		{
			PhotonNetwork.LeaveRoom();
			SetDisplayType(DisplayType.Main);

			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "The host has left the game.", "Ok", null, true, false);
		}
		else
		{
			UpdateUnitsListingInRoom();
		}
	}

	/// <summary>
	/// Any master switch in the Room view is treated as the host leaving.
	/// </summary>
	void OnMasterClientSwitched(PhotonPlayer masterPlayer)
	{
		if (_curDisplayType != DisplayType.Room)
		{
			return;
		}

		PhotonNetwork.LeaveRoom();
		SetDisplayType(DisplayType.Main);

		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "The host has left the game.", "Ok", null, true, false);
	}

	/// <summary>
	/// Squad slots sent in the game setup. Entry i is controlled by the player whose sorted index
	/// is in _partyTeamPlayerIdx[i]. UpdateUnitsListingInRoom fills both arrays and Disconnect
	/// clears this one.
	/// </summary>
	private UserUnitData[] _partyTeam = new UserUnitData[GameGlobals.MaxCharsPerSquad];
	private int[] _partyTeamPlayerIdx = new int[GameGlobals.MaxCharsPerSquad];
	private TeamPanelScrollItem[] _scrollItems = new TeamPanelScrollItem[GameGlobals.NumTeamsTotal];

	/// <summary>
	/// Reads the room's title, icon and type, sorts players by ID so every client lists them in the
	/// same order, and clears both party arrays. It then fills the squad and the room rows by the
	/// type's layout rule. Last, it shows the start button to the host and the wait text to
	/// everyone else.
	/// </summary>
	void UpdateUnitsListingInRoom()
	{
		string s = null;
		object tempObj = null;
		PhotonNetwork.room.customProperties.TryGetValue("stageNChapterName", out tempObj);
		if (tempObj != null)
		{
			s = tempObj as string;
			if (s != null)
			{
				_stageNameTextmesh.text = s;
			}
		}
		tempObj = null;
		PhotonNetwork.room.customProperties.TryGetValue("chapterIcon", out tempObj);
		if (tempObj != null)
		{
			s = tempObj as string;
			if (s != null)
			{
				_chapterIcon.SetSprite(s);
			}
		}

		// A room without "coOpType" is treated as AdvNEvents.
		CoOpType type = CoOpType.AdvNEvents;
		PhotonNetwork.room.customProperties.TryGetValue("coOpType", out tempObj);
		if (tempObj != null)
		{
			type = (CoOpType)tempObj;
		}

		var plrList = PhotonNetwork.playerList;
		System.Array.Sort(plrList, delegate (PhotonPlayer x, PhotonPlayer y)
		{
			return x.ID.CompareTo(y.ID);
		});

		for (int i = 0; i < GameGlobals.MaxCharsPerSquad; ++i)
		{
			_partyTeam[i] = null;
			_partyTeamPlayerIdx[i] = 0;
		}

		// Interleaves the players. Player p gets slots p, p+N, p+2N and so on below
		// MaxCharsPerSquad, filled from its own team in order through curTeamHero. For example,
		// with five slots and two players, P1 gets slots 0, 2 and 4 from team units 0, 1 and 2,
		// and P2 gets slots 1 and 3 from units 0 and 1. When alone, the host fills only slot 0 and
		// the other rows say "Waiting for players...".
		if (type == CoOpType.AdvNEvents)
		{
			for (int plrIdx = 0; plrIdx < plrList.Length; ++plrIdx)
			{
				var customProperties = plrList[plrIdx].customProperties;
				var userUnits = JsonConvert.DeserializeObject<UserUnitData[]>(customProperties["team"] as string);
				var plrName = customProperties["name"] as string;
				int curTeamHero = 0;
				for (int i = plrIdx; i < GameGlobals.MaxCharsPerSquad; i += plrList.Length)
				{
					UserUnitData userUnitData = null;
					// Rows are indexed by squad slot, so row i shows _partyTeam[i].
					var row = _joinedRoomQuickScroll.ScrollListItemInstances[i] as CoOpPanelJoinedRoomPlayerScrollItem;
					if (curTeamHero < GameGlobals.MaxCharsPerTeam)
					{
						if (plrList.Length == 1 && i > 0)
						{
							row.PlayerCountTextMesh.text = string.Empty;
							row.PlayerCountTextMesh.color = Color.white;
							row.UsernameTextMesh.text = "Waiting for players...";
							row.UsernameTextMesh.color = new Color(0.9f, 0.9f, 0.9f);
						}
						else
						{
							userUnitData = userUnits[curTeamHero];
							_partyTeam[i] = userUnitData;

							// Labels run P1, P2 and so on, in sorted order, with colours indexed
							// the same way.
							row.PlayerCountTextMesh.text = "P" + (plrIdx + 1);

							row.PlayerCountTextMesh.color = SolvaraColor.PlayersColor[plrIdx];

							row.UsernameTextMesh.text = plrName;
							row.UsernameTextMesh.color = SolvaraColor.PlayersColor[plrIdx];
						}
					}
					else
					{
						if (plrList.Length == 1 && i > 0)
						{
							row.PlayerCountTextMesh.text = string.Empty;
							row.PlayerCountTextMesh.color = Color.white;
							row.UsernameTextMesh.text = "Waiting for players..";
							row.UsernameTextMesh.color = new Color(0.9f, 0.9f, 0.9f);
						}
						else
						{
							row.PlayerCountTextMesh.text = string.Empty;
							row.UsernameTextMesh.text = string.Empty;
						}
					}

					// Filled slots show the unit's icon and level. Empty slots get the "blank"
					// sprite from unit 1's icon collection and no level text.
					if (userUnitData != null)
					{
						_partyTeamPlayerIdx[i] = plrIdx;

						var iconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(userUnitData.UnitNum);
						row.Icon.SetSprite(iconSpriteCollection, userUnitData.UnitNum.ToString());
						var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(userUnitData.UnitNum);
						row.UnitLvlTextMesh.text = "LV " + (userUnitData.CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl));
					}
					else
					{
						_partyTeamPlayerIdx[i] = 0;

						var iconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
						row.Icon.SetSprite(iconSpriteCollection, "blank");
						row.UnitLvlTextMesh.text = string.Empty;
					}


					curTeamHero++;
				}
			}
		}
		else
		{
			var customProperties = plrList[0].customProperties;
			var plr1Name = customProperties["name"] as string;
			var plr1Team = JsonConvert.DeserializeObject<UserUnitData[]>(customProperties["team"] as string);

			PhotonPlayer p2;
			string plr2Name = null;
			UserUnitData plr2Hero = null;
			if (plrList.Length > 1)
			{
				p2 = plrList[1];
				customProperties = p2.customProperties;
				plr2Name = customProperties["name"] as string;
				var plr2Team = JsonConvert.DeserializeObject<UserUnitData[]>(customProperties["team"] as string);

				// Takes the second player's first non-null unit. If every entry is null, plr2Hero
				// stays null and slot 4 shows blank.
				for (int i = 0; i < plr2Team.Length; ++i)
				{
					if (plr2Team[i] == null)
					{
						continue;
					}

					plr2Hero = plr2Team[i];
					break;
				}
			}

			for (int i = 0; i < GameGlobals.MaxCharsPerSquad; ++i)
			{
				UserUnitData userUnitData = null;
				var row = _joinedRoomQuickScroll.ScrollListItemInstances[i] as CoOpPanelJoinedRoomPlayerScrollItem;

				if (i == 4)
				{
					if (plr2Name == null)
					{
						row.PlayerCountTextMesh.text = string.Empty;
						row.PlayerCountTextMesh.color = Color.white;
						row.UsernameTextMesh.text = "Waiting for players...";
						row.UsernameTextMesh.color = new Color(0.9f, 0.9f, 0.9f);
					}
					else
					{
						userUnitData = plr2Hero;
						_partyTeam[i] = userUnitData;
						_partyTeamPlayerIdx[i] = 1;

						row.PlayerCountTextMesh.text = "P2";

						row.PlayerCountTextMesh.color = SolvaraColor.PlayersColor[1];

						row.UsernameTextMesh.text = plr2Name;
						row.UsernameTextMesh.color = SolvaraColor.PlayersColor[1];
					}
				}
				else
				{
					userUnitData = plr1Team[i];
					_partyTeam[i] = userUnitData;
					_partyTeamPlayerIdx[i] = 0;

					row.PlayerCountTextMesh.text = "P1";

					row.PlayerCountTextMesh.color = SolvaraColor.PlayersColor[0];

					row.UsernameTextMesh.text = plr1Name;
					row.UsernameTextMesh.color = SolvaraColor.PlayersColor[0];
				}



				if (userUnitData != null)
				{
					var iconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(userUnitData.UnitNum);
					row.Icon.SetSprite(iconSpriteCollection, userUnitData.UnitNum.ToString());
					var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(userUnitData.UnitNum);
					row.UnitLvlTextMesh.text = "LV " + (userUnitData.CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl));
				}
				else
				{
					var iconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
					row.Icon.SetSprite(iconSpriteCollection, "blank");
					row.UnitLvlTextMesh.text = string.Empty;
				}
			}
		}


		// Only the host can start, so everyone else sees the wait text instead of the start
		// button.
		if (_isHost)
		{
			_startBattleBtn.gameObject.SetActive(true);
			_waitForHostTextmesh.gameObject.SetActive(false);
		}
		else
		{
			_startBattleBtn.gameObject.SetActive(false);
			_waitForHostTextmesh.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Hides list rows past the squad size, so only the MaxCharsPerSquad slot rows are visible.
	/// </summary>
	void HandleOnUpdateJoinedRoomScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItemBase)
	{
		if (rowIdx >= GameGlobals.MaxCharsPerSquad)
		{
			scrollItemBase.gameObject.SetActive(false);
		}
		else
		{
			scrollItemBase.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// After Photon disconnects, a visible panel falls back to Main. A hidden one keeps its view.
	/// </summary>
	void OnDisconnectedFromPhoton()
	{
		if (IsShowing)
		{
			SetDisplayType(DisplayType.Main);
		}
	}

	/// <summary>
	/// Works only for a host with at least two players in the room. It makes the room invisible so
	/// the search coroutine rejects new joiners, then schedules the server start call after one
	/// round-trip time, converted from ms to s (120 ms becomes 0.12 s). Meanwhile it tells the
	/// others by RPC and shows a wait dialog.
	/// </summary>
	void HandleStartBattleBtnOnClick()
	{
		if (!_isHost)
		{
			return;
		}

		if (PhotonNetwork.room.playerCount == 1)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Cannot start game with only 1 player", "Ok", null, true, false);
			return;
		}

		PhotonNetwork.room.visible = false;

		ContinuationManager.Add(PhotonNetwork.networkingPeer.RoundTripTime/1000f, delegate
		{
			var playerList = PhotonNetwork.playerList;
			var plrNameArr = new string[playerList.Length];

			// Player names hold each user's MongoId, set before connecting. They are taken in
			// unsorted playerList order.
			for (int i = 0; i < playerList.Length; ++i)
			{
				plrNameArr[i] = playerList[i].name;
			}

			if (_coOpType == CoOpType.AdvNEvents)
			{
				SolvaraMonoSingleton<UserDataService>.Instance.StartCoOpGame(SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.WorldData,
				SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.ChapterData,
				SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StageData,
				_partyTeam,
				plrNameArr);
			}
			else
			{
				// One entry per squad slot. A slot holds the MongoId of a unit owned by player 0,
				// and every other slot, including the second player's, is null. The second
				// player's name is passed separately as plrNameArr[1].
				var team1 = new List<string>(GameGlobals.MaxCharsPerTeam);
				for (int i = 0; i < _partyTeam.Length; ++i)
				{
					if (_partyTeam[i] != null && _partyTeamPlayerIdx[i] == 0)
					{
						team1.Add(_partyTeam[i].MongoId);
					}
					else
					{
						team1.Add(null);
					}
				}

				SolvaraMonoSingleton<BattleTowerService>.Instance.StartStage(team1.ToArray(), plrNameArr[1], HandleBattleTowerStartOnComplete);
			}

		});		

		_photonView.RPC("PrepareStartCoOpGame", PhotonTargets.Others);

		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Facilitating other players. Please wait!", null, null, true, false);

		tk2dUIAudioManager.Instance.Play(_startBattleSfx);
	}

	/// <summary>
	/// Runs on every client when the service reports the co-op start. A failure only hides the
	/// transition overlay. On success, only the host goes on: it builds a CoreGameSetup from the
	/// pre-battle panel, the service result and the party arrays, sends it to the others and loads
	/// the core game scene.
	/// </summary>
	void HandleOnStartCoOpGameComplete(bool success, UserDataService.StartGameReturnData returnData)
	{
		if (!success)
		{
			SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateOut(true);
		}
		else
		{
			if (!_isHost)
			{
				Debug.LogError("Non master should not reach here");
				SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateOut(true);
				return;
			}


			CoreGameSetup setup = new CoreGameSetup();
			setup.ChapterName = SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.ChapterData.Name.Replace("\n", " ");
			setup.ChapterCreationTimestamp = SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.ChapterData.CreationTimestamp;
			setup.GameInstanceId = returnData.GameInstanceId;
			setup.GameMode = GameModeEnum.Coop;
			setup.RoomName = PhotonNetwork.room.name;
			setup.RandomSeed = returnData.RandomSeed;

			setup.WorldType = SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.WorldData.Type;
			setup.StageData = returnData.StageData;
			setup.WorldId = returnData.WorldId;
			setup.ChapterId = returnData.ChapterId;
			setup.StageId = returnData.StageData.Id;
			setup.Difficulty = SolvaraMonoSingletonPanel<AdventurePanel>.Instance.SelectedDifficulty;

			// The host plays as player 0. Each joiner overwrites PlayerIdx with its own sorted
			// index in StartCoOpGame.
			setup.TeamIdx = 1;
			setup.PlayerIdx = 0;
			setup.Team1StartingUnits = _partyTeam;
			setup.Team1UnitsPlayerIdx = _partyTeamPlayerIdx;
			// Co-op in this mode adds 10% to attack and HP. The Battle Tower path below uses 0 for
			// both.
			setup.AtkBonusMultiplier = 0.1f;
			setup.HpBonusMultiplier = 0.1f;

	
			setup.CoopPlayerNames = new List<string>();
			var plrList = PhotonNetwork.playerList;
			for (int i = 0; i < plrList.Length; ++i)
			{
				var customProperties = plrList[i].customProperties;
				var plrName = customProperties["name"] as string;
				setup.CoopPlayerNames.Add(plrName);
			}

			CoreGameManager.IsLoadingSavedGame = false;
			CoreGameManager.Setup = setup;

			// Sent after CoreGameManager.Setup is set, so the host and the others start from the
			// same setup values.
			_photonView.RPC("StartCoOpGame", PhotonTargets.Others, SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(setup)));

			tk2dUIAudioManager.Instance.FadeBgm(1f);

			SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "CoreGameScene";
			SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowPause = false;
		}
	}

	/// <summary>
	/// A null result means the stage did not start, so the overlay closes and an error dialog is
	/// shown. Otherwise it builds the Battle Tower setup on CoreGameManager.Setup, sends it
	/// encrypted to the others and loads the core game scene.
	/// </summary>
	private void HandleBattleTowerStartOnComplete(BattleTowerService.StartStageReturnData returnData)
	{
		if (returnData == null)
		{
			SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateOut(true);

			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "An error has occured. Please try again.", "Ok", null, true, false);
		}
		else
		{
			CoreGameManager.Setup = new CoreGameSetup();
			CoreGameManager.Setup.GameMode = GameModeEnum.Coop;
			CoreGameManager.Setup.RoomName = PhotonNetwork.room.name;
			CoreGameManager.Setup.RandomSeed = returnData.RandomSeed;
			CoreGameManager.Setup.GameInstanceId = returnData.GameInstanceId;

			CoreGameManager.Setup.WorldId = GameGlobals.BATTLE_TOWER_WORLD_ID;
			CoreGameManager.Setup.ChapterId = 1;
			// Made from the Battle Tower world id, chapter 1 and the displayed stage number,
			// joined by hyphens.
			CoreGameManager.Setup.StageId = CoreGameManager.Setup.WorldId + "-" +
				CoreGameManager.Setup.ChapterId + "-" +
				SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay;

			CoreGameManager.Setup.ChapterName = "Battle Tower";
			CoreGameManager.Setup.ChapterCreationTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;

			CoreGameManager.Setup.StageData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageData;
			CoreGameManager.Setup.StageData.Name = "Level " + SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay;

			CoreGameManager.Setup.WorldType = WorldTypeEnum.BattleTower;

			CoreGameManager.Setup.TeamIdx = 1;
			CoreGameManager.Setup.PlayerIdx = 0;
			CoreGameManager.Setup.Team1StartingUnits = _partyTeam;
			CoreGameManager.Setup.Team1UnitsPlayerIdx = _partyTeamPlayerIdx;
			CoreGameManager.Setup.AtkBonusMultiplier = 0;
			CoreGameManager.Setup.HpBonusMultiplier = 0;
	
			CoreGameManager.Setup.CoopPlayerNames = new List<string>();
			var plrList = PhotonNetwork.playerList;
			for (int i = 0; i < plrList.Length; ++i)
			{
				var customProperties = plrList[i].customProperties;
				var plrName = customProperties["name"] as string;
				CoreGameManager.Setup.CoopPlayerNames.Add(plrName);
			}

			CoreGameManager.Setup.Team2StartingUnits = null; 
			CoreGameManager.Setup.GameInstanceId = returnData.GameInstanceId;

			// Passes the user's saved Battle Tower wave index and enemy HP to the setup.
			CoreGameManager.Setup.BTStartWaveIdx = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageWave;
			CoreGameManager.Setup.BTCreepsHpLeft = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageEnemiesHp;

			_photonView.RPC("StartCoOpGame", PhotonTargets.Others, SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(CoreGameManager.Setup)));

			tk2dUIAudioManager.Instance.FadeBgm(1f);

			SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "CoreGameScene";
			SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowPause = false;

			// Captures the stage number now and assigns a MainMenuManager action that restores it
			// and reopens the Battle Tower panel.
			var curStageNum = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay;
			MainMenuManager.ACTION_ON_LOADSCENE = delegate ()
			{
				SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay = curStageNum;
				SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.AnimateIn(0f);
			};
		}
	}

	/// <summary>
	/// Runs on joiners when the host presses start, holding them on a wait dialog until
	/// StartCoOpGame arrives.
	/// </summary>
	[PunRPC]
	void PrepareStartCoOpGame()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Host is starting the game. Please wait!", null, null, true, false);
	}

	/// <summary>
	/// Acts only on RPCs sent by the master client. It decrypts and deserializes the setup, then
	/// sets PlayerIdx to this client's position in the ID-sorted player list, the same order
	/// UpdateUnitsListingInRoom used for _partyTeamPlayerIdx. It then stores that index in the
	/// player properties, counts the attempt, loads the core game scene and logs analytics.
	/// </summary>
	[PunRPC]
	void StartCoOpGame(string coreGameSetupString, PhotonMessageInfo msg)
	{
		if (msg.sender == null || !msg.sender.isMasterClient)
		{
			return;
		}

		CoreGameSetup setup = JsonConvert.DeserializeObject<CoreGameSetup>(SolvaraAES.Instance.Decrypt(coreGameSetupString));

		var plrList = PhotonNetwork.playerList;
		System.Array.Sort(plrList, delegate (PhotonPlayer x, PhotonPlayer y)
		{
			return x.ID.CompareTo(y.ID);
		});
		for (int i = 0; i < plrList.Length; ++i)
		{
			if (plrList[i] == PhotonNetwork.player)
			{
				setup.PlayerIdx = i;
				break;
			}
		}

		CoreGameManager.Setup = setup;
		CoreGameManager.IsLoadingSavedGame = false;

		var localPlayer = PhotonNetwork.player;

		// Adds "playerIdx" if missing or overwrites it, then pushes the whole property table back
		// so the other players see this client's index.
		Hashtable customProperties = localPlayer.customProperties;
		if (!customProperties.ContainsKey("playerIdx"))
		{
			customProperties.Add("playerIdx", setup.PlayerIdx);
		}
		else
		{
			customProperties["playerIdx"] = setup.PlayerIdx;
		}
		
		localPlayer.SetCustomProperties(customProperties, null, false);
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoopModeAttempted++;
		tk2dUIAudioManager.Instance.FadeBgm(1f);
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "CoreGameScene";
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowPause = false;

		if (GameGlobals.ActivateAnalytics)
		{
			// True when this stage is already in the user's cleared stages. It is reported as "Is
			// Farming" for non-Battle-Tower runs.
			var returning = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(setup.StageId);
			if (CoreGameManager.Setup.WorldType == WorldTypeEnum.BattleTower)
			{
				Analytics.CustomEvent("CoOp: Start BattleTower",
				new Dictionary<string, object>()
				{
					{ "Stage Id", setup.StageId },
				});
			}
			else
			{
				Analytics.CustomEvent("CoOp: Start Multiplayer",
				new Dictionary<string, object>()
				{
					{ "Stage Id", setup.StageId },
					{ "Is Farming", returning },
					{ "Number of Players", plrList.Length },
				});
			}
		}
	}
}
