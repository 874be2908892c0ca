/*
 * Shows the player's daily, lifetime and event missions in one recycled scroll list and claims
 * rewards for finished missions. _curMissionListType selects which list is shown. The first
 * AnimateIn wires handlers, hides the Event tab when there are no event missions (otherwise it
 * starts a looping star tween), fills the unclaimed badges, selects Daily and records the view
 * time. Redrawing row 0 sorts the current tab's list in place on the user data and sets the scroll
 * length; later rows read that sorted order. Claims go through MissionService, whose
 * OnMissionListUpdateComplete event recounts badges and shows summon or reward panels. View-ad
 * missions go through MissionAdService first.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MissionPanel : NonStackablePanel<MissionPanel> 
{
	/// <summary>
	/// The tab value decides which user mission list the rows read and which MissionService claim
	/// method a click calls.
	/// </summary>
	public enum MissionListDisplay
	{
		Daily,
		Lifetime,
		Event,
	}

	[SerializeField] private tk2dSpriteCollectionData _unitIconCollection;
	[SerializeField] private tk2dSpriteCollectionData _guiCollection;
	[SerializeField] private tk2dUIItem _btnDailyMission;
	[SerializeField] private tk2dSlicedSprite _btnDailyMissionFrame;
	[SerializeField] private tk2dUIItem _btnLifetimeMission;
	[SerializeField] private tk2dSlicedSprite _btnLifetimeMissionFrame;
	[SerializeField] private tk2dUIItem _btnEventMission;
	[SerializeField] private tk2dSlicedSprite _btnEventMissionFrame;
	[SerializeField] private tk2dSprite _eventStarSprite;
	[SerializeField] private tk2dUIQuickScrollableArea _quickScroll;
	[SerializeField] private GameObject _dailyMissionUnclaimedGO;
	[SerializeField] private TMPro.TextMeshPro _dailyMissionUnclaimedText;
	[SerializeField] private GameObject _lifetimeMissionUnclaimedGO;
	[SerializeField] private TMPro.TextMeshPro _lifetimeMissionUnclaimedText;
	[SerializeField] private GameObject _eventMissionUnclaimedGO;
	[SerializeField] private TMPro.TextMeshPro _eventMissionUnclaimedText;
	[SerializeField] private tk2dSlicedSprite _backgroundFrame;
	[SerializeField] private Transform _btmMaskTransform;

	private bool _isInitialised = false;
	/// <summary>
	/// Starts as Daily, the enum's first member, before the first AnimateIn also selects Daily
	/// explicitly.
	/// </summary>
	private MissionListDisplay _curMissionListType;
	/// <summary>
	/// Holds the looping star tween, which exists only if event missions were present at first
	/// open. AnimateOut finishes it, destroys it and clears this field.
	/// </summary>
	private Tween _animateStarTween;
	/// <summary>
	/// The ad-completion callback reads this field rather than the row, so recycling the row while
	/// the ad plays does not change which mission gets claimed.
	/// </summary>
	private MissionData _adMission;

	public PanelBase BackPanel { get; set; }
	public tk2dUIItem AchievementBtn { get { return _btnLifetimeMission; } }
	public MissionListDisplay MissionListType { get { return _curMissionListType; }}
	public tk2dUIQuickScrollableArea QuickScrollableArea { get { return _quickScroll; } }
	
	public override void AnimateIn (float offset = 0) 
	{
		base.AnimateIn(offset);
		
		if (!_isInitialised)
		{
			_isInitialised = true;
			
			_backBtn.OnClick += HandleBackBtnOnClick;
			// Must run before ScrollListItemInstances is read below, because the loop wires a
			// button on each instance.
			_quickScroll.Initialise();
			
			SolvaraMonoSingleton<MissionService>.Instance.OnMissionListUpdateComplete += HandleOnMissionChangeComplete;

			for (int i = 0; i < _quickScroll.ScrollListItemInstances.Length; i++)
			{
				var scrollItem = _quickScroll.ScrollListItemInstances[i] as MissionPanelScrollItem;
				
				// scrollItem is declared inside the loop, so each lambda keeps its own row. The
				// row's AttachedMission decides what a click does.
				scrollItem.CollectBtn.OnClick += () => 
				{
					HandleMissionListScrollItemBtnClicked(scrollItem);
				};
			}
			
			// UI Revamp for iPhone X and other really long phones.
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				// Same tall-screen adjustment as on other panels, using 255 units here. It runs
				// once because it sits inside the init guard.
				Vector3 newPos = _btmMaskTransform.localPosition;
				newPos.y -= 255f;
				_btmMaskTransform.localPosition = newPos;

				newPos = _backgroundFrame.dimensions;
				newPos.y += 255f;
				_backgroundFrame.dimensions = newPos;

				_quickScroll.ScrollableArea.VisibleAreaLength += 255;
			}

			_btnDailyMission.OnClick += HandleDailyMissionsBtnOnClick;
			_btnLifetimeMission.OnClick += HandleLifetimeMissionsBtnOnClick;
			_btnEventMission.OnClick += HandleEventMissionsBtnOnClick;
			_quickScroll.OnUpdateScrollItem += HandleScrollAreaRequestUpdate;

			// The Event tab is hidden when EventMissions is null or empty. Otherwise the star gets
			// a punch-eased scale tween, and GoKit repeats it without end because of the iteration
			// count of -1.
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions == null || SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Count <= 0) 
			{
				_btnEventMission.gameObject.SetActive(false);
			}
			else
			{
				_animateStarTween = Go.to(_eventStarSprite, 1f,
					new TweenConfig()
						.addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(
							new Vector3(1, 1, 1), false))
						.setEaseType(EaseType.Punch)
						.setIterations(-1));
			}

			// These steps sit inside the init guard. Daily is forced and the view timestamp is
			// stored only on the first open; later openings keep the last chosen tab.
			UpdateMissionCount();
			HandleDailyMissionsBtnOnClick();
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.MissionPanelLastViewTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
		}
		
		_quickScroll.RefreshContent(true);
	}

	/// <summary>
	/// Completes and destroys the star tween before the base animation runs, so it does not keep
	/// running while the panel is gone.
	/// </summary>
	public override void AnimateOut (bool setInactiveAfterAnimateOut) 
	{
		if (_animateStarTween != null)
		{
			_animateStarTween.complete();
			_animateStarTween.destroy();
			_animateStarTween = null;
		}

		base.AnimateOut (setInactiveAfterAnimateOut);
	}
	
	/// <summary>
	/// Each tab handler sets the list type, jumps to the top without raising scroll events, and
	/// refreshes so row 0 re-sorts the new list. It then marks its own button green and the other
	/// two orange.
	/// </summary>
	private void HandleDailyMissionsBtnOnClick ()
	{
		_curMissionListType = MissionListDisplay.Daily;
		_quickScroll.ScrollableArea.SetScrollPercentWithoutEvent(0);
		_quickScroll.RefreshContent(true);
		
		_btnDailyMissionFrame.SetSprite("sliceSpriteButtonGreen");
		_btnLifetimeMissionFrame.SetSprite("sliceSpriteButtonOrange");
		_btnEventMissionFrame.SetSprite("sliceSpriteButtonOrange");
	}
	
	private void HandleLifetimeMissionsBtnOnClick ()
	{
		_curMissionListType = MissionListDisplay.Lifetime;
		_quickScroll.ScrollableArea.SetScrollPercentWithoutEvent(0);
		_quickScroll.RefreshContent(true);
		
		_btnDailyMissionFrame.SetSprite("sliceSpriteButtonOrange");
		_btnLifetimeMissionFrame.SetSprite("sliceSpriteButtonGreen");
		_btnEventMissionFrame.SetSprite("sliceSpriteButtonOrange");
	}

	private void HandleEventMissionsBtnOnClick ()
	{
		_curMissionListType = MissionListDisplay.Event;
		_quickScroll.ScrollableArea.SetScrollPercentWithoutEvent(0);
		_quickScroll.RefreshContent(true);

		_btnDailyMissionFrame.SetSprite("sliceSpriteButtonOrange");
		_btnLifetimeMissionFrame.SetSprite("sliceSpriteButtonOrange");
		_btnEventMissionFrame.SetSprite("sliceSpriteButtonGreen");
	}

	protected override void OnDestroy () 
	{
		if (SolvaraMonoSingleton<MissionService>.Reference != null)
		{
			SolvaraMonoSingleton<MissionService>.Instance.OnMissionListUpdateComplete -= HandleOnMissionChangeComplete;
		}
		base.OnDestroy ();
		
	}
	
	void HandleOnMissionChangeComplete (bool success, List<RewardData> rewards, string achievementString)
	{
		// Ignores updates while hidden. Otherwise the list is refreshed before the success branch,
		// so rows update even when the claim failed.
		if (!_isShowing)
			return;
		
		_quickScroll.RefreshContent(true);

		if (!success)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Network Error", "Issue encountered in claiming mission! Please try again later!", "Ok", null, true, false);
		}
		else
		{
			UpdateMissionCount();

			var summonedUnits = new List<UserUnitData>();
			// Walks backwards so RemoveAt stays safe. Each PremiumSummon or RarePremiumSummon
			// entry becomes Qty units built from Params[0] and Params[1] and is removed from the
			// list. The same split is used for mail claims.
			for (int i = rewards.Count - 1; i >= 0; i--)
			{
				if (rewards[i].Type == RewardData.RewardTypeEnum.PremiumSummon || rewards[i].Type == RewardData.RewardTypeEnum.RarePremiumSummon)
				{
					for (int j = 0; j < rewards[i].Qty; j++)
					{
						var summon = new UserUnitData();
						summon.UnitNum = rewards[i].Params[0];
						summon.AttrType = (AttributeTypeEnum) rewards[i].Params[1];
						summonedUnits.Add(summon);
					}
					rewards.RemoveAt(i);
				}
			}

			if (summonedUnits.Count > 0)
			{
				SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.SummonedUnits = summonedUnits.ToArray();
				SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.AnimateIn(0);
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = this;
				
				for (int i = 0; i < summonedUnits.Count; i++)
				{
					var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(summonedUnits[i].UnitNum);
					if (unitData.IsToastWhenSummon > 0)
						SolvaraMonoSingleton<ChatService>.Instance.UnitBroadcast(summonedUnits[i], UserUnitChatBroadcastType.Summon);
				}
			}

			if (rewards.Count > 0)
			{
				SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.Rewards = rewards.ToArray();
				SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.AnimateIn(0);
				
				//pass achievement string
				if(!string.IsNullOrEmpty(achievementString))
				{
					// Runs only when non-summon rewards remain and an achievement string came
					// back. RewardText is read after Rewards has been assigned and the panel
					// animated in.
					MelveLor.BraroLinAnalytics.achievementCompleteTracking(achievementString,SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.RewardText);
				}
			}
		}
	}
	
	private void HandleBackBtnOnClick ()
	{
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
	}
	
	/// <summary>
	/// Called per visible row index. Row 0 first sorts the active tab's list and sets the scroll
	/// length, so the other rows read a list that is already ordered.
	/// </summary>
	private void HandleScrollAreaRequestUpdate (int idx, SolvaraMonoBehaviour scrollItemBase)
	{
		if (idx == 0)
		{
			if (_curMissionListType == MissionListDisplay.Daily)
			{
				var totalDailyMissions = SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions;
				// Orders unclaimed before claimed (false sorts before true), then complete before
				// incomplete, then higher SortPriority, then higher Id. For example, an unclaimed,
				// incomplete mission still ranks above a claimed, complete one, because Claimed is
				// compared first. The list on the user data itself is reordered.
				totalDailyMissions.Sort((x, y) => 
				{
					//unclaim mission on top
					var sortValue = x.Claimed.CompareTo(y.Claimed);
					if (sortValue != 0)
						return sortValue;

					// completed mission on top
					sortValue = y.IsComplete.CompareTo(x.IsComplete);
					if (sortValue != 0)
						return sortValue;

					// sort by sort priority
					sortValue = y.SortPriority.CompareTo(x.SortPriority);
					if (sortValue != 0)
						return sortValue;

					// sort by id if all sort priority is same
					return y.Id.CompareTo(x.Id);
				});
				
				_quickScroll.SetContentLength(totalDailyMissions.Count);
			}
			else if (_curMissionListType == MissionListDisplay.Lifetime)
			{
				var totalLifetimeMissions = SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions;
				totalLifetimeMissions.Sort((x, y) => 
				{
					//unclaim mission on top
					var sortValue = x.Claimed.CompareTo(y.Claimed);
					if (sortValue != 0)
						return sortValue;
					
					// completed mission on top
					sortValue = y.IsComplete.CompareTo(x.IsComplete);
					if (sortValue != 0)
						return sortValue;
					
					// sort by sort priority
					sortValue = y.SortPriority.CompareTo(x.SortPriority);
					if (sortValue != 0)
						return sortValue;
					
					// sort by id if all sort priority is same
					return y.Id.CompareTo(x.Id);
				});
				
				_quickScroll.SetContentLength(totalLifetimeMissions.Count);
			}
			else if (_curMissionListType == MissionListDisplay.Event)
			{
				// This branch does not null-check EventMissions. It is reached through the Event
				// tab, which the first AnimateIn hides when that list is null or empty.
				var totalLifetimeMissions = SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions;
				totalLifetimeMissions.Sort((x, y) => 
				{
					//unclaim mission on top
					var sortValue = x.Claimed.CompareTo(y.Claimed);
					if (sortValue != 0)
						return sortValue;
					
					// completed mission on top
					sortValue = y.IsComplete.CompareTo(x.IsComplete);
					if (sortValue != 0)
						return sortValue;
					
					// sort by sort priority
					sortValue = y.SortPriority.CompareTo(x.SortPriority);
					if (sortValue != 0)
						return sortValue;
					
					// sort by id if all sort priority is same
					return y.Id.CompareTo(x.Id);
				});
				
				_quickScroll.SetContentLength(totalLifetimeMissions.Count);
			}
		}
		
		// The mission stays null when idx is past the active list's end, and the row is then
		// hidden.
		MissionData mission = null;
		
		if (_curMissionListType == MissionListDisplay.Daily)
		{
			var totalDailyMissions = SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions;
			
			if (idx < totalDailyMissions.Count)
			{
				mission = totalDailyMissions[idx];
			}
		}
		else if (_curMissionListType == MissionListDisplay.Lifetime)
		{
			var totaLifetimeMissions = SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions;

			if (idx < totaLifetimeMissions.Count)
			{
				mission = totaLifetimeMissions[idx];
			}
		}
		else if (_curMissionListType == MissionListDisplay.Event)
		{
			var totalEventMissions = SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions;

			if (idx < totalEventMissions.Count)
			{
				mission = totalEventMissions[idx];
			}
		}
		
		if (mission == null)
		{
			scrollItemBase.gameObject.SetActive(false);
			return;
		}
		
		var scrollItem = scrollItemBase as MissionPanelScrollItem;
		scrollItem.gameObject.SetActive(true);
		
		scrollItem.MissionTitle.text = mission.Title;
		scrollItem.MissionDescription.text = mission.Description;
		// The special-event title is shown only for missions flagged IsSpecial.
		scrollItem.SpecialEventTitleGO.SetActive(mission.IsSpecial);
		
		if (mission.Reward != null)
		{
			scrollItem.QtyTextMesh.text = mission.Reward.Qty > 1 ? mission.Reward.Qty.ToString() : string.Empty;
			scrollItem.Icon.gameObject.SetActive(true);

			// Unit and Shard rewards take their icon from the per-unit collection keyed by
			// Params[0]. All other reward types use ItemIcon from _guiCollection.
			if (mission.Reward.Type == RewardData.RewardTypeEnum.Unit || mission.Reward.Type == RewardData.RewardTypeEnum.Shard)
			{
				var iconCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(mission.Reward.Params[0]);
				scrollItem.Icon.SetSprite(iconCollection, mission.Reward.Params[0].ToString());
			}
			else
			{
				scrollItem.Icon.SetSprite(_guiCollection, mission.Reward.ItemIcon);
			}

			var iconOverlay = mission.Reward.IconOverlay;
			if (iconOverlay == null)
			{
				scrollItem.IconOverlay.gameObject.SetActive(false);
			}
			else
			{
				scrollItem.IconOverlay.gameObject.SetActive(true);
				scrollItem.IconOverlay.SetSprite(iconOverlay);
			}
		}
		else
		{
			scrollItem.QtyTextMesh.text = string.Empty;
			scrollItem.Icon.gameObject.SetActive(false);
		}
		
		// Claimed rows read "Claimed" in red with their text dimmed to 0.67. Other rows set alpha
		// 1.0, so a recycled row that last showed a claimed mission does not stay dim.
		if (mission.Claimed)
		{
			scrollItem.CollectBtnTextmesh.text = "Claimed";
			scrollItem.CollectBtnSlicedSprite.SetSprite("sliceSpriteButtonRed");
			SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(scrollItem.gameObject, 0.0f, 0.67f, null);
		}
		else if (mission.IsComplete)
		{
			scrollItem.CollectBtnTextmesh.text = "Claim";
			scrollItem.CollectBtnSlicedSprite.SetSprite("sliceSpriteButtonGreen");
			SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(scrollItem.gameObject, 0.0f, 1.0f, null);
		}
		else
		{
			scrollItem.CollectBtnTextmesh.text = "Ongoing";
			scrollItem.CollectBtnSlicedSprite.SetSprite("sliceSpriteButtonOrange");
			SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(scrollItem.gameObject, 0.0f, 1.0f, null);

			// Incomplete Subscription and ViewAd missions swap "Ongoing" for blue "Guide" or
			// "Play" labels. Clicking a Guide row does nothing here, because it is neither a
			// view-ad mission nor complete.
			if (mission.Type == MissionType.Subscription)
			{
				scrollItem.CollectBtnTextmesh.text = "Guide";
				scrollItem.CollectBtnSlicedSprite.SetSprite("sliceSpriteButtonBlue");
			}
			else if (mission.Type == MissionType.ViewAd)
			{
				scrollItem.CollectBtnTextmesh.text = "Play";
				scrollItem.CollectBtnSlicedSprite.SetSprite("sliceSpriteButtonBlue");
			}
		}
		
		scrollItem.AttachedMission = mission;
	}
	
	private void HandleMissionListScrollItemBtnClicked (MissionPanelScrollItem scrollItem) 
	{
		// Clicks on empty or already claimed rows do nothing.
		if (scrollItem.AttachedMission == null)
			return;
		
		if (scrollItem.AttachedMission.Claimed)
		{
			return;
		}

		// View-ad missions take this path whether or not they are complete, and on any tab. After
		// the ad, the mission is claimed through ClaimDailyMissionRewards, and the list refreshes
		// only if that claim succeeds.
		if (scrollItem.AttachedMission.Type == MissionType.ViewAd)
		{
			_adMission = scrollItem.AttachedMission;

			SolvaraMonoSingleton<MissionAdService>.Instance.WatchAd(() =>
			{
				if (_adMission != null)
				{
					SolvaraMonoSingleton<MissionService>.Instance.ClaimDailyMissionRewards(new MissionData[] { _adMission }, (success, rewards) =>
					{
						if (success)
						{
							_quickScroll.RefreshContent(true);
						}
					});
				}
				else
				{
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Ad Incomplete", "The ad must complete in order to earn your reward.", "Ok", null, true, false);
				}
			});
			return;
		}

		//check is complete
		if (scrollItem.AttachedMission.IsComplete)
		{
			// Complete missions are claimed with the method for the current tab. For an Event
			// mission, the cast with as yields null if the mission is not EventMissionData.
			// Incomplete missions fall through with no action.
			if (_curMissionListType == MissionListDisplay.Lifetime)
			{
				SolvaraMonoSingleton<MissionService>.Instance.ClaimLifetimeMissionRewards(new MissionData[] {scrollItem.AttachedMission});
			}
			else if (_curMissionListType == MissionListDisplay.Daily)
			{
				SolvaraMonoSingleton<MissionService>.Instance.ClaimDailyMissionRewards(new MissionData[] { scrollItem.AttachedMission }, null);
			}
			else if (_curMissionListType == MissionListDisplay.Event)
			{
				SolvaraMonoSingleton<MissionService>.Instance.ClaimEventMissionRewards(new EventMissionData[] { scrollItem.AttachedMission as EventMissionData });
			}
			return;
		}
	}

	/// <summary>
	/// Counts complete but unclaimed missions for each tab's badge, and hides a badge when its
	/// count is zero. A null EventMissions list counts as zero.
	/// </summary>
	public void UpdateMissionCount()
	{
		int dailyMissionCount = 0;
		for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions.Count; i++)
		{
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions[i].IsComplete && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions[i].Claimed)
			{
				dailyMissionCount++;
			}
		}
		_dailyMissionUnclaimedGO.SetActive(dailyMissionCount > 0);
		_dailyMissionUnclaimedText.text = dailyMissionCount.ToString();

		int lifetimeMissionCount = 0;
		for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions.Count; i++)
		{
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions[i].IsComplete && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions[i].Claimed)
			{
				lifetimeMissionCount++;
			}
		}
		_lifetimeMissionUnclaimedGO.SetActive(lifetimeMissionCount > 0);
		_lifetimeMissionUnclaimedText.text = lifetimeMissionCount.ToString(); 
		
		int eventMissionCount = 0;
		// The null check sits in the loop condition and is re-evaluated every pass, so a null list
		// simply counts as zero. The badge text is always written, even when the badge is hidden.
		for (int i = 0; SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions != null && i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Count; i++)
		{
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions[i].IsComplete && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions[i].Claimed)
			{
				eventMissionCount++;
			}
		}
		_eventMissionUnclaimedGO.SetActive(eventMissionCount > 0);
		_eventMissionUnclaimedText.text = eventMissionCount.ToString(); 
	}

}
