/*
 * Shows one scrolling list of player entries in one of four modes: picking an ally before a
 * battle, the friends list, pending friend requests, or a Facebook mode that the row handler has
 * no branch for. AnimateIn wires buttons and service events once, then sets the title and header
 * for the current Mode and asks the pooled scroll area to refresh. The scroll area calls back for
 * each visible row, and a mode-specific handler fills a reused FriendListPanelScrollItem from the
 * user's friend collections or from _sortedAllyList. Row buttons route through Mode to accept,
 * reject, unfriend, send orbs or pass the chosen ally to the pre-battle panel. Mode should be set
 * before AnimateIn, because the header, buttons and row contents are all chosen from it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FriendListPanel : NonStackablePanel<FriendListPanel> {
	public enum DisplayTypeEnum {
		SelectFriendForBattle, FriendsView, Requests, Facebook
	}

	/// <summary>
	/// Text colour for an ally who is still resting after a recent battle.
	/// </summary>
	private static readonly Color _grey = new Color(0.67f, 0.67f, 0.67f, 1f);

	[SerializeField]
	private tk2dUIItem _skipBtn = null;

	[SerializeField]
	private TextMeshPro _titleTextMesh = null;

	[SerializeField]
	private tk2dUIQuickScrollableArea _quickScrollArea = null;

	[SerializeField]
	private GameObject _friendCountGO = null;

	[SerializeField]
	private TextMeshPro _friendCountTextMesh = null;

	[SerializeField]
	private GameObject _sendFriendReceiveOrbsTemplate = null;

	/// <summary>
	/// Guards the one-time wiring in AnimateIn, so each handler is subscribed only once however
	/// often the panel is shown.
	/// </summary>
	private bool _isInitalised;

	private DisplayTypeEnum _mode;
	/// <summary>
	/// The ally-selection rows, built by SortViewingList or replaced by the scripted single entry
	/// in HandleCutsceneUnitSelectionIfAny. AnimateOut clears it.
	/// </summary>
	private List<FriendData> _sortedAllyList = new List<FriendData> ();
	/// <summary>
	/// Holds the friend chosen for removal between the Unfriend click and the dialog answer. Both
	/// dialog handlers reset it to null.
	/// </summary>
	private FriendData _userToUnFriend;

	public DisplayTypeEnum Mode {
		get {
			return _mode;
		}
		// Switching mode jumps the list back to the top without raising the scroll area's change
		// event, so rows from the old mode are not redrawn at their old offset.
		set {
			_mode = value;
			_quickScrollArea.ScrollableArea.SetScrollPercentWithoutEvent (0f);
		}
	}

	public List <FriendData> FriendDatasToDisplay {
		get;
		set;
	}

	public override void AnimateIn (float offset = 0f) {
		base.AnimateIn (offset);

		if (!_isInitalised) {
			_isInitalised = true;
			// _backBtn is not declared here, so it comes from the NonStackablePanel base.
			_backBtn.OnClick += HandleBackBtnOnClick;
			_skipBtn.OnClick += HandleSkipSelectAllyOnClick;

			_quickScrollArea.Initialise ();
			_quickScrollArea.OnUpdateScrollItem += HandleOnUpdateScrollItem;
			// Declaring scrollItem inside the loop gives each lambda its own pooled item, so each
			// row's buttons report that row rather than the last one.
			for (int i = 0; i < _quickScrollArea.ScrollListItemInstances.Length; i++) {
				FriendListPanelScrollItem scrollItem = _quickScrollArea.ScrollListItemInstances [i] as FriendListPanelScrollItem;
				scrollItem.MainBtn.OnClick += () => HandleScrollItemMainBtnClick (scrollItem);
				scrollItem.Btn1.OnClick += () => HandleScrollItemBtn1Click (scrollItem);
				scrollItem.Btn2.OnClick += () => HandleScrollItemBtn2Click (scrollItem);
			}

			SolvaraMonoSingleton<UserDataService>.Instance.OnFriendDataChanged += HandleOnFriendDataChanged;
			SolvaraMonoSingleton<UserDataService>.Instance.OnSendFriendOrbComplete += HandleOnSendFriendOrbComplete;
			// On tall screens more rows fit, so the visible length grows by 270 units. For
			// example, 1080x1920 gives 1920/1080 ≈ 1.78, which is over 1.75 and so gets the extra
			// length.
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f) {
				_quickScrollArea.ScrollableArea.VisibleAreaLength += 270f;
			}
		}

		// HandleCutsceneUnitSelectionIfAny below can override this visibility in ally-selection
		// mode.
		_skipBtn.gameObject.SetActive (Mode == DisplayTypeEnum.SelectFriendForBattle);

		if (Mode == DisplayTypeEnum.SelectFriendForBattle) {
			_titleTextMesh.text = "SELECT ALLY";
			_friendCountGO.SetActive (false);
			// The order matters here: the sort builds the list first, and the scripted stage check
			// may then clear it and replace it with one entry.
			SortViewingList ();
			HandleCutsceneUnitSelectionIfAny ();
		} else if (Mode == DisplayTypeEnum.Facebook) {
			_titleTextMesh.text = "FACEBOOK";
			_friendCountGO.SetActive (false);
		} else if (Mode == DisplayTypeEnum.Requests) {
			_titleTextMesh.text = "REQUESTS";
			// The friend list is pulled again only if the last pull was more than 15 seconds ago,
			// which spares repeated requests when the panel is reopened quickly.
			if (Time.realtimeSinceStartup - SolvaraMonoSingleton<UserDataService>.Instance.FriendDataLastPulledTimeSinceStartup > 15f) {
				SolvaraMonoSingleton<UserDataService>.Instance.UpdateFriendList (null);
			}
			_friendCountGO.SetActive (false);
		} else {
			_titleTextMesh.text = "FRIENDS";
			if (Time.realtimeSinceStartup - SolvaraMonoSingleton<UserDataService>.Instance.FriendDataLastPulledTimeSinceStartup > 15f) {
				SolvaraMonoSingleton<UserDataService>.Instance.UpdateFriendList (null);
			}
			_friendCountGO.SetActive (true);
			// Header shows active friends against the limit, e.g. "12/50".
			_friendCountTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count + "/" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.FriendLimit;
		}

		// Refreshing makes the scroll area call HandleOnUpdateScrollItem for each visible row
		// under the mode set above.
		_quickScrollArea.RefreshContent (true);
	}

	/// <summary>
	/// On stage "1-16-6", until that stage is cleared, the ally list is replaced by one scripted
	/// ally and the skip button is hidden, so the player must pick that ally.
	/// </summary>
	private void HandleCutsceneUnitSelectionIfAny () {
		if (SolvaraMonoSingletonPanel <PreBattlePanel>.Instance.StageData.Id.Equals ("1-16-6") && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey ("1-16-6")) {
			_sortedAllyList.Clear ();

			FriendData ross = new FriendData ();
			ross.LeaderUnit = new UserUnitData ();
			ross.LeaderUnit.Exp = 100000;
			ross.LeaderUnit.UnitNum = 347;
			ross.Name = "Ross";
			ross.Exp = 18000;
			// A negative LastLoginTime is what the row and click handlers test to treat this entry
			// as a friend rather than a stranger.
			ross.LastLoginTime = -1;

			_sortedAllyList.Insert (0, ross);
			// Fills the first pooled row directly with the scripted entry.
			HandleOnUpdateScrollItem_SelectFriendForBattle (0, _quickScrollArea.ScrollListItemInstances [0]);

			_skipBtn.gameObject.SetActive (false);
		} else {
			_skipBtn.gameObject.SetActive (true);
		}
	}

	protected override void OnDestroy () {
		// Reference is checked before unsubscribing, so the unsubscribe only runs while the
		// service still exists.
		if (SolvaraMonoSingleton<UserDataService>.Reference) {
			SolvaraMonoSingleton<UserDataService>.Reference.OnFriendDataChanged -= HandleOnFriendDataChanged;
			SolvaraMonoSingleton<UserDataService>.Reference.OnSendFriendOrbComplete -= HandleOnSendFriendOrbComplete;
		}
		base.OnDestroy ();
	}

	private void HandleOnFriendDataChanged () {
		// Data changes that arrive while the panel is hidden are ignored; AnimateIn redraws
		// everything on the next show.
		if (!_isShowing) {
			return;
		}

		if (Mode == DisplayTypeEnum.FriendsView) {
			_friendCountTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count + "/" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.FriendLimit;
		}

		// Only the friends and requests modes have their row count recomputed here; the other
		// modes just redraw.
		if (Mode == DisplayTypeEnum.FriendsView) {
			_quickScrollArea.SetContentLength (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count);
		} else if (Mode == DisplayTypeEnum.Requests) {
			_quickScrollArea.SetContentLength (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Count);
		}

		_quickScrollArea.RefreshContent (true);
	}

	private void HandleBackBtnOnClick () {
		if (Mode == DisplayTypeEnum.SelectFriendForBattle) {
			// Backing out of ally selection returns to the adventure panel; every other mode
			// returns to the social panel.
			SolvaraMonoSingletonPanel<AdventurePanel>.Instance.AnimateIn ();
		} else {
			SolvaraMonoSingletonPanel<SocialPanel>.Instance.AnimateIn ();
		}
	}

	public override void AnimateOut (bool setInactiveAfterAnimateOut) {
		// Clears each pooled row's friend reference and the ally list, so no row keeps an entry
		// from this showing into the next.
		for (int i = 0; i < _quickScrollArea.ScrollListItemInstances.Length; i++) {
			FriendListPanelScrollItem scrollItem = _quickScrollArea.ScrollListItemInstances [i] as FriendListPanelScrollItem;
			scrollItem.AssociatedFriendData = null;
		}
		_sortedAllyList.Clear ();

		base.AnimateOut (setInactiveAfterAnimateOut);
	}

	/// <summary>
	/// Dispatches by Mode. Facebook mode matches no branch, so its rows are left as they were.
	/// </summary>
	private void HandleOnUpdateScrollItem (int rowIdx, SolvaraMonoBehaviour scrollItemBase) {
		if (Mode == DisplayTypeEnum.FriendsView) {
			HandleOnUpdateScrollItem_FriendsView (rowIdx, scrollItemBase);
		} else if (Mode == DisplayTypeEnum.Requests) {
			HandleOnUpdateScrollItem_RequestsView (rowIdx, scrollItemBase);
		} else if (Mode == DisplayTypeEnum.SelectFriendForBattle) {
			HandleOnUpdateScrollItem_SelectFriendForBattle (rowIdx, scrollItemBase);
		}
	}

	private void HandleOnUpdateScrollItem_FriendsView (int rowIdx, SolvaraMonoBehaviour scrollItemBase) {
		// Row 0 is drawn first on each refresh, so it resets the content length to the current
		// friend count before the other rows are filled.
		if (rowIdx == 0) {
			_quickScrollArea.SetContentLength (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count);
		}

		// Pooled rows past the end of the list are hidden rather than filled.
		if (rowIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count) {
			FriendData friendData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active [rowIdx];
			FriendListPanelScrollItem scrollItem = scrollItemBase as FriendListPanelScrollItem;
			scrollItem.gameObject.SetActive (true);
			scrollItem.AssociatedFriendData = friendData;

			UpdateScollItemBasicComponents (scrollItem, friendData);

			// Seconds since last login divided by 86400 gives whole days. For example, 200000
			// seconds gives 2, which shows "2 days ago". The value is clamped to 0..7, so 0 and 1
			// read "day ago" and anything older shows 7.
			int daysAgoLastLogin = (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp - friendData.LastLoginTime) / 86400;
			
			daysAgoLastLogin = Mathf.Clamp(daysAgoLastLogin, 0, 7);
			scrollItem.DetailsTextMesh.text = "Last login:\n" + daysAgoLastLogin + (daysAgoLastLogin > 1 ? " days ago" : " day ago" );
			scrollItem.DetailsTextMesh.color = Color.white;

			scrollItem.Btn1.gameObject.SetActive (true);
			scrollItem.Btn1TextMesh.text = "Unfriend";
			scrollItem.Btn1FrameSprite.SetSprite ("sliceSpriteButtonBlue");
			// Two buttons are shown, so the details background is narrowed to 340 units. Ally
			// selection, with only one button, widens it to 480.
			scrollItem.DetailsBg.dimensions = new Vector2 (340f, scrollItem.DetailsBg.dimensions.y);

			scrollItem.Btn2.gameObject.SetActive (true);
			scrollItem.Btn2TextMesh.text = "Send";
			scrollItem.Btn2FrameSprite.SetSprite ("sliceSpriteButtonGreen");
			// The label is moved to leave room for the orb icon shown next to it.
			scrollItem.Btn2TextMesh.transform.localPosition = new Vector3 (20f, 0f, -11f);
			scrollItem.SendFriendOrbSpriteGO.gameObject.SetActive (true);
			// Dividing both timestamps by 86400 turns them into day numbers. An orb can be sent
			// only if the last send falls on an earlier day, and the Send button is dimmed to half
			// alpha otherwise.
			int friendDeviceTimestamp = friendData.LastOrbSendTime / 86400;
			int todayDeviceTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp / 86400;
			if (friendDeviceTimestamp < todayDeviceTimestamp) {
				SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively (scrollItem.Btn2.gameObject, 0f, 1f, null, 0f, true);
			} else {
				SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively (scrollItem.Btn2.gameObject, 0f, .5f, null, 0f, true);
			}
		} else {
			scrollItemBase.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Rows are ordered with requests awaiting this user's approval first, then the user's own
	/// outgoing requests. For example, with 2 incoming and 3 outgoing, rows 0-1 are incoming and
	/// rows 2-4 map to outgoing indices 0-2.
	/// </summary>
	private void HandleOnUpdateScrollItem_RequestsView (int rowIdx, SolvaraMonoBehaviour scrollItemBase) {
		if (rowIdx == 0) {
			_quickScrollArea.SetContentLength (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Count);
		}

		if (rowIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Count) {
			FriendData friendData = null;
			if (rowIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count) {
				friendData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval [rowIdx];
			} else {
				friendData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval [(rowIdx - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count)];
			}

			FriendListPanelScrollItem scrollItem = scrollItemBase as FriendListPanelScrollItem;
			scrollItem.gameObject.SetActive (true);
			scrollItem.AssociatedFriendData = friendData;

			UpdateScollItemBasicComponents (scrollItem, friendData);

			int daysAgoLastLogin = (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp - friendData.LastLoginTime) / 86400;

			daysAgoLastLogin = Mathf.Clamp(daysAgoLastLogin, 0, 7);
			scrollItem.DetailsTextMesh.text = "Last login:\n" + (daysAgoLastLogin) + (daysAgoLastLogin > 1 ? " days ago" : " day ago" );
			scrollItem.DetailsTextMesh.color = Color.white;

			// Incoming requests get Accept and Reject. Outgoing requests get only Cancel, with
			// Btn2 hidden.
			if (rowIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count) {
				scrollItem.Btn1.gameObject.SetActive (true);
				scrollItem.Btn1TextMesh.text = "Accept";
				scrollItem.Btn1FrameSprite.SetSprite ("sliceSpriteButtonGreen");
				scrollItem.DetailsBg.dimensions = new Vector2 (340f, scrollItem.DetailsBg.dimensions.y);

				scrollItem.Btn2.gameObject.SetActive (true);
				scrollItem.Btn2TextMesh.text = "Reject";
				scrollItem.Btn2FrameSprite.SetSprite ("sliceSpriteButtonRed");
				scrollItem.Btn2TextMesh.transform.localPosition = new Vector3 (0f, 0f, -11f);
				scrollItem.SendFriendOrbSpriteGO.gameObject.SetActive (false);
				// Restores full alpha, since this pooled row may last have shown a dimmed Send
				// button.
				SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively (scrollItem.Btn2.gameObject, 0f, 1f, null, 0f, true);
			} else {
				scrollItem.Btn1.gameObject.SetActive (true);
				scrollItem.Btn1TextMesh.text = "Cancel";
				scrollItem.Btn1FrameSprite.SetSprite ("sliceSpriteButtonRed");

				scrollItem.Btn2.gameObject.SetActive (false);
				scrollItem.DetailsBg.dimensions = new Vector2 (340f, scrollItem.DetailsBg.dimensions.y);
			}
		} else {
			scrollItemBase.gameObject.SetActive (false);
		}

	}

	private void HandleOnUpdateScrollItem_SelectFriendForBattle (int rowIdx, SolvaraMonoBehaviour scrollItemBase) {
		if (rowIdx == 0) {
			// Active friends plus strangers matches the count SortViewingList builds. In the
			// scripted stage case the list holds one entry, and the check below hides the
			// remaining rows.
			_quickScrollArea.SetContentLength (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Strangers.Count);
		}

		if (rowIdx < _sortedAllyList.Count) {
			FriendData friendData = _sortedAllyList [rowIdx];
			FriendListPanelScrollItem scrollItem = scrollItemBase as FriendListPanelScrollItem;
			scrollItem.gameObject.SetActive (true);
			scrollItem.AssociatedFriendData = friendData;

			UpdateScollItemBasicComponents (scrollItem, friendData);
			
			// Active friends and the scripted entry (negative LastLoginTime) are subject to the
			// rest timer and the friend orb bonus. Everyone else is shown as a stranger with the
			// stranger bonus.
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Contains (friendData) || friendData.LastLoginTime < 0) {
				// Rest ends BringFriendToBattleInterval seconds after LastUsedTime. For example,
				// 5430 seconds left gives hoursLeft 1 and minLeft (5430 − 3600) / 60 = 30, shown
				// as "1 Hr 30 Mins Left". A resting ally gets no Select button.
				int secondsLeftFromResting = friendData.LastUsedTime + GameGlobals.BringFriendToBattleInterval - SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
				if (secondsLeftFromResting > 0) {
					int hoursLeft = secondsLeftFromResting / 3600;
					int minLeft = (secondsLeftFromResting - hoursLeft * 3600) / 60;
					scrollItem.DetailsTextMesh.text = "Resting:\n" + hoursLeft + " Hr " + minLeft + (minLeft > 1 ? " Mins" : " Min") + " Left";
					scrollItem.DetailsTextMesh.color = _grey;
					scrollItem.Btn1.gameObject.SetActive (false);
				} else {
					scrollItem.DetailsTextMesh.text = "Friend:\nOrbs +" + GameGlobals.BattleWithFriendOrbGained;
					scrollItem.DetailsTextMesh.color = SolvaraColor.Grass1;
					scrollItem.Btn1.gameObject.SetActive (true);
					scrollItem.Btn1TextMesh.text = "Select";
					scrollItem.Btn1FrameSprite.SetSprite ("sliceSpriteButtonGreen");
				}
			} else {
				scrollItem.DetailsTextMesh.text = "Stranger:\nOrbs +" + GameGlobals.BattleWithStrangerOrbGained;
				scrollItem.DetailsTextMesh.color = Color.white;
				scrollItem.Btn1.gameObject.SetActive (true);
				scrollItem.Btn1TextMesh.text = "Select";
				scrollItem.Btn1FrameSprite.SetSprite ("sliceSpriteButtonGreen");
			}

			scrollItem.Btn2.gameObject.SetActive (false);
			scrollItem.DetailsBg.dimensions = new Vector2 (480f, scrollItem.DetailsBg.dimensions.y);

		} else {
			scrollItemBase.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Tapping the row body opens the detail panel for that row's entry, whatever the mode.
	/// </summary>
	private void HandleScrollItemMainBtnClick (FriendListPanelScrollItem scrollItem) {
		SolvaraMonoSingletonPanel<FriendDetailPanel>.Instance.FriendDataToDisplay = scrollItem.AssociatedFriendData;
		SolvaraMonoSingletonPanel<FriendDetailPanel>.Instance.AnimateIn ();
	}

	private void HandleScrollItemBtn1Click (FriendListPanelScrollItem scrollItem) {
		if (Mode == DisplayTypeEnum.FriendsView) {
			_userToUnFriend = scrollItem.AssociatedFriendData;
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn ();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel ("Social", "This player will be permanently removed from your friends list! Proceed?", "Ok", "Cancel", true, true);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleUnfriendDialogOkBtnClick;
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleUnfriendDialogCancelBtnClick;
		} else if (Mode == DisplayTypeEnum.Requests) {
			// Btn1 accepts an incoming request, or for an outgoing request it removes the
			// relation, which is how Cancel works.
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Contains (scrollItem.AssociatedFriendData)) {
				SolvaraMonoSingleton<UserDataService>.Instance.AcceptFriendRequest (scrollItem.AssociatedFriendData);
			} else {
				SolvaraMonoSingleton<UserDataService>.Instance.RemoveFriendRelation (scrollItem.AssociatedFriendData);
			}

			if(FriendDatasToDisplay != null) {
				_quickScrollArea.SetContentLength (FriendDatasToDisplay.Count);
			}
		} else if (Mode == DisplayTypeEnum.SelectFriendForBattle) {
			// The chosen ally is handed to the pre-battle panel, and the loop below decides the
			// stranger flag before that panel is shown.
			SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.FriendToBring = scrollItem.AssociatedFriendData;
			// The ally is flagged a stranger unless it has a negative LastLoginTime or matches an
			// active friend by MongoId.
			SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.IsFriendToBringStranger = scrollItem.AssociatedFriendData.LastLoginTime >= 0;
			for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count; i++) {
				if (scrollItem.AssociatedFriendData.LastLoginTime < 0 || SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active [i].MongoId.Equals (scrollItem.AssociatedFriendData.MongoId, System.StringComparison.Ordinal)) {
					SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.IsFriendToBringStranger = false;
					break;
				}
			}

			SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.AnimateIn ();
		}
		
	}

	private void HandleSkipSelectAllyOnClick () {
		// Skipping sends the player on with no ally, and the stranger flag is set to true.
		SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.FriendToBring = null;
		SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.IsFriendToBringStranger = true;
		SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.AnimateIn ();
	}

	private void HandleScrollItemBtn2Click (FriendListPanelScrollItem scrollItem) {
		if (Mode == DisplayTypeEnum.Requests) {
			SolvaraMonoSingleton<UserDataService>.Instance.RemoveFriendRelation (scrollItem.AssociatedFriendData);
		} else if (Mode == DisplayTypeEnum.FriendsView) {
			FriendData friendData = scrollItem.AssociatedFriendData;

			// Uses the same day-number check as the row display, so the button's dim state and the
			// once-a-day rule agree.
			int friendDeviceTimestamp = friendData.LastOrbSendTime / 86400;
			int todayDeviceTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp / 86400;
			if (friendDeviceTimestamp < todayDeviceTimestamp) {
				SolvaraMonoSingleton<UserDataService>.Instance.SendFriendOrb (friendData);
				// Dims the button right away, without waiting for the send to complete.
				SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively (scrollItem.Btn2.gameObject, 0f, .5f, null, 0f, true);

				// A copy of the template is spawned in front of the button (z moved by −21) as a
				// floating reward label.
				Vector3 pos = scrollItem.Btn2.transform.position;
				pos.z += -21f;
				GameObject go = Instantiate (_sendFriendReceiveOrbsTemplate, pos, Quaternion.identity) as GameObject;
				go.SetActive (true);
				// The label shows "+15" inside the orb summon event window, where the start is
				// exclusive and the end inclusive, and "+5" otherwise.
				if (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > SolvaraMonoSingleton<PersistentDataController>.Instance.User.OrbSummonEventStartTimestamp && SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.OrbSummonEventEndTimestamp) {
					go.GetComponentInChildren <TextMeshPro> ().text = "+15";
				} else {
					go.GetComponentInChildren <TextMeshPro> ().text = "+5";
				}
				// The label rises 30 units over 1 second while fading out, and the move tween's
				// completion handler destroys it.
				Tween tween = Go.to (go.transform, 1f, new TweenConfig ().localPosition (new Vector3 (0f, 30f, 0f), true).setEaseType (EaseType.QuadOut));
				SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively (go, 1f, 1f, 0f, null, 0f, true, EaseType.ExpoIn);
				tween.setOnCompleteHandler((a) => {
					Destroy(go);
				});
			} else {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn ();
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel ("Friends", "You can only send orbs the same friend once a day.", "Ok", null, true, false);
			}
		}
	}

	private void UpdateScollItemBasicComponents (FriendListPanelScrollItem scrollItem, FriendData friendData) {
		// Without a leader unit, the icon is set to the "blank" sprite from the collection for
		// unit 1, and the unit level text is cleared.
		if (friendData.LeaderUnit != null) {
			tk2dSpriteCollectionData collection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit (friendData.LeaderUnit.UnitNum);
			scrollItem.UnitIcon.SetSprite (collection, friendData.LeaderUnit.UnitNum.ToString ());
			UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData (friendData.LeaderUnit.UnitNum);
			// The leader's level comes from its exp, using that unit's exp curve and level cap
			// from local game data.
			scrollItem.UnitLvTextMesh.text = "Lv " + friendData.LeaderUnit.CalculateCurLvl (unitData.ExpCurve, unitData.MaxLvl);
		} else {
			tk2dSpriteCollectionData collection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit (1);
			scrollItem.UnitIcon.SetSprite (collection, "blank");
			scrollItem.UnitLvTextMesh.text = string.Empty;
		}

		scrollItem.NameTextMesh.text = friendData.Name;
		scrollItem.LvTextMesh.text = "Lv " + friendData.CalculateCurLvl ();
	}

	private void HandleUnfriendDialogOkBtnClick () {
		// Both dialog handlers unsubscribe both handlers, so whichever button is pressed, the next
		// Unfriend click starts with a clean set of subscriptions.
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleUnfriendDialogOkBtnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleUnfriendDialogCancelBtnClick;
		SolvaraMonoSingleton<UserDataService>.Instance.RemoveFriendRelation (_userToUnFriend);
		_userToUnFriend = null;
	}

	private void HandleUnfriendDialogCancelBtnClick () {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleUnfriendDialogOkBtnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleUnfriendDialogCancelBtnClick;
		_userToUnFriend = null;
	}

	//PointerSprite should be a child of the scrollItem.
	public void QuestTutorialSetup (float zPos, tk2dSprite pointerSprite) {
		// Checks only the first three pooled rows. The first one showing Btn1 is moved to zPos and
		// the pointer is parented to it, so the pointer follows that row.
		for (int i = 0; i < 3; i++) {
			FriendListPanelScrollItem scrollItem = _quickScrollArea.ScrollListItemInstances [i] as FriendListPanelScrollItem;
			if (scrollItem.Btn1.gameObject.activeSelf) {
				scrollItem.transform.position = new Vector3 (scrollItem.transform.position.x, scrollItem.transform.position.y, zPos);
				pointerSprite.transform.parent = scrollItem.transform;
				break;
			}
		}

		// Turning off the scroll area's background UI item, which tk2d uses for drag input, keeps
		// the list from being dragged during the tutorial.
		_quickScrollArea.ScrollableArea.backgroundUIItem.enabled = false;
	}

	private void HandleOnSendFriendOrbComplete (FriendData friend, bool success, UserDataService.SendFriendOrbReturnData returnData) {
		// Nothing is done on success. A failed send redraws the friends rows, so each Send
		// button's dim state is taken again from the stored LastOrbSendTime.
		if (success) {
			return;
		}

		if (Mode == DisplayTypeEnum.FriendsView) {
			_quickScrollArea.RefreshContent (true);
		}
	}

	private void SortViewingList () {
		_sortedAllyList.Clear ();
		_sortedAllyList.Capacity = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Strangers.Count;
		_sortedAllyList.AddRange (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active);
		_sortedAllyList.AddRange (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Strangers);
		// Allies not resting sort ahead of resting ones, since false compares below true. Ties are
		// ordered by the leader's exp, highest first, so every entry needs a LeaderUnit here.
		_sortedAllyList.Sort ((x, y) => {
			bool xBroughtToBattleRecently = x.LastUsedTime + GameGlobals.BringFriendToBattleInterval - SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > 0;
			bool yBroughtToBattleRecently = y.LastUsedTime + GameGlobals.BringFriendToBattleInterval - SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > 0;
			int comparison = xBroughtToBattleRecently.CompareTo (yBroughtToBattleRecently);
			if (comparison  != 0) {
				return comparison;
			}

			return y.LeaderUnit.Exp.CompareTo (x.LeaderUnit.Exp);
		});
	}
}
