/*
 * Shows the mailbox held by MailService in a recycled scroll list and lets the player claim each
 * mail or accept all eligible mail at once. The first AnimateIn does one-time wiring of service
 * events, row buttons and the scroll callback. Every AnimateIn then refreshes the list and may ask
 * the service for fresh data. Rows are drawn by HandleScrollAreaRequestUpdate straight from
 * MailService.MailList, so that list's sorted order is the order on screen. Claim results return
 * through HandleOnMailAcceptComplete, which sends summon rewards to the summon animation and shows
 * the rest in the reward panel.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MailPanel : NonStackablePanel<MailPanel> 
{
	[SerializeField] private tk2dSpriteCollectionData _unitIconCollection;
	[SerializeField] private tk2dSpriteCollectionData _guiCollection;
	[SerializeField] private tk2dUIItem _btnAcceptAll;
	[SerializeField] private tk2dUIQuickScrollableArea _quickScroll;
	[SerializeField] private GameObject _noMailNotificationGO;
	[SerializeField] private tk2dSlicedSprite _backgroundFrame;
	[SerializeField] private Transform _btmMaskTransform;
	
	/// <summary>
	/// Guards the one-time wiring in AnimateIn. Without it, each reopening would add the handlers
	/// again, and one click would call AcceptMail several times.
	/// </summary>
	private bool _isInitialised = false;

	public PanelBase BackPanel { get; set; }
	
	public override void AnimateIn (float offset = 0) 
	{
		base.AnimateIn(offset);
		
		if (!_isInitialised)
		{
			_isInitialised = true;
			
			_backBtn.OnClick += HandleBackBtnOnClick;
			
			_quickScroll.Initialise();

			
			SolvaraMonoSingleton<MailService>.Instance.OnMailboxChangeComplete += HandleOnMailboxChangeComplete;
			SolvaraMonoSingleton<MailService>.Instance.OnMailAcceptComplete += HandleOnMailAcceptComplete;
			// Sorts by higher SortPriority first and breaks ties with the larger MongoId first.
			// For example, priorities 2 and 5 put the 5 on top. HandleOnMailboxChangeComplete
			// repeats the same comparison after every mailbox change.
			SolvaraMonoSingleton<MailService>.Instance.MailList.Sort((x, y) => 
		    {
			    var sortValue = y.SortPriority.CompareTo(x.SortPriority);
			    if (sortValue != 0)
				    return sortValue;
			    else
				    return y.MongoId.CompareTo(x.MongoId);
			});

			for (int i = 0; i < _quickScroll.ScrollListItemInstances.Length; i++)
			{
				// scrollItem is declared inside the loop body, so each lambda captures its own
				// row. Rows are recycled, so the click acts on whatever mail is currently in the
				// row's AttachedMail.
				var scrollItem = _quickScroll.ScrollListItemInstances[i] as MailListScrollItem;
				
				scrollItem.ReceiveMailBtn.OnClick += () => 
				{
					HandleMailListScrollItemReceiveMailBtnClicked(scrollItem);
				};
			}

			// UI Revamp for iPhone X and other really long phones.
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				// For example, a ratio of about 2.17 passes the 1.75 test. The bottom mask then
				// moves down 215 units, and the frame and visible scroll length grow by the same
				// 215 so they stay aligned. This sits inside the init guard, so the shift is
				// applied once and never accumulates.
				Vector3 newPos = _btmMaskTransform.localPosition;
				newPos.y -= 215f;
				_btmMaskTransform.localPosition = newPos;

				newPos = _backgroundFrame.dimensions;
				newPos.y += 215f;
				_backgroundFrame.dimensions = newPos;

				_quickScroll.ScrollableArea.VisibleAreaLength += 215;
			}
			
			_btnAcceptAll.OnClick += HandleAcceptAllMailBtnOnClick;
			_quickScroll.OnUpdateScrollItem += HandleScrollAreaRequestUpdate;
		}
		
		// Shows the cached list immediately. When the service later raises
		// OnMailboxChangeComplete, the change handler re-sorts the list and resizes the scroll
		// area.
		_quickScroll.RefreshContent(true);
		
		// Mail is fetched only for users with a positive FenroRiaId, or in the China region;
		// otherwise the list shown is whatever the service already holds.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.FenroRiaId > 0 || GameGlobals.Region == ReleaseRegion.China)
		{
			SolvaraMonoSingleton<MailService>.Instance.RequestMailData();
		}
		
	}
	
	/// <summary>
	/// On failure, shows an error dialog. On success, splits the rewards and then always refreshes
	/// the list, whatever the outcome.
	/// </summary>
	private void HandleOnMailAcceptComplete (bool success, List<RewardData> rewards)
	{
		if (!success)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Network error", "Fail to claim one of the mails. Please try again.", "Ok", null, true, false);
		}
		else
		{
			var summonedUnits = new List<UserUnitData>();
			// Walks the list backwards so RemoveAt(i) never shifts an entry that has not been
			// visited yet. Each summon reward expands into Qty units built from Params[0] (unit
			// number) and Params[1] (attribute); a Qty of 3 adds three units. The entry is then
			// removed from the caller's list.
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
				// Makes the back button of the unit description panel return to this panel after
				// the summon flow.
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = this;
				
				for (int i = 0; i < summonedUnits.Count; i++)
				{
					var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(summonedUnits[i].UnitNum);
					// Only units whose local data has IsToastWhenSummon above zero are broadcast
					// to chat.
					if (unitData.IsToastWhenSummon > 0)
						SolvaraMonoSingleton<ChatService>.Instance.UnitBroadcast(summonedUnits[i], UserUnitChatBroadcastType.Summon);
				}
			}

			if (rewards.Count > 0)
			{
				SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.Rewards = rewards.ToArray();
				SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.AnimateIn(0);
				// Mail data is requested again only when non-summon rewards remain. A claim that
				// yields only summons skips this request.
				SolvaraMonoSingleton<MailService>.Instance.RequestMailData();
			}
		}
		_quickScroll.RefreshContent(true);
	}

	/// <summary>
	/// Returns without calling the service if the mailbox is empty. It also returns if no mail
	/// qualifies after filtering.
	/// </summary>
	private void HandleAcceptAllMailBtnOnClick()
	{
		if(SolvaraMonoSingleton<MailService>.Instance.MailList.Count <= 0)
		{
			return;
		}
		
		List<MailData> tempActualNonSummonRewards = new List<MailData>(SolvaraMonoSingleton<MailService>.Instance.MailList.Count);
		
		for (int i = 0; i < SolvaraMonoSingleton<MailService>.Instance.MailList.Count; i++)
		{
			// Skips mails with no reward and mails whose reward is Unit, PremiumSummon,
			// RarePremiumSummon or Stamina; those can only be claimed through their own row. For
			// example, a mailbox holding a Stamina mail and a Shard mail sends only the Shard
			// mail.
			if (SolvaraMonoSingleton<MailService>.Instance.MailList[i].Reward != null && SolvaraMonoSingleton<MailService>.Instance.MailList[i].Reward.Type != RewardData.RewardTypeEnum.Unit &&
			    SolvaraMonoSingleton<MailService>.Instance.MailList[i].Reward.Type != RewardData.RewardTypeEnum.PremiumSummon &&
			    SolvaraMonoSingleton<MailService>.Instance.MailList[i].Reward.Type != RewardData.RewardTypeEnum.RarePremiumSummon &&
			    SolvaraMonoSingleton<MailService>.Instance.MailList[i].Reward.Type != RewardData.RewardTypeEnum.Stamina)
			{
				tempActualNonSummonRewards.Add(SolvaraMonoSingleton<MailService>.Instance.MailList[i]);
			}
		}
		if (tempActualNonSummonRewards.Count <= 0) {
			return;
		}
		
		SolvaraMonoSingleton<MailService>.Instance.AcceptMail(tempActualNonSummonRewards.ToArray());
		
	}
	
	protected override void OnDestroy () 
	{
		// Unsubscribes only when Reference is non-null, so Instance is not touched once no service
		// exists.
		if (SolvaraMonoSingleton<MailService>.Reference != null)
		{
			SolvaraMonoSingleton<MailService>.Instance.OnMailboxChangeComplete -= HandleOnMailboxChangeComplete;
			SolvaraMonoSingleton<MailService>.Instance.OnMailAcceptComplete -= HandleOnMailAcceptComplete;

		}
		base.OnDestroy ();
	}
	
	void HandleOnMailboxChangeComplete (bool success, List<RewardData> rewards)
	{
		// Ignores mailbox changes while the panel is hidden. The next AnimateIn refreshes the list
		// instead.
		if (!_isShowing)
			return;
		
		SolvaraMonoSingleton<MailService>.Instance.MailList.Sort((x, y) => 
		{
			var sortValue = y.SortPriority.CompareTo(x.SortPriority);
			if (sortValue != 0)
				return sortValue;
			else
				return y.MongoId.CompareTo(x.MongoId);
		});

		_quickScroll.SetContentLength(SolvaraMonoSingleton<MailService>.Instance.MailList.Count);
		_quickScroll.RefreshContent(true);
	}
	
	private void HandleBackBtnOnClick ()
	{
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
	}
	
	/// <summary>
	/// Called by the scroll area once per visible row index. Redrawing row 0 also toggles the
	/// empty-mailbox notice and resets the content length to the current mail count. Rows at or
	/// beyond that count are hidden.
	/// </summary>
	private void HandleScrollAreaRequestUpdate (int idx, SolvaraMonoBehaviour scrollItemBase)
	{
		
		var mailList = SolvaraMonoSingleton<MailService>.Instance.MailList;
		
		if (idx == 0)
		{
			if (mailList.Count <= 0)
			{
				_noMailNotificationGO.gameObject.SetActive(true);
			}
			else
			{
				_noMailNotificationGO.gameObject.SetActive(false);
                _quickScroll.SetContentLength(mailList.Count);
			}
		}
		
		if (idx >= mailList.Count)
		{
			scrollItemBase.gameObject.SetActive(false);
			return;
		}
		
		var scrollItem = scrollItemBase as MailListScrollItem;
		scrollItem.gameObject.SetActive(true);
		
		scrollItem.MailTitle.text = mailList[idx].Title;
		scrollItem.MailDescription.text = mailList[idx].Body;
		
		// Mail lasts 1209600 seconds (14 days) from Timestamp. A positive ExpiryTime can only
		// shorten that. For example, with Timestamp 1000 and ExpiryTime 500000, min(1210600,
		// 500000) gives 500000.
		var expiryTime = mailList[idx].Timestamp + 1209600;
		if (mailList[idx].ExpiryTime > 0)
		{
			expiryTime = Mathf.Min(mailList[idx].Timestamp + 1209600, mailList[idx].ExpiryTime);
		}
		
		// Measured against the server clock. The result is not clamped, so an expired mail passes
		// a negative number to SecondsToString.
		var remainingTimeLiveInSecs = expiryTime - SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
		scrollItem.ExpiryTextMesh.text = "Expires in " + Utility.SecondsToString(remainingTimeLiveInSecs, true);
		
		if (mailList[idx].Reward != null)
		{
			// The quantity label appears only for amounts above 1.
			scrollItem.QtyTextMesh.text = mailList[idx].Reward.Qty > 1 ? mailList[idx].Reward.Qty.ToString() : string.Empty;
			scrollItem.Icon.gameObject.SetActive(true);

			// Unit and Shard icons come from the per-unit collection, with the unit number as the
			// sprite name. All other reward types use ItemIcon from _guiCollection.
			if (mailList[idx].Reward.Type == RewardData.RewardTypeEnum.Unit || mailList[idx].Reward.Type == RewardData.RewardTypeEnum.Shard)
			{
				var iconCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(mailList[idx].Reward.Params[0]);
				scrollItem.Icon.SetSprite(iconCollection, mailList[idx].Reward.Params[0].ToString());
			}
			else
			{
				scrollItem.Icon.SetSprite(_guiCollection, mailList[idx].Reward.ItemIcon);
			}
			
			var iconOverlay = mailList[idx].Reward.IconOverlay;
			if (iconOverlay == null)
			{
				scrollItem.IconOverlay.gameObject.SetActive(false);
			}
			else
			{
				scrollItem.IconOverlay.gameObject.SetActive(true);
				scrollItem.IconOverlay.SetSprite(iconOverlay);
			}
			// Rows with a reward read "Accept" and get a description width of 481, leaving space
			// for the icon. Rows without a reward read "Delete" and get a width of 615.
			scrollItem.ClaimMailTextMesh.text = "Accept";
			scrollItem.SetDescriptionWidth(481);
		}
		else
		{
			scrollItem.QtyTextMesh.text = string.Empty;
			scrollItem.Icon.gameObject.SetActive(false);
			
			scrollItem.ClaimMailTextMesh.text = "Delete";
			scrollItem.SetDescriptionWidth(615);
		}
		// Set last, because the row's click handler reads this value when the button is pressed.
		scrollItem.AttachedMail = mailList[idx];
	}
	
	private void HandleMailListScrollItemReceiveMailBtnClicked (MailListScrollItem scrollItem) 
	{

		// Sends the single mail whether or not it has a reward. The outcome arrives later through
		// HandleOnMailAcceptComplete.
		SolvaraMonoSingleton<MailService>.Instance.AcceptMail(new MailData[] {scrollItem.AttachedMail});
		
		_quickScroll.RefreshContent(true);
	}
}
