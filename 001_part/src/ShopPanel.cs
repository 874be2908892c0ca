/*
 * Runs a shop screen that has a main node and four sub-tabs (gems, subscriptions, valor items,
 * coins). It switches which node is visible and fills each tab's scroll rows from lists held by
 * IAPService and ShopService. AnimateIn wires the buttons once and adapts the layout to the screen
 * shape and the active scene. UpdateSelectionState is the only place that sets the current tab,
 * and it sets up each tab's scroll list the first time that tab is shown. Every purchase goes
 * through the shared DialogPanel: a click handler checks local balances and shows a confirm or
 * not-enough dialog, then an OK handler calls a service whose callback reports the result.
 * Stamina, inventory slots and arena tickets are bought straight from the main node; arena tickets
 * are first brought up to date locally against server time.
 */
using System;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class ShopPanel : NonStackablePanel<ShopPanel> {
    /// <summary>
    /// Which child node is visible. UpdateSelectionState keeps exactly one of the five nodes
    /// active, matching the value it stores in _selectionState.
    /// </summary>
    public enum SelectionStateEnum {
        Main,
        Gems,
        Subscription,
        Valor,
		Coins
    }

    [SerializeField]
    private GameObject _mainNode;
    [SerializeField]
    private GameObject _gemNode;
    [SerializeField]
    private GameObject _subscriptionNode;
    [SerializeField]
    private GameObject _valorNode;
	[SerializeField]
	private GameObject _coinsNode;

    [SerializeField]
    private tk2dUIItem _buyGemsBtn;
    [SerializeField]
    private tk2dUIItem _buySubscriptionBtn;
    [SerializeField]
    private tk2dUIItem _buyStaminaBtn;
    [SerializeField]
    private tk2dUIItem _buyBoxBtn;
    [SerializeField]
    private tk2dUIItem _buyValorItemsBtn;
    [SerializeField]
    private tk2dUIItem _buyArenaTixBtn;
	[SerializeField]
	private tk2dUIItem _buyCoinsBtn;

    [SerializeField]
    private tk2dUIScrollableArea _mainScrollArea;
    
    [SerializeField]
    private tk2dUIQuickScrollableArea _buyGemsQuickScroll;
    [SerializeField]
    private tk2dUIQuickScrollableArea _buySubscriptionQuickScroll;
	[SerializeField]
	private tk2dUIQuickScrollableArea _buyCoinsQuickScroll;
    [SerializeField]
    private tk2dUIQuickScrollableArea _valorShopQuickScroll;

    [SerializeField]
    private TextMeshPro _valorOwnedTextmesh;

	[SerializeField]
	private tk2dSpriteCollectionData _shopSpriteCollectionData;

    /// <summary>
    /// Sprite labels on the panel buttons. On the first AnimateIn they are swapped for a
    /// language-suffixed sprite when the user's language is not English.
    /// </summary>
    [SerializeField]
    private tk2dSprite[] _panelBtnTexts;
  
  	/// <summary>
  	/// Guards the one-time setup in AnimateIn, so button handlers are not added again each time the
  	/// panel animates in.
  	/// </summary>
  	private bool _isInitialised = false;
    /// <summary>
    /// The tab last passed to UpdateSelectionState. HandleBackBtnOnClick reads it to decide where
    /// Back goes.
    /// </summary>
    private SelectionStateEnum _selectionState;
    /// <summary>
    /// True only when the valor tab was opened from the main node's valor button. Back then returns
    /// to Main and clears it; otherwise Back from valor goes to the arena panel.
    /// </summary>
    private bool _fromMain;
	/// <summary>
	/// Coin item chosen in the last confirm dialog. It is set before the dialog opens because
	/// HandleBuyCoinItemOkOnClick takes no parameter and reads the item from here.
	/// </summary>
	private CoinShopItem _curSelectedCoinShopItem;

    /// <summary>
    /// One flag per tab, set the first time UpdateSelectionState shows that tab. This keeps the row
    /// callback and the button closures from being attached twice.
    /// </summary>
    private bool _buyGemsTabInitialised = false;
    private bool _buySubscriptionTabInitialised = false;
	private bool _buyCoinsTabInitialised = false;
    private bool _buyValorItemsTabInitialised = false;

    public override void AnimateIn(float offset = 0) {
        base.AnimateIn(offset);
        // Done once per panel instance. The scene-dependent button hiding below runs on every call
        // instead.
        if(!_isInitialised) {
            _isInitialised = true;
            if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English) {
                for(int i = 0; i < _panelBtnTexts.Length; i++) {
                    // Builds the localized sprite name by appending an underscore and the enum
                    // name of the language to the current sprite name, so a sprite "X" becomes
                    // "X_" plus that name.
                    _panelBtnTexts[i].SetSprite(_panelBtnTexts[i].CurrentSprite.name + "_" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage.ToString());
                }
            }
            _buyGemsBtn.OnClick += HandleBuyGemOnClick;
            _buySubscriptionBtn.OnClick += HandleBuySubscriptionOnClick;
            _buyStaminaBtn.OnClick += HandleBuyStaminaOnClick;
            _buyBoxBtn.OnClick += HandleBuyBoxOnClick;
            _buyValorItemsBtn.OnClick += HandleBuyValorItemsOnClick;
            _buyArenaTixBtn.OnClick += HandleBuyArenaTixOnClick;
	        _buyCoinsBtn.OnClick += HandleBuyCoinsOnClick;
            _backBtn.OnClick += HandleBackBtnOnClick;
            // Tall screens get longer visible scroll areas. For example, a 1080 by 2340 screen
            // gives 2340 / 1080 ≈ 2.17, which is above 1.75, so the gem, valor and coin quick
            // scrolls and the main scroll area each gain 255 units. A 16:9 screen gives about
            // 1.78, which also qualifies.
            if(tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f) {
                _buyGemsQuickScroll.ScrollableArea.VisibleAreaLength += 255;
                _valorShopQuickScroll.ScrollableArea.VisibleAreaLength += 255;
	            _buyCoinsQuickScroll.ScrollableArea.VisibleAreaLength += 255;
		        _mainScrollArea.VisibleAreaLength += 255;
            }
        }

        // Scene name is compared case-insensitively. The same check in HandleBackBtnOnClick
        // decides between tab navigation and simply closing the panel.
        bool isMainScene = SceneManager.GetActiveScene().name.Equals("MainMenuScene", StringComparison.OrdinalIgnoreCase);

        if(isMainScene) {
            SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HighlightBtn(MainMenuBtmBar.Buttons.Shop);
        }
        else {
            // Outside the main menu scene, the valor, arena ticket and coin buttons are hidden
            // each time the panel opens. From there only gems, subscriptions, stamina and
            // inventory space can be reached.
            _buyValorItemsBtn.gameObject.SetActive(false);
            _buyArenaTixBtn.gameObject.SetActive(false);
            _buyCoinsBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Re-renders the gem rows only while the gem node is active. When the node is hidden this does
    /// nothing, and the rows are refreshed on the next switch to the Gems tab anyway.
    /// </summary>
    public void RefreshGemShop() {
        if(!_gemNode.activeSelf) {
            return;
        }
        _buyGemsQuickScroll.RefreshContent(true);
    }

    private void HandleBackBtnOnClick() {
        
        bool isMainScene = SceneManager.GetActiveScene().name.Equals("MainMenuScene", StringComparison.OrdinalIgnoreCase);

        if(isMainScene) {
            // Gems, Subscription and Coins always return to Main. Main hands control to the bottom
            // bar's home button. Valor depends on _fromMain.
            switch(_selectionState) {
                case SelectionStateEnum.Gems:
                case SelectionStateEnum.Subscription:
                    UpdateSelectionState(SelectionStateEnum.Main);
                    break;
                case SelectionStateEnum.Valor:
	                if (_fromMain) {
		                UpdateSelectionState(SelectionStateEnum.Main);
		                _fromMain = false;
	                }
	                else {
		                SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HighlightBtn(MainMenuBtmBar.Buttons.Home);
		                SolvaraMonoSingletonPanel<ArenaPanel>.Instance.AnimateIn();
	                }
                    break;
				case SelectionStateEnum.Coins:
					UpdateSelectionState(SelectionStateEnum.Main);
					break;
                case SelectionStateEnum.Main:
                    SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
                    break;
            }
        }
        else {
            // In any other scene the panel just closes, whatever tab is showing.
            AnimateOut(true);
        }

    }

	private void HandleBuyCoinsOnClick() {
		UpdateSelectionState(SelectionStateEnum.Coins);
	}

    private void HandleBuyGemOnClick() {
        UpdateSelectionState(SelectionStateEnum.Gems);
    }

    private void HandleBuySubscriptionOnClick() {
        UpdateSelectionState(SelectionStateEnum.Subscription);
    }

    private void HandleBuyValorItemsOnClick() {
        UpdateSelectionState(SelectionStateEnum.Valor);
        // Set after the state change so that Back from this valor visit returns to the main node
        // rather than the arena panel.
        _fromMain = true;
    }

    private void HandleBuyBoxOnClick() {
        // Not enough gems opens a dialog whose OK jumps to the Gems tab. Otherwise a confirm
        // dialog leads to HandleExpandInventoryOkOnClick, which performs the purchase.
        if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems < GameGlobals.BoxExpandCost) {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Insufficient Gems",
                "Not enough Gems!\nDo you wish to buy some?", "Ok", "Cancel", true, true);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += () => {
                UpdateSelectionState(SelectionStateEnum.Gems);
            };

        } else {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Expand Inventory",
                "It cost 10 gems to expand 5 slots of your inventory. Continue?", "Ok", "Cancel", true, true);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleExpandInventoryOkOnClick;
        }
    }

    private void HandleExpandInventoryOkOnClick() {
        // ShopService calls back with a success flag and a message. On failure the message is
        // shown as the body of an Error dialog.
        SolvaraMonoSingleton<ShopService>.Instance.PurchaseBoxSpace(delegate(bool success, string s) {
            if(success) {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success!", 
                    "Unit Inventory Expanded!\nYou can now hold 5 more units in your inventory.", "Ok",
                    null, true, false);
            } else {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", s, "Ok",
                    null, true, false);       
            }
        });
    }

    private void HandleBuyStaminaOnClick() {
        // str refill, confirm with gem, purchase restore via service local time
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina >= 
            UserCurrencies.GetMaxStaminaAtLvl(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl())) {
            // Checks run in this order: stamina already at the maximum for the current level, then
            // too few gems for the refill, then confirm. A user at full stamina is therefore never
            // asked to buy gems.
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Stamina Maxed",
                "Your stamina is already full!","Ok", null, true, false);
        } else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems < GameGlobals.StaminaRefillCost) {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Insufficient Gems","Not enough Gems!\nDo you wish to buy some?", "Ok", "Cancel", true, true);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += () =>
            {
                UpdateSelectionState(SelectionStateEnum.Gems);
            };
        } else {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Restore Stamina",
                "It cost 10 gems to refill your stamina to full. Continue?", "Ok", "Cancel", true, true);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleBuyStaminaOkBtnOnClick;
        }
    }

    private void HandleBuyStaminaOkBtnOnClick() {
        SolvaraMonoSingleton<ShopService>.Instance.PurchaseStaminaRestore(delegate(bool success, string s) {
            if (success) {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success!", "Stamina restored!", "Ok",
                    null, true, false);
                // After a successful refill, the local notification helper for stamina is called.
                SolvaraLocalNotification.EmptyLivesFullLocalNotification();
            } else {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", s, "Ok", null, true, false);
            }
        });
    }

    public void HandleBuyArenaTixOnClick() {
        // arena tix refill, confirm with gem, purchase restore via service local
        UserData user = SolvaraMonoSingleton<PersistentDataController>.Instance.User;
        int curArenaTix = user.Currencies.ArenaTickets;
        int lastArenaTicketsRefresh = user.Currencies.LastArenaTicketsRefresh;
        int serverTime = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
        // Reconciles arena tickets locally before any dialog, using whole elapsed intervals since
        // LastArenaTicketsRefresh. Recovery happens only when cooldownTime is strictly negative;
        // at exactly one interval elapsed, cooldownTime is 0 and nothing is added here.
        int cooldownTime = GameGlobals.ArenaStaminaGainInterval - (serverTime - lastArenaTicketsRefresh);
        curArenaTix = user.Currencies.ArenaTickets;
        if (curArenaTix < GameGlobals.ArenaStaminaCap) {
            lastArenaTicketsRefresh = user.Currencies.LastArenaTicketsRefresh;
            serverTime = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
            cooldownTime = GameGlobals.ArenaStaminaGainInterval - (serverTime - lastArenaTicketsRefresh);
            if (cooldownTime < 0) {
                int time = serverTime - lastArenaTicketsRefresh;
                int recoveredTix = time / GameGlobals.ArenaStaminaGainInterval;
                // Reaching the cap clamps the tickets to the cap and restarts the refresh time at
                // server time, dropping any partial interval.
                if (recoveredTix + curArenaTix >= GameGlobals.ArenaStaminaCap) {
                    user.Currencies.ArenaTickets = GameGlobals.ArenaStaminaCap;
                    curArenaTix = GameGlobals.ArenaStaminaCap;
                    user.Currencies.LastArenaTicketsRefresh = serverTime;
                    lastArenaTicketsRefresh = serverTime;
                    SolvaraLocalNotification.EmptyArenaLivesFullLocalNotification();
                }
                else
                {
                    // Below the cap, the refresh time advances by whole intervals only, so the
                    // leftover partial interval carries over. For example, with interval 600, last
                    // 1000, server 2500 and 2 tickets: elapsed 1500 gives 2 tickets recovered,
                    // tickets become 4, and last becomes 1000 + 2×600 = 2200, keeping 300 toward
                    // the next ticket.
                    lastArenaTicketsRefresh = user.Currencies.LastArenaTicketsRefresh = recoveredTix * GameGlobals.ArenaStaminaGainInterval + lastArenaTicketsRefresh;
                    user.Currencies.ArenaTickets += recoveredTix;
                    curArenaTix = user.Currencies.ArenaTickets;
                }
            } 
        }
        // Uses the count reconciled above. Same order as stamina: already at the cap, then not
        // enough gems, then confirm with the cost shown from ArenaStaminaRefillCost.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ArenaTickets >= 
            GameGlobals.ArenaStaminaCap) {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Arena Tickets",
                "You already have the maximum amount of Arena Tickets!", "Ok", null, true, false);
        } else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems < 
            GameGlobals.ArenaStaminaRefillCost) {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Insufficient Gems",
                "Not enough Gems!\nDo you wish to buy some?", "Ok", "Cancel", true, true);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += () => {
                UpdateSelectionState(SelectionStateEnum.Gems);
            };
        } else {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Arena Tickets",
                "It costs " + GameGlobals.ArenaStaminaRefillCost + " gems to refill your stack of Arena Tickets.\n\nContinue?",
                "Ok", "Cancel", true, true);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleBuyArenaTixOkBtnOnClick;
        }
    }

    private void HandleBuyArenaTixOkBtnOnClick() {
        SolvaraMonoSingleton<ShopService>.Instance.PurchaseArenaTicketRestore(delegate(bool success, string s) {
            if (success) {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success",
                    "You've received a new stack of Arena Tickets!", "Ok",
                    null, true, false);
                // On a successful restore, the arena local notification helper is called, just as
                // when reconciliation reaches the cap.
                SolvaraLocalNotification.EmptyArenaLivesFullLocalNotification();
            } else {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", s, "Ok", null, true, false);
            }
        });
    }
    
    /// <summary>
    /// Fills one recycled gem row for rowIdx, hiding it when the product list is null or shorter
    /// than rowIdx. China builds use IAPShopItemsCN with price text "currency price"; other regions
    /// use the Unity Purchasing product's localized metadata. The icon name is "shopGem" plus the
    /// index, so row 2 uses "shopGem2".
    /// </summary>
    private void HandleOnUpdateGemScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItem) {
        if(GameGlobals.Region == ReleaseRegion.China) {
            if(SolvaraMonoSingleton<IAPService>.Instance.IAPShopItemsCN != null && rowIdx < SolvaraMonoSingleton<IAPService>.Instance.IAPShopItemsCN.Length) {
                scrollItem.gameObject.SetActive(true);
                IAPService.ItemData item = SolvaraMonoSingleton<IAPService>.Instance.IAPShopItemsCN[rowIdx];
                ShopPanelScrollItem group = (ShopPanelScrollItem) scrollItem;
                group.DescriptionTextMesh.text = item.CNItemData.Description;
                group.IconSprite.SetSprite("shopGem" + rowIdx);
                group.PriceTextMesh.text = item.CNItemData.RegionCurrency + " " + item.CNItemData.RegionPrice;
                group.TitleTextMesh.text = item.CNItemData.Name;
                group.AssociatedProductID = item.ProductId;
            }
            else {
                scrollItem.gameObject.SetActive(false);
            }
        }
        else {
            if(SolvaraMonoSingleton<IAPService>.Instance.IAPShopItems != null && rowIdx < SolvaraMonoSingleton<IAPService>.Instance.IAPShopItems.Length) {
                scrollItem.gameObject.SetActive(true);
                UnityEngine.Purchasing.Product product = SolvaraMonoSingleton<IAPService>.Instance.IAPShopItems[rowIdx];
                ShopPanelScrollItem group = (ShopPanelScrollItem) scrollItem;
                group.DescriptionTextMesh.text = product.metadata.localizedDescription;
                group.IconSprite.SetSprite("shopGem" + rowIdx);
                group.PriceTextMesh.text = product.metadata.localizedPriceString;
                // A fixed bracketed text is removed from the store's localized title before it is
                // displayed.
                group.TitleTextMesh.text = product.metadata.localizedTitle.Replace("(Battle Spheres)", string.Empty);
                // The product ID stored on the row is what HandleBuyIAPItemOnClick later passes to
                // the purchase call.
                group.AssociatedProductID = product.definition.id;
            }
            else {
                scrollItem.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Fills a subscription row. Title and icon come from the IAP package found by product ID. The
    /// description shows the days left while server time is before the user's subscription end
    /// timestamp, and the package's extra description otherwise.
    /// </summary>
    private void HandleOnUpdateSubscriptionScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItem) {
        if(GameGlobals.Region == ReleaseRegion.China) {
            if(SolvaraMonoSingleton<IAPService>.Instance.IAPSubscriptionItemsCN != null && rowIdx < SolvaraMonoSingleton<IAPService>.Instance.IAPSubscriptionItemsCN.Length) {
                scrollItem.gameObject.SetActive(true);
                IAPService.ItemData item = SolvaraMonoSingleton<IAPService>.Instance.IAPSubscriptionItemsCN[rowIdx];
                IAPService.IAPPackage package = SolvaraMonoSingleton<IAPService>.Instance.GetIAPPackage(item.ProductId);
                ShopPanelScrollItem group = (ShopPanelScrollItem) scrollItem;
                group.TitleTextMesh.text = package.PackageName;
                group.IconSprite.SetSprite(package.PackageIngameSpriteName);
                if(SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime < SolvaraMonoSingleton<PersistentDataController>.Instance.User.IAPRecords.EndSubscriptionTimestamp) {
                    // The remaining time is end timestamp minus server time, turned into days by
                    // Utility.UnixTimeToDay for the description text.
                    int leftoverTimeStampInDaysForCancellingSpam = SolvaraMonoSingleton<PersistentDataController>.Instance.User.IAPRecords.EndSubscriptionTimestamp - SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
                    group.DescriptionTextMesh.text = "Active: " + Utility.UnixTimeToDay(leftoverTimeStampInDaysForCancellingSpam) + " more days left.\nClaim your subscription rewards from the Mailbox.";
                }
                else {
                    group.DescriptionTextMesh.text = package.AdditionalDescription;
                }
                group.PriceTextMesh.text = item.CNItemData.RegionCurrency + item.CNItemData.RegionPrice;
                group.AssociatedProductID = item.ProductId;
            }
            else {
                scrollItem.gameObject.SetActive(false);
            }
        }
        else {
            if(SolvaraMonoSingleton<IAPService>.Instance.IAPSubscriptionItems != null && rowIdx < SolvaraMonoSingleton<IAPService>.Instance.IAPSubscriptionItems.Length) {
                scrollItem.gameObject.SetActive(true);
                UnityEngine.Purchasing.Product product = SolvaraMonoSingleton<IAPService>.Instance.IAPSubscriptionItems[rowIdx];
                IAPService.IAPPackage package = SolvaraMonoSingleton<IAPService>.Instance.GetIAPPackage(product.definition.id);
                ShopPanelScrollItem group = (ShopPanelScrollItem) scrollItem;
                group.TitleTextMesh.text = package.PackageName;
                group.IconSprite.SetSprite(package.PackageIngameSpriteName);
                if(SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime < SolvaraMonoSingleton<PersistentDataController>.Instance.User.IAPRecords.EndSubscriptionTimestamp) {
                    int leftoverTimeStampInDaysForCancellingSpam = SolvaraMonoSingleton<PersistentDataController>.Instance.User.IAPRecords.EndSubscriptionTimestamp - SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
                    group.DescriptionTextMesh.text = "Active: " + Utility.UnixTimeToDay(leftoverTimeStampInDaysForCancellingSpam) + " more days left.\nClaim your subscription rewards from the Mailbox.";
                }
                else {
                    group.DescriptionTextMesh.text = package.AdditionalDescription;
                }
                group.PriceTextMesh.text = product.metadata.localizedPriceString;
                group.AssociatedProductID = product.definition.id;
            }
            else {
                scrollItem.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Subscription products are recognized by a fixed ID prefix. Their package ID is written to
    /// IAPService and to saved user preferences, then saved to disk, before any purchase starts.
    /// </summary>
    private void HandleBuyIAPItemOnClick(ShopPanelScrollItem scrollItem) {
        if(scrollItem.AssociatedProductID.StartsWith("caromsubscription")) { // check for subscription item
            IAPService.IAPPackage package = SolvaraMonoSingleton<IAPService>.Instance.GetIAPPackage(scrollItem.AssociatedProductID);
            SolvaraMonoSingleton<IAPService>.Instance.CurrentPackageId = package._id;
            SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastPackageId = package._id;
            SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
            // 259200 is three times the 86400 that Duration is divided by to show days. Example:
            // with end 1,000,000 the threshold is 740,800, so server time 700,000 shows the extend
            // dialog, while 800,000 buys directly.
            if(SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime < SolvaraMonoSingleton<PersistentDataController>.Instance.User.IAPRecords.EndSubscriptionTimestamp - 259200) {
                // still within the subscription period, offer to extend it
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Extend Duration", "Extend the duration of your subscription by another " + (package.Duration / 86400) + " days.",
                    "OK", null, true, false);
                // The purchase starts only when OK is pressed. The early return keeps the direct
                // purchase below from also running.
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += () => {
                    SolvaraMonoSingleton<IAPService>.Instance.PurchaseIAPItem(scrollItem.AssociatedProductID);
                };
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                return;
            }
        }
        SolvaraMonoSingleton<IAPService>.Instance.PurchaseIAPItem(scrollItem.AssociatedProductID); // not a sub or not within grace period, can repurchase/earn subs
    }

    private void HandleBuyCoinItemOnClick(ShopPanelScrollItem scrollItem) {
        _curSelectedCoinShopItem = scrollItem.AssociatedCoinShopItem;
        // Checks the gem balance against the item's price. Equal is enough. The confirm dialog has
        // a null title and names both the coin amount and the gem price.
        if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems < scrollItem.AssociatedCoinShopItem.Price) {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Insufficient Gems","Not enough Gems!\nDo you wish to buy some?", "Ok", "Cancel", true, true);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += () => {
                UpdateSelectionState(SelectionStateEnum.Gems);
            };
        }
        else {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(null, "Purchase " + scrollItem.AssociatedCoinShopItem.Coins + " coins for " + scrollItem.AssociatedCoinShopItem.Price + " gems?", "Ok", "Cancel", true, true);
	
			// Named handlers are added for both buttons, and either one removes both. Pressing OK
			// or Cancel therefore leaves no coin handlers behind for the next dialog.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleBuyCoinItemOkOnClick;
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleBuyCoinItemCancelOnClick;
        }
    }

	/// <summary>
	/// Fills a recycled coin row. Null description and title become empty text. The icon is looked
	/// up by CustomSprite name in the shop sprite collection, and -1 (not found) hides it.
	/// </summary>
	private void HandleOnUpdateCoinsScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItem) {
		if(SolvaraMonoSingleton<ShopService>.Instance.CoinShopItems != null && rowIdx < SolvaraMonoSingleton<ShopService>.Instance.CoinShopItems.Count) {
			scrollItem.gameObject.SetActive(true);
			CoinShopItem item = SolvaraMonoSingleton<ShopService>.Instance.CoinShopItems[rowIdx];
			ShopPanelScrollItem group = (ShopPanelScrollItem) scrollItem;
			group.AssociatedCoinShopItem = item;
			group.DescriptionTextMesh.text = item.Description == null ? string.Empty : item.Description;
			group.PriceTextMesh.text = item.Price.ToString();
			group.TitleTextMesh.text = item.Title == null ? string.Empty : item.Title;

			string spriteName = item.CustomSprite == null ? string.Empty : item.CustomSprite;
			int shopItemSpriteId = _shopSpriteCollectionData.GetSpriteIdByName(spriteName);
			if(shopItemSpriteId != -1) {
				group.IconSprite.gameObject.SetActive(true);
				group.IconSprite.SetSprite(_shopSpriteCollectionData, shopItemSpriteId);
				// Resets scale and local y each time, because the same row object is reused for
				// different items.
				group.IconSprite.scale = Vector2.one;
				Vector3 pos = group.IconSprite.transform.localPosition;
				pos.y = 0;
				group.IconSprite.transform.localPosition = pos;
			}
			else {
				group.IconSprite.gameObject.SetActive(false);
			}
		}
		else {
			scrollItem.gameObject.SetActive(false);
		}
	}
	
	private void HandleBuyCoinItemOkOnClick() {
		// Removes both handlers before purchasing so a later use of the shared dialog does not run
		// this purchase again.
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleBuyCoinItemOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleBuyCoinItemCancelOnClick;
		
		// On success, opens the reward collection panel with one coin reward equal to the selected
		// item's Coins. When the callback reports failure, this method shows nothing.
		SolvaraMonoSingleton<ShopService>.Instance.PurchaseCoinShopItem(_curSelectedCoinShopItem, delegate(bool obj) {
			if (obj)
			{
				SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.AnimateIn();
				SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.Rewards = new []
				{
					new RewardData()
					{
						Type = RewardData.RewardTypeEnum.Coin,
						Qty = _curSelectedCoinShopItem.Coins
					}
				};
			}
		});
	}

	private void HandleBuyCoinItemCancelOnClick() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleBuyCoinItemOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleBuyCoinItemCancelOnClick;
	}
	

    /// <summary>
    /// Fills a recycled valor row, with the same null-to-empty handling as the coin rows. The
    /// weekly counter is shown only for items with a positive MaxPurchaseCount.
    /// </summary>
    private void HandleOnUpdateValorScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItem) {
        if(SolvaraMonoSingleton<ShopService>.Instance.ValorShopItems != null && rowIdx < SolvaraMonoSingleton<ShopService>.Instance.ValorShopItems.Count) {
            scrollItem.gameObject.SetActive(true);
            ValorShopItem item = SolvaraMonoSingleton<ShopService>.Instance.ValorShopItems[rowIdx];
            ShopPanelScrollItem group = (ShopPanelScrollItem) scrollItem;
            group.AssociatedValorShopItem = item;
            group.DescriptionTextMesh.text = item.Description == null ? string.Empty : item.Description;
            group.PriceTextMesh.text = item.Price.ToString();
            group.TitleTextMesh.text = item.Title == null ? string.Empty : item.Title;
            
            if(item.MaxPurchaseCount > 0) {
                ValorShopPurchaseRecord record = null;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.ValorShopPurchases.TryGetValue(item.ItemId, out record);
                int purchaseCount = 0;
                // A record counts only when its LastPurchaseSeason equals the arena service's
                // current Period; otherwise the count is 0. Example: max 3 with 1 purchase this
                // period shows "2/3 (Weekly)". A count above the max is clamped to show 0.
                if(record != null && SolvaraMonoSingleton<ArenaService>.Instance.Period == record.LastPurchaseSeason) {
                    purchaseCount = record.PurchaseCount;
                }
                group.PurchaseCountTextMesh.text = Mathf.Max(item.MaxPurchaseCount - purchaseCount, 0) + "/" + item.MaxPurchaseCount + " (Weekly)";
            }
            else {
                group.PurchaseCountTextMesh.text = string.Empty;
            }
            RewardData rewardData = item.Reward;
            // Unit and Shard rewards show a portrait from Params[0]. Shard rewards also overlay a
            // scaled and offset shard icon on top. Any other reward type falls back to the custom
            // shop sprite.
            if(rewardData.Type == RewardData.RewardTypeEnum.Unit || rewardData.Type == RewardData.RewardTypeEnum.Shard) {
                group.IconSpriteUnity.gameObject.SetActive(true);
                if(rewardData.Type == RewardData.RewardTypeEnum.Unit) {
                    group.IconSprite.gameObject.SetActive(false);
                }
                else {
                    group.IconSprite.gameObject.SetActive(true);
                    tk2dSpriteCollectionData spriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
                    group.IconSprite.SetSprite(spriteCollection, "shard");
                    group.IconSprite.scale = new Vector3(1.5f, 1.5f, 1);
                    group.IconSprite.transform.localPosition = new Vector3(-295, -15, -1.1f);
                }
                Sprite sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(rewardData.Params[0]);
                
                group.IconSpriteUnity.sprite = sprite;
                // Scales the portrait to 170 units tall and moves it down by half that height. For
                // example, a sprite 3.4 units tall gets scale 50 and local y of −85.
                float scale = 170f / group.IconSpriteUnity.sprite.bounds.size.y;
                group.IconSpriteUnity.transform.localScale = new Vector2(scale, scale);
                Vector3 pos3 = group.IconSpriteUnity.transform.localPosition;
                pos3.y = -group.IconSpriteUnity.sprite.bounds.size.y * scale * 0.5f;
                group.IconSpriteUnity.transform.localPosition = pos3;
            }
            else {
                group.IconSpriteUnity.gameObject.SetActive(false);
                group.IconSprite.gameObject.SetActive(true);
                String spriteName = item.CustomSprite == null ? string.Empty : item.CustomSprite;
                int shopItemSpriteId = _shopSpriteCollectionData.GetSpriteIdByName(spriteName);
                if(shopItemSpriteId != -1) {
                    group.IconSprite.gameObject.SetActive(true);
                    group.IconSprite.SetSprite(_shopSpriteCollectionData, shopItemSpriteId);
                    // Resets the scale and y that the shard branch may have changed on this reused
                    // row.
                    group.IconSprite.scale = Vector2.one;
                    Vector3 pos = group.IconSprite.transform.localPosition;
                    pos.y = 0;
                    group.IconSprite.transform.localPosition = pos;
                }
                else {
                    group.IconSprite.gameObject.SetActive(false);
                }
            }
        }
        else {
            scrollItem.gameObject.SetActive(false);
        }
    }

    private void HandleBuyValorItemOnClick(ShopPanelScrollItem scrollItem) {
        // Fails only when the price is greater than the valor balance; an exact balance is
        // allowed. The weekly limit is checked next, using the same same-period rule as the row
        // counter.
        if(scrollItem.AssociatedValorShopItem.Price > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints) {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Insufficient Valor",
                "You have insufficient Valor Points. Win Arena matches to earn Valor Points.", "Ok", null, true, false);
        } 
        else {
            if(scrollItem.AssociatedValorShopItem.MaxPurchaseCount > 0) {
                ValorShopPurchaseRecord record = null;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.ValorShopPurchases.TryGetValue(scrollItem.AssociatedValorShopItem.ItemId, out record);
                if(record != null && record.LastPurchaseSeason == SolvaraMonoSingleton<ArenaService>.Instance.Period && record.PurchaseCount >= scrollItem.AssociatedValorShopItem.MaxPurchaseCount) {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Purchase Limit",
                        "This item is only limited to " + scrollItem.AssociatedValorShopItem.MaxPurchaseCount +
                        " purchase(s) per week.", "Ok", null, true, false);
                    return;
                }
            }
            SolvaraMonoSingleton<ShopService>.Instance.PurchaseValorItem(scrollItem.AssociatedValorShopItem, delegate(bool arg1, ShopService.ValorItemPurchaseReturnData arg2) {
                if(arg1) {
                    // Picks one success display in priority order: a service dialog when both its
                    // title and message are set, then the summon animation for new units, then
                    // nothing for shard-only results, then a generic success dialog.
                    if(arg2 != null && arg2.DialogTitle != null && arg2.DialogMessage != null) {
                        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(arg2.DialogTitle, arg2.DialogMessage, "Ok", null, true, false);
                    }
                    else if(arg2 != null && arg2.NewUnits != null && arg2.NewUnits.Length > 0) {
                        // SummonedUnits is set before AnimateIn, and this panel is registered as
                        // the back target of the unit description panel.
                        SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.SummonedUnits = arg2.NewUnits;
                        SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.AnimateIn();
                        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = this;
                    }
                    else if(arg2.Shards.Count > 0) { // shard succesfully purchased, no unit (not unlocked yet)
                    }
					else {
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success!", "Purchase Successful", "Ok", null, true, false);
					}
					
                    // After any success, the balance label and the rows are refreshed so that
                    // prices and weekly counters reflect the purchase.
                    _valorOwnedTextmesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints.ToString();
                    _valorShopQuickScroll.RefreshContent(true);
                } else {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                    // On failure, the service's dialog title and message are shown when a result
                    // object came back; otherwise a generic error is shown.
                    if(arg2 != null) {
                        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(arg2.DialogTitle, arg2.DialogMessage, "Ok", null, true, false);
                    }
                    else {
                        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "There is an error in attempting to purchase this item.", "Ok", null, true, false);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Activates exactly one node, then sets up the chosen tab. On the first visit it attaches the
    /// row callback, initialises the scroll, wires every row instance's button, and sets the
    /// content length from the current list if that list is not null. Every visit then refreshes
    /// the rows.
    /// </summary>
    public void UpdateSelectionState(SelectionStateEnum selectionState) {
        _gemNode.SetActive(selectionState == SelectionStateEnum.Gems);
        _subscriptionNode.SetActive(selectionState == SelectionStateEnum.Subscription);
        _valorNode.SetActive(selectionState == SelectionStateEnum.Valor);
	    _coinsNode.SetActive(selectionState == SelectionStateEnum.Coins);
        _mainNode.SetActive(selectionState == SelectionStateEnum.Main);
        _selectionState = selectionState;
        if(selectionState == SelectionStateEnum.Gems) {
            if(!_buyGemsTabInitialised) {
                _buyGemsTabInitialised = true;
                _buyGemsQuickScroll.OnUpdateScrollItem += HandleOnUpdateGemScrollItem;
                _buyGemsQuickScroll.Initialise();
                for(int i = 0; i < _buyGemsQuickScroll.ScrollListItemInstances.Length; i++) {
                    ShopPanelScrollItem scrollItem = (ShopPanelScrollItem) _buyGemsQuickScroll.ScrollListItemInstances[i];
                    // scrollItem is declared inside the loop, so each closure captures its own
                    // row, and a click buys whatever item that row is showing at the time.
                    scrollItem.Btn.OnClick += () => {
                        HandleBuyIAPItemOnClick(scrollItem);
                    };
                }
                if(GameGlobals.Region == ReleaseRegion.China) {
                    if(SolvaraMonoSingleton<IAPService>.Instance.IAPShopItemsCN != null) {
                        // The content length is set only during this first-visit setup, from the
                        // region's list length at that moment. A null list leaves the length
                        // unset.
                        _buyGemsQuickScroll.SetContentLength(SolvaraMonoSingleton<IAPService>.Instance.IAPShopItemsCN.Length);
                    }
                }
                else if(SolvaraMonoSingleton<IAPService>.Instance.IAPShopItems != null) {
                    _buyGemsQuickScroll.SetContentLength(SolvaraMonoSingleton<IAPService>.Instance.IAPShopItems.Length);
                }
            }
            _buyGemsQuickScroll.RefreshContent(true);
        } else if(selectionState == SelectionStateEnum.Subscription) {
            if(!_buySubscriptionTabInitialised) {
                _buySubscriptionTabInitialised = true;
                _buySubscriptionQuickScroll.OnUpdateScrollItem += HandleOnUpdateSubscriptionScrollItem;
                _buySubscriptionQuickScroll.Initialise();
                for(int i = 0; i < _buySubscriptionQuickScroll.ScrollListItemInstances.Length; i++) {
                    ShopPanelScrollItem scrollItem = (ShopPanelScrollItem) _buySubscriptionQuickScroll.ScrollListItemInstances[i];
                    scrollItem.Btn.OnClick += () => {
                        HandleBuyIAPItemOnClick(scrollItem);
                    };
                }
                if(GameGlobals.Region == ReleaseRegion.China) {
                    if(SolvaraMonoSingleton<IAPService>.Instance.IAPSubscriptionItemsCN != null) {
                        _buySubscriptionQuickScroll.SetContentLength(SolvaraMonoSingleton<IAPService>.Instance.IAPSubscriptionItemsCN.Length);
                    }
                }
                else if(SolvaraMonoSingleton<IAPService>.Instance.IAPSubscriptionItems != null) {
                    _buySubscriptionQuickScroll.SetContentLength(SolvaraMonoSingleton<IAPService>.Instance.IAPSubscriptionItems.Length);
                }
            }
            _buySubscriptionQuickScroll.RefreshContent(true);
        } else if(selectionState == SelectionStateEnum.Coins) {
			if(!_buyCoinsTabInitialised) {
				_buyCoinsTabInitialised = true;
				_buyCoinsQuickScroll.OnUpdateScrollItem += HandleOnUpdateCoinsScrollItem;
				_buyCoinsQuickScroll.Initialise();
				for(int i = 0; i < _buyCoinsQuickScroll.ScrollListItemInstances.Length; i++) {
					ShopPanelScrollItem scrollItem = (ShopPanelScrollItem) _buyCoinsQuickScroll.ScrollListItemInstances[i];
					scrollItem.Btn.OnClick += () => {
						HandleBuyCoinItemOnClick(scrollItem);
					};
				}
				if(SolvaraMonoSingleton<ShopService>.Instance.CoinShopItems != null) {
					_buyCoinsQuickScroll.SetContentLength(SolvaraMonoSingleton<ShopService>.Instance.CoinShopItems.Count);
				}
			}
			_buyCoinsQuickScroll.RefreshContent(true);
			
		}else if(selectionState == SelectionStateEnum.Valor) {
            if(!_buyValorItemsTabInitialised) {
                _buyValorItemsTabInitialised = true;
                _valorShopQuickScroll.OnUpdateScrollItem += HandleOnUpdateValorScrollItem;
                _valorShopQuickScroll.Initialise();
                for(int i = 0; i < _valorShopQuickScroll.ScrollListItemInstances.Length; i++) {
                    ShopPanelScrollItem scrollItem = (ShopPanelScrollItem) _valorShopQuickScroll.ScrollListItemInstances[i];
                    scrollItem.Btn.OnClick += () => {
                        HandleBuyValorItemOnClick(scrollItem);
                    };
                }
                // The valor balance label is filled on the first visit here and again after each
                // successful valor purchase.
                _valorOwnedTextmesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints.ToString();
                
                if(SolvaraMonoSingleton<ShopService>.Instance.ValorShopItems != null) {
                    _valorShopQuickScroll.SetContentLength(SolvaraMonoSingleton<ShopService>.Instance.ValorShopItems.Count);
                }
            }
            _valorShopQuickScroll.RefreshContent(true);
        }
    }
}
