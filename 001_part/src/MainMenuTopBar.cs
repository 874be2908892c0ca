/*
 * Drives the main menu's top bar: player level, name, experience, stamina with a regeneration
 * countdown, currency counts, the leader unit icon, and a left-side scrolling list of sale
 * packages. Start waits for five services to report ready, wires the buttons, subscribes to
 * currency and purchase events, and then starts a loop that polls stamina every half second.
 * UpdateUI redraws the player fields, while UpdateLeftBarUI rebuilds the package list by reusing
 * rows or cloning the first one. PackageItemPromptCoroutine opens a package automatically by
 * simulating a click on its row, which reaches the shop package panel through
 * HandleClickOnScrollItem.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainMenuTopBar : SolvaraMonoSingleton<MainMenuTopBar> {
	public TMPro.TextMeshPro LevelTextMesh;
	public TMPro.TextMeshPro NameTextMesh;
	public TMPro.TextMeshPro ExpPercentTextMesh;
	public tk2dUIProgressBar ExpProgressBar;

	public TMPro.TextMeshPro StaminaTextMesh;
	public tk2dUIProgressBar StaminaProgressBar;
	public TMPro.TextMeshPro StaminaCooldownTextMesh;

	public TMPro.TextMeshPro CoinsTextMesh;

	public TMPro.TextMeshPro GemsTextMesh;

	public TMPro.TextMeshPro OrbsTextMesh;

	public tk2dUIItem NameChangeBtn;
	public tk2dUIItem LeaderUnitBtn;
	public tk2dSprite LeaderUnitIcon;

	public tk2dUIItem ShopBtn;

	public tk2dUIScrollableArea PackagesSaleScrollArea;
	public GameObject PackageArrowIndicatorGO;
	[SerializeField]
	private List<LeftBarScrollItem> _instantiatedScrollItems = new List<LeftBarScrollItem>();

	/// <summary>
	/// Starts at -1 so the first comparison in UpdateLivesCoroutine differs from any non-negative
	/// stamina and forces the first refresh of the label and notification.
	/// </summary>
	private int _displayedStaminaValue = -1;

    /// <summary>
    /// True between a scroll row's OnDown and OnRelease events; exposed through IsLeftBarActive.
    /// </summary>
    private bool _isLeftBarActive = false;

    #region unity methods
    /// <summary>
    /// Each wait polls once per frame, in this order, so nothing below reads user, clock, purchase
    /// or asset data before it is loaded.
    /// </summary>
    IEnumerator Start() {
		while(!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised) {
			yield return null;
		}
		while(!SolvaraMonoSingleton<GeneralService>.Instance.IsServerClockLoaded) {
			yield return null;
		}
		while(!SolvaraMonoSingleton<UserDataService>.Instance.IsUserDataPulled) {
			yield return null;
		}
		while(!SolvaraMonoSingleton<IAPService>.Instance.IsIAPDataPulled) {
			yield return null;
		}
		while(!SolvaraMonoSingleton<DynamicAssetsManager>.Instance.IsLoadingComplete) {
			yield return null;
		}
		
		//initialise content
		LeaderUnitBtn.OnClick += delegate {
			// Attached on every click; HandleChangeLeaderOkOnClick and
			// HandleChangeLeaderCancelOnClick each detach both handlers, so the pair lives only
			// until one of the two buttons is pressed.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Change Leader Unit", "Change the unit your friends can bring into battle?", "Yes", "No");
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleChangeLeaderOkOnClick;
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleChangeLeaderCancelOnClick;
		};

		ShopBtn.OnClick += delegate {
			SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Gems);
			SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn();
		};

		NameChangeBtn.OnClick += delegate {
			SolvaraMonoSingletonPanel<ChangeNamePanel>.Instance.AnimateIn();
		};

		//initial UI set up
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.OnCurrenciesUpdated += HandleOnCurrenciesUpdateEvent;
		// UpdateUI is the single redraw path for these fields; HandleOnCurrenciesUpdateEvent calls
		// it again on every currency change.
		UpdateUI();

        SolvaraMonoSingleton<IAPService>.Instance.OnTransactionComplete += HandleOnTransactionComplete;
        SolvaraMonoSingleton<IAPService>.Instance.OnIAPPackagesPulled += UpdateLeftBarUI;
		// Row 0 is not created by UpdateLeftBarUI, so its button events are wired here; clones get
		// the same three handlers when they are made.
		_instantiatedScrollItems[0].Btn.OnClickUIItem += HandleClickOnScrollItem;
        _instantiatedScrollItems[0].Btn.OnDown += HandleScrollItemOnDown;
		_instantiatedScrollItems[0].Btn.OnRelease += HandleScrollItemOnRelease;
		UpdateLeftBarUI();

		// The loop ends on its own once this component is destroyed, because it checks this !=
		// null.
		Job.Make(UpdateLivesCoroutine());
	}

	/// <summary>
	/// Detaches both dialog handlers, then opens the units inventory in SelectLeader mode. If that
	/// panel is already showing, it is animated out first and the mode is set and the panel
	/// reopened in a continuation 0.7 seconds later.
	/// </summary>
	void HandleChangeLeaderOkOnClick() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleChangeLeaderOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleChangeLeaderCancelOnClick;
		
		if(SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.IsShowing) {
			SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateOut(false);
			ContinuationManager.Add(0.7f, delegate {
				SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode = UnitsInventoryPanel.ModeEnum.SelectLeader;
				SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateIn();
			});
		} else {
			SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode = UnitsInventoryPanel.ModeEnum.SelectLeader;
			SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateIn();
		}
	}

	void HandleChangeLeaderCancelOnClick() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleChangeLeaderOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleChangeLeaderCancelOnClick;
	}
	
	/// <summary>
	/// Each unsubscription is guarded by that singleton's Reference; without these removals the
	/// services would keep this destroyed bar in their event invocation lists.
	/// </summary>
	protected override void OnDestroy() {
		if(SolvaraMonoSingleton<PersistentDataController>.Reference) {
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.OnCurrenciesUpdated -= HandleOnCurrenciesUpdateEvent;
		}
		if(SolvaraMonoSingleton<IAPService>.Reference) {
			SolvaraMonoSingleton<IAPService>.Instance.OnTransactionComplete -= HandleOnTransactionComplete;
			SolvaraMonoSingleton<IAPService>.Instance.OnIAPPackagesPulled -= UpdateLeftBarUI;
		}
		base.OnDestroy();
	}
	#endregion
	#region event handlers
	void HandleOnCurrenciesUpdateEvent() {
		UpdateUI();
	}
	#endregion
	#region ui
	/// <summary>
	/// Updates the ui
	/// </summary>
	public void UpdateUI() {
		var userData = SolvaraMonoSingleton<PersistentDataController>.Instance.User;

		var curLevel = userData.Progression.CalculateCurLvl();
		LevelTextMesh.text = "Lv" + curLevel;
		NameTextMesh.text = userData.Name;
		// Below the maximum level the bar shows progress to the next level, formatted with one
		// decimal, e.g. 0.456 shows as "45.6%"; at MaxUserLevel the text reads MAX and the bar is
		// full.
		if(curLevel < GameGlobals.MaxUserLevel) {
			var curExpPercentage = userData.Progression.CalculateExpPercentageToReachNxtLvl();
			ExpPercentTextMesh.text = curExpPercentage.ToString("0.0%");
			ExpProgressBar.Value = curExpPercentage;
		}
		else {
			ExpPercentTextMesh.text = "MAX";
			ExpProgressBar.Value = 1;
		}
		var staminaCap = UserCurrencies.GetMaxStaminaAtLvl(curLevel);
		StaminaTextMesh.text = userData.Currencies.Stamina.ToString() + "/" + staminaCap.ToString();
		// Float division gives the fill fraction, e.g. 7 stamina with a cap of 10 gives 0.7.
		StaminaProgressBar.Value = ((float)userData.Currencies.Stamina) / ((float)staminaCap);

		CoinsTextMesh.text = userData.Currencies.Coins.ToString("n0");

		GemsTextMesh.text = userData.Currencies.Gems.ToString("n0");

		OrbsTextMesh.text = userData.Currencies.Orbs.ToString("n0");

		// Without a leader unit, unit 1's icon collection is loaded only to show its "blank"
		// sprite.
		if(userData.LeaderUnit != null) {
			var iconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(userData.LeaderUnit.UnitNum);
			LeaderUnitIcon.SetSprite(iconSpriteCollection, userData.LeaderUnit.UnitNum.ToString());
		}
		else {
			var iconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
			LeaderUnitIcon.SetSprite(iconSpriteCollection, "blank");
		}
	}
	
	/// <summary>
	/// Polls stamina every half second: shows a countdown to the next point, credits every whole
	/// interval passed since LastStamRegen by writing Stamina and LastStamRegen into the user's
	/// currencies, and on any change redraws the label and bar and reschedules the local
	/// notification.
	/// </summary>
	IEnumerator UpdateLivesCoroutine() {
		// All regeneration math is relative to the server clock, so it waits for a positive
		// timestamp.
		while(SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp <= 0) {
			yield return null;
		}

		var userData = SolvaraMonoSingleton<PersistentDataController>.Instance.User;
		var playerLevel = userData.Progression.CalculateCurLvl();
		// The cap is computed once from the level at startup and reused for the whole loop.
		var staminaCap = UserCurrencies.GetMaxStaminaAtLvl(playerLevel);
		var curStamina = userData.Currencies.Stamina;
		var lastTimeLifeWasGained = userData.Currencies.LastStamRegen;
		var curTime = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
		var timeToNextLifeGain = GameGlobals.LifeGainInterval - (curTime - lastTimeLifeWasGained);

		// A destroyed Unity object compares equal to null, so the loop stops after this bar is
		// destroyed.
		while(this != null) {
			curStamina = userData.Currencies.Stamina;
			if(curStamina < staminaCap) {
				lastTimeLifeWasGained = userData.Currencies.LastStamRegen;
				curTime = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
				timeToNextLifeGain = GameGlobals.LifeGainInterval - (curTime - lastTimeLifeWasGained);
				if(timeToNextLifeGain >= 0) {
					// Splits the remaining seconds, e.g. 125 shows as "2:05".
					var minutes = timeToNextLifeGain / 60;
					var seconds = timeToNextLifeGain % 60;
					StaminaCooldownTextMesh.text = minutes.ToString() + ":" + seconds.ToString("00");
				}
				
				// Credits whole elapsed intervals. Reaching the cap sets stamina to the cap and
				// restarts LastStamRegen at now; otherwise LastStamRegen advances by whole
				// intervals only, keeping the remainder. With an interval of 300, 750 seconds
				// passed gives 2 points and moves LastStamRegen forward 600, leaving 150 seconds
				// toward the next.
				if(timeToNextLifeGain <= 0) {
					var timePassed = (curTime - lastTimeLifeWasGained);
					var numOfLivesToGain = timePassed / GameGlobals.LifeGainInterval;
					if(numOfLivesToGain + curStamina >= staminaCap) {
						userData.Currencies.Stamina = staminaCap;
						curStamina = staminaCap;
						userData.Currencies.LastStamRegen = curTime;
						lastTimeLifeWasGained = curTime;
						if(UnityEngine.Debug.isDebugBuild) {
							Debug.Log("Regen to full lives");
						}
					}
					else {
						var lastTimeLifeWasGainedWithCorrection = numOfLivesToGain * GameGlobals.LifeGainInterval + lastTimeLifeWasGained;
						userData.Currencies.LastStamRegen = lastTimeLifeWasGainedWithCorrection;
						lastTimeLifeWasGained = lastTimeLifeWasGainedWithCorrection;
						userData.Currencies.Stamina += numOfLivesToGain;
						curStamina = userData.Currencies.Stamina;
					}
				}
			}
			else if(StaminaCooldownTextMesh.text.Length > 2) {
				// At the cap the countdown is cleared only when it holds more than two characters,
				// so an empty label is not rewritten every tick.
				StaminaCooldownTextMesh.text = string.Empty;
			}
			
			if(_displayedStaminaValue != curStamina) {
				_displayedStaminaValue = curStamina;
				StaminaTextMesh.text = userData.Currencies.Stamina + "/" + staminaCap;
				StaminaProgressBar.Value = ((float)userData.Currencies.Stamina) / ((float)staminaCap);

				if(curStamina >= staminaCap) {
					SolvaraLocalNotification.EmptyLivesFullLocalNotification();
				}
				else {
					// Time until full is one interval per missing point minus time already elapsed
					// toward the next, e.g. interval 300, cap 10, stamina 7 and 100 seconds
					// elapsed gives 900 - 100 = 800.
					var totalTimeToLifeGained = GameGlobals.LifeGainInterval * (staminaCap - curStamina);
					totalTimeToLifeGained = totalTimeToLifeGained - (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp - lastTimeLifeWasGained);
					SolvaraLocalNotification.QueueLivesFullLocalNotification(totalTimeToLifeGained);
				}
			}

			yield return new WaitForSeconds(0.5f);
		}
	}
	#endregion

    public bool IsLeftBarActive {
        get
        {
            return _isLeftBarActive;
        }
    }

    void HandleScrollItemOnDown() {
        _isLeftBarActive = true;
    }

    void HandleScrollItemOnRelease()
    {
        _isLeftBarActive = false;
    }

	/// <summary>
	/// Hidden while packages are not pulled, or while the tutorial has no clear timestamp and stage
	/// "1-2-1" is not cleared. Otherwise filters the packages, fills one row per remaining package,
	/// and clears and hides the rest.
	/// </summary>
	public void UpdateLeftBarUI() {
		if(SolvaraMonoSingleton<IAPService>.Instance.IAPPackages == null 
			|| (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.TutorialClearedTimestamp <= 0 
				&& !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-2-1"))
		) {
			PackagesSaleScrollArea.gameObject.SetActive(false);
			return;
		}
		PackagesSaleScrollArea.gameObject.SetActive(true);
		

		// Works on a copy so removals leave IAPService's list untouched.
		var checkList = new List<IAPService.IAPPackage>(SolvaraMonoSingleton<IAPService>.Instance.IAPPackages);
		for(int x=0; x<checkList.Count; x++) {
			// Drops packages with no texture, and those with MaxPurchases of zero or below except
			// -1, which is kept. The x-- revisits the index the next element shifted into.
			if(checkList[x].PackageTexture == null || (checkList[x].MaxPurchases <= 0 && checkList[x].MaxPurchases != -1)) {
				checkList.RemoveAt(x);
				x--;
			}
		}

		for(int z=0; z<checkList.Count; z++) {
			LeftBarScrollItem scrollItem;
			// Beyond the existing rows, row 0 is cloned 190 units lower per existing row and given
			// the same parent and handlers; with 3 rows the clone sits 570 below row 0.
			if(z >= _instantiatedScrollItems.Count) {
				var firstItem = _instantiatedScrollItems[0];
				var go = (GameObject)GameObject.Instantiate(firstItem.gameObject, new Vector3(firstItem.transform.position.x, firstItem.transform.position.y - _instantiatedScrollItems.Count * 190, firstItem.transform.position.z), Quaternion.identity);
				go.SetActive(true);
				scrollItem = go.GetComponent<LeftBarScrollItem>();
				_instantiatedScrollItems.Add(scrollItem);
				scrollItem.transform.parent = firstItem.transform.parent;
				scrollItem.Btn.OnClickUIItem += HandleClickOnScrollItem;
                scrollItem.Btn.OnDown += HandleScrollItemOnDown;
                scrollItem.Btn.OnRelease += HandleScrollItemOnRelease;
			}
			else {
				scrollItem = _instantiatedScrollItems[z];
				scrollItem.gameObject.SetActive(true);
			}
			
			if(checkList[z].PackageIngameSpriteName != null) {
				scrollItem.IconSprite.SetSprite(checkList[z].PackageIngameSpriteName);
			}
			scrollItem.AssociatedIAPPackageData = checkList[z];
			// Stopping before restarting keeps a reused row from running its previous package's
			// countdown.
			scrollItem.StopCountdown();
			scrollItem.StartCountdown();
		}
		for(int y=checkList.Count; y<_instantiatedScrollItems.Count; y++) {
			_instantiatedScrollItems[y].AssociatedIAPPackageData = null;
			_instantiatedScrollItems[y].StopCountdown();
			_instantiatedScrollItems[y].gameObject.SetActive(false);
		}

		// Matches the 190-unit row spacing, e.g. 5 packages give 950; the arrow appears only above
		// 4 rows.
		PackagesSaleScrollArea.ContentLength = 190 * checkList.Count;

		PackageArrowIndicatorGO.SetActive(checkList.Count > 4);
	}

	/// <summary>
	/// Refreshes the list after a purchase, then, for a bought package whose id starts with
	/// "caromsub", refetches package data and prompts the post-subscription package matching the
	/// release region.
	/// </summary>
	void HandleOnTransactionComplete() {
		UpdateLeftBarUI();

		var packageId = SolvaraMonoSingleton<IAPService>.Instance.CurrentPackageId;
		var package = SolvaraMonoSingleton<IAPService>.Instance.GetIAPPackage(packageId);
		if(package == null) {
			return;
		}
		if(package.PackageId.StartsWith("caromsub")) {
			SolvaraMonoSingleton<IAPService>.Instance.GetIAPPackageData(delegate {
				if(GameGlobals.Region == ReleaseRegion.RestOfWorld) {
					StartCoroutine(PackageItemPromptCoroutine("carompackagepostsubscription"));
				}
				else {
					StartCoroutine(PackageItemPromptCoroutine("carompackagepostsubscription_china"));
				} 
			});
		}
	}

	/// <summary>
	/// With no productId, picks the first row whose package has gone unprompted longer than the
	/// smaller of one fifth of its sale window or 7200, e.g. a 20000 window gives 4000; with a
	/// productId, picks the row holding that id. If no row qualifies, it may show a subscription
	/// package instead.
	/// </summary>
	public IEnumerator PackageItemPromptCoroutine(string productId = null) {
		while(!SolvaraMonoSingleton<IAPService>.Instance.IsIAPDataPulled) {
			yield return null;
		}

		// Shared by every wait below, capping total texture waiting at 10 seconds.
		var timePassed = 0f;
		for(var i=0; i<_instantiatedScrollItems.Count; i++) {
			if(productId == null) {
				if(_instantiatedScrollItems[i].AssociatedIAPPackageData != null
					&& SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime - SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastIAPPackagePromptTimestamp 
						> Mathf.Min((_instantiatedScrollItems[i].AssociatedIAPPackageData.EndTimestamp - _instantiatedScrollItems[i].AssociatedIAPPackageData.StartTimestamp) / 5, 7200)
				) {
					while(_instantiatedScrollItems[i].AssociatedIAPPackageData.PackageTexture == null && timePassed < 10) {
						timePassed += Time.deltaTime;
						yield return null;
					}
					
					// Simulating the click runs the row's click handlers, including
					// HandleClickOnScrollItem, which opens ShopPackagePanel; the saved timestamp
					// gates the next untargeted prompt.
					_instantiatedScrollItems[i].Btn.SimulateClick();
					SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastIAPPackagePromptTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
					SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
					yield break;
				}
			}
			else {
				if(_instantiatedScrollItems[i].AssociatedIAPPackageData != null && _instantiatedScrollItems[i].AssociatedIAPPackageData.PackageId.Equals(productId)) {
					while(_instantiatedScrollItems[i].AssociatedIAPPackageData.PackageTexture == null && timePassed < 10) {
						timePassed += Time.deltaTime;
						yield return null;
					}

					_instantiatedScrollItems[i].Btn.SimulateClick();
					SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastIAPPackagePromptTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
					SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
					yield break;
				}
			}
		}

		// Reached only when no row was clicked: requires the server time to be past
		// EndSubscriptionTimestamp minus 259200, and more than 7200 since the last prompt.
		if(SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime > SolvaraMonoSingleton<PersistentDataController>.Instance.User.IAPRecords.EndSubscriptionTimestamp - 259200
			&& SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime - SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastIAPPackagePromptTimestamp > 7200
		) {
			IAPService.IAPPackage package = null;
			// There is no break, so the last subscription whose name contains "30" wins.
			for(var x=0; x<SolvaraMonoSingleton<IAPService>.Instance.IAPSubscriptions.Count; x++) {
				if(SolvaraMonoSingleton<IAPService>.Instance.IAPSubscriptions[x].PackageName.Contains("30")) {
					package = SolvaraMonoSingleton<IAPService>.Instance.IAPSubscriptions[x];
				}
			}

			// Waits while the texture is null or 8 by 8, within the shared limit; if it is still
			// so afterwards, nothing is shown.
			while((package.PackageTexture == null || (package.PackageTexture.height == 8 && package.PackageTexture.width == 8)) && timePassed < 10) {
				timePassed += Time.deltaTime;
				yield return null;
			}
			
			if(package.PackageTexture == null || (package.PackageTexture.height == 8 && package.PackageTexture.width == 8)) {
				yield break;
			}
			
			SolvaraMonoSingletonPanel<ShopPackagePanel>.Instance.PackageData = package;
			SolvaraMonoSingletonPanel<ShopPackagePanel>.Instance.AnimateIn();
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastIAPPackagePromptTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
			SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
		}
	}

	/// <summary>
	/// Hidden rows have null package data, so clicks on them open nothing.
	/// </summary>
	void HandleClickOnScrollItem(tk2dUIItem obj) {
        LeftBarScrollItem item = obj.GetComponent<LeftBarScrollItem>();
        if (item.AssociatedIAPPackageData != null)
        {
			SolvaraMonoSingletonPanel<ShopPackagePanel>.Instance.PackageData = item.AssociatedIAPPackageData;
            SolvaraMonoSingletonPanel<ShopPackagePanel>.Instance.AnimateIn();
        }
    }
}
