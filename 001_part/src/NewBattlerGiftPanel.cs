/*
 * Shows a seven-day gift track for new players and claims the current day's gift when opened.
 * AnimateIn fills the seven icons, quantities and claimed markers on its first call only, then
 * calls AutoClaimGift on every opening; a claim goes through UserDataService and animates the
 * newly claimed item in its callback.
 */
using UnityEngine;

public class NewBattlerGiftPanel : NonStackablePanel<NewBattlerGiftPanel> {
	#region unity inspector variables
	#pragma warning disable 0649
	[SerializeField] CalendarItem[] _giftItems;
	[SerializeField] RewardData[] _rewardData;
	#pragma warning restore 0649
	#endregion
	#region util methods
	bool _isInitialised = false;
	public override void AnimateIn(float offset = 0) {
		base.AnimateIn(offset);

		if(!_isInitialised) {
			_isInitialised = true;

			// With 7 or more gifts collected the panel animates itself out.
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfNewBattlerGiftsCollected >= 7) {
				AnimateOut();
			}

			_backBtn.OnClick += HandleBackBtnOnClick;

			// Both inspector arrays need at least 7 entries. Unit rewards take their icon
			// collection and sprite name from Params[0]; items below NumOfNewBattlerGiftsCollected
			// get their overlay and claimed label, e.g. 3 collected marks items 0 to 2.
			for(var i=0; i<7; i++) {
				if(_rewardData[i].Type != RewardData.RewardTypeEnum.Unit) {
					_giftItems[i].IconSprite.SetSprite(_rewardData[i].ItemIcon);
				}
				else {
					var iconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(_rewardData[i].Params[0]);
					_giftItems[i].IconSprite.SetSprite(iconSpriteCollection, _rewardData[i].Params[0].ToString());
				}
				_giftItems[i].QtyTextMesh.text = _rewardData[i].Qty.ToString();

				if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfNewBattlerGiftsCollected > i) {
					_giftItems[i].Overlay.gameObject.SetActive(true);
					_giftItems[i].ClaimedTextMesh.gameObject.SetActive(true);
				}
				else {
					_giftItems[i].Overlay.gameObject.SetActive(false);
					_giftItems[i].ClaimedTextMesh.gameObject.SetActive(false);
				}
			}
		}

		AutoClaimGift();
	}

	void HandleBackBtnOnClick() {
		// In MainMenuScene, closing goes through the bottom bar's home button instead of
		// AnimateOut.
		if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("MainMenuScene", System.StringComparison.OrdinalIgnoreCase)) {
			SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
		}
		else {
			AnimateOut();
		}
	}

	void AutoClaimGift() {
		var serverTime = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
		// Claims only under 7 collections and when the server's day number is past that of the
		// last collection, so at most once per day.
		if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfNewBattlerGiftsCollected < 7 && Utility.UnixTimeToDay(serverTime) > Utility.UnixTimeToDay(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.LastGiftCollectionTimestamp)) {
			SolvaraMonoSingleton<UserDataService>.Instance.CollectNewBattlerGift(serverTime, delegate {
				// Index count - 1 is the newest claim once the count has been raised; its label
				// pops to scale 60, then settles at 31.5.
				var item = _giftItems[SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfNewBattlerGiftsCollected - 1];
				SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(item.Overlay.gameObject, 1.5f, 0, 0.4f);
				item.Overlay.gameObject.SetActive(true);
				Go.to(item.ClaimedTextMesh, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProScaleTweenProperty(60f, false)).setDelay(0.5f).setEaseType(EaseType.QuadIn).onComplete(delegate(AbstractTween a) {
					Go.to(item.ClaimedTextMesh, 0.7f, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProScaleTweenProperty(31.5f, false)).setDelay(0.3f).setEaseType(EaseType.QuadIn));
				}).onStart(delegate(AbstractTween a) {
					SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(item.ClaimedTextMesh.gameObject, 0.3f, 0, 1f);
					item.ClaimedTextMesh.gameObject.SetActive(true);
				}));
			});
		}
	}
	#endregion
}
