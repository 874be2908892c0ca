/*
 * Drives the main menu end to end: EnterMainMenu starts the player, confirms the language panel,
 * signs up and waits for MainMenuScene, then each test presses panel buttons through Click, which
 * checks the button is active, simulates the click and runs the engine for a set time so
 * animations and server replies land. Assertions read the local UserData; PullUser fetches it
 * again wherever a test must see what the server stored. Helpers find private buttons by child
 * name, shop items as a list's first entry, and unit icons in five-wide grid rows.
 */
using System;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The main menu's jobs through the panels' own buttons, against the server stand-in.</summary>
public class MenuTests : GameTest
{
	static UserData User { get { return SolvaraMonoSingleton<PersistentDataController>.Instance.User; } }
	static UserUnitDataService Units { get { return SolvaraMonoSingleton<UserUnitDataService>.Instance; } }
	static MainMenuBtmBar BtmBar { get { return SolvaraMonoSingleton<MainMenuBtmBar>.Instance; } }
	static DialogPanel Dialog { get { return SolvaraMonoSingletonPanel<DialogPanel>.Instance; } }
	/// <summary>
	/// Generic access to any panel singleton; the constraint ties T to its own
	/// SolvaraMonoSingletonPanel base.
	/// </summary>
	static T Panel<T>() where T : SolvaraMonoSingletonPanel<T> { return SolvaraMonoSingletonPanel<T>.Instance; }

	/// <summary>Starts the player, picks English, signs a new player up and runs until the main menu is up.</summary>
	void EnterMainMenu()
	{
		Player.Start(DataPath, false);
		// The wait's result is not asserted; if the panel never appears, Reference stays null and
		// the next line throws.
		EngineHost.RunUntil(() => SolvaraMonoSingletonPanel<LanguagePanel>.Reference != null && SolvaraMonoSingletonPanel<LanguagePanel>.Reference.IsShowing, 600);
		SolvaraMonoSingletonPanel<LanguagePanel>.Reference.ConfirmBtn.SimulateClick();
		Accounts.SignUpNewPlayer();
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenuScene", 1200));
		// The extra 2 seconds let the menu panels finish showing before any button is read.
		EngineHost.RunSeconds(2f);
	}

	/// <summary>Clicks a button and lets the panels animate and the server answer.</summary>
	static void Click(tk2dUIItem button, float seconds = 1f)
	{
		// Fails with the button's name instead of clicking a button that is not active in the
		// hierarchy.
		Assert.True(button.gameObject.activeInHierarchy, button.name + " is hidden");
		button.SimulateClick();
		// Callers pass 0 where the click starts a scene load, then wait with RunUntil instead.
		EngineHost.RunSeconds(seconds);
	}

	/// <summary>A panel's button kept in a private field: its child named after the field.</summary>
	static tk2dUIItem Btn(Component panel, string field)
	{
		// Depends on the child GameObject being named exactly like the field, e.g. "_buyBtn"; if
		// not, Find returns null and GetComponent throws.
		return panel.transform.Find(field).GetComponent<tk2dUIItem>();
	}

	static void AssertDialog(string title)
	{
		Assert.True(Dialog.IsShowing);
		Assert.Equal(title, Dialog.Title.text);
	}

	/// <summary>Pulls the user from the server again, so a test sees what the server kept.</summary>
	static void PullUser()
	{
		bool pulled = false;
		SolvaraMonoSingleton<UserDataService>.Instance.PullDataFromServer(() => pulled = true);
		// The callback flag ends the wait, so the test fails if the server does not answer within
		// 300.
		Assert.True(EngineHost.RunUntil(() => pulled, 300));
	}

	/// <summary>One orb summon through the service the summon panel calls; returns the new unit.</summary>
	static UserUnitData OrbSummon()
	{
		int count = User.Units.Count;
		Units.GachaUnit(UserUnitDataService.GachaType.Orb, 1);
		Assert.True(EngineHost.RunUntil(() => User.Units.Count > count, 300));
		// The new unit is read at the old count's index, so this assumes GachaUnit appends: with
		// one starter, count is 1 and the summon is User.Units[1].
		return User.Units[count];
	}

	static ShopPanelScrollItem ShopItem(string list)
	{
		// Takes the first instance of the named scroll list under the shop panel; the cast throws
		// if that list holds another item type.
		return (ShopPanelScrollItem)Panel<ShopPanel>().transform.Find(list).GetComponent<tk2dUIQuickScrollableArea>().ScrollListItemInstances[0];
	}

	static UnitSelectionGridUnitIcon GridIcon(UnitsSelectionGrid grid, int index)
	{
		// Rows hold five icons each: index 7 is row 1, icon 2.
		return ((UnitsSelectionGridScrollItemRow)grid.QuickScrollArea.ScrollListItemInstances[index / 5]).UnitIcons[index % 5];
	}

	static UnitSelectionGridUnitIcon GridIcon(UserUnitData unit)
	{
		var grid = Panel<UnitsInventoryPanel>().UnitSelectionGrid;
		// Only the first five icons, the first row, are searched, so the unit must sit there in
		// the grid's current order or this throws.
		for (int i = 0; i < 5; i++)
			if (GridIcon(grid, i).AssociatedPlayerUnitData == unit)
				return GridIcon(grid, i);
		throw new Exception("unit not shown");
	}

	[Fact]
	public void TopBarShowsThePlayerRegeneratesStaminaAndChangesLeader()
	{
		EnterMainMenu();
		MainMenuTopBar bar = SolvaraMonoSingleton<MainMenuTopBar>.Instance;
		Assert.Equal("Lv1", bar.LevelTextMesh.text);
		Assert.Equal(User.Name, bar.NameTextMesh.text);
		// "5,000" is the new player's coin balance as formatted with a thousands separator.
		Assert.Equal("5,000", bar.CoinsTextMesh.text);

		User.Currencies.Stamina = 0;
		// Two full LifeGainIntervals plus 5 before server time, so with Stamina at 0 one second of
		// running must regenerate exactly 2.
		User.Currencies.LastStamRegen = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp - 2 * GameGlobals.LifeGainInterval - 5;
		EngineHost.RunSeconds(1f);
		Assert.Equal(2, User.Currencies.Stamina);
		Assert.StartsWith("2/", bar.StaminaTextMesh.text);

		UserUnitData summoned = OrbSummon();
		Click(bar.LeaderUnitBtn);
		// The leader button first shows a dialog; OK opens the inventory in SelectLeader mode.
		Click(Dialog.OkBtn);
		Assert.Equal(UnitsInventoryPanel.ModeEnum.SelectLeader, Panel<UnitsInventoryPanel>().Mode);
		Click(GridIcon(summoned).UIItem);
		// The leader is compared after PullUser, so the server must hold the change.
		PullUser();
		Assert.Equal(summoned.MongoId, User.LeaderUnit.MongoId);

		Click(bar.ShopBtn);
		Assert.True(Panel<ShopPanel>().IsShowing);
	}

	[Fact]
	public void RenameThroughChangeNamePanelReloadsUnderTheNewName()
	{
		EnterMainMenu();
		Click(SolvaraMonoSingleton<MainMenuTopBar>.Instance.NameChangeBtn);
		ChangeNamePanel rename = Panel<ChangeNamePanel>();
		rename.NameInput.Text = "ab";
		// A two-letter name is refused with the Invalid Username dialog.
		Click(rename.ConfirmBtn);
		AssertDialog("Invalid Username");
		Click(Dialog.OkBtn);

		// 'n' plus 10 hex digits gives a fresh 11-character name on each run.
		string name = "n" + Guid.NewGuid().ToString("N").Substring(0, 10);
		// This time the name goes in through Player.Run, clicking the input's UIItem and typing,
		// instead of setting Text.
		Player.Run("click ChangeNamePanel(Clone)/NameInput/UIItem");
		Player.Run("type " + name);
		Click(rename.ConfirmBtn);
		AssertDialog("Success");
		Click(Dialog.OkBtn);
		// Success reloads MainMenuScene; the wait also needs IsUserDataPulled, so User.Name is the
		// pulled value.
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenuScene" && SolvaraMonoSingleton<UserDataService>.Instance.IsUserDataPulled, 1200));
		Assert.Equal(name, User.Name);
		Assert.Equal(1, User.TotalNameChanges);
	}

	[Fact]
	public void PackageSideBarOpensThePackageWhosePurchaseIsDeclined()
	{
		EnterMainMenu();
		User.Progression.TutorialClearedTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
		Units.CompleteTutorial();
		EngineHost.RunSeconds(2f);
		// Reloading MainMenuScene after the tutorial is marked cleared brings up the top bar's
		// package sale list.
		SceneManager.LoadScene("MainMenuScene");
		EngineHost.RunSeconds(3f);
		MainMenuTopBar bar = SolvaraMonoSingleton<MainMenuTopBar>.Instance;
		Assert.True(bar.PackagesSaleScrollArea.gameObject.activeSelf);
		LeftBarScrollItem starter = Array.Find(bar.GetComponentsInChildren<LeftBarScrollItem>(), x => x.AssociatedIAPPackageData != null && x.AssociatedIAPPackageData.PackageId == "carompackagestarters");
		int gems = User.Currencies.Gems;
		Click(starter.Btn);
		ShopPackagePanel package = Panel<ShopPackagePanel>();
		Assert.Same(starter.AssociatedIAPPackageData, package.PackageData);
		Click(Btn(package, "_buyBtn"), 2f);
		PullUser();
		// The purchase does not go through: after PullUser gems are unchanged and the package
		// still allows one purchase.
		Assert.Equal(gems, User.Currencies.Gems);
		Assert.Equal(1, starter.AssociatedIAPPackageData.MaxPurchases);
	}

	[Fact]
	public void StageStartedFromPreBattlePanelReachesCoreGameScene()
	{
		EnterMainMenu();
		AdventureMap map = SolvaraMonoSingleton<AdventureMap>.Instance;
		// Portal node (0, 1) moves the map to world 1, where chapter 1 is then opened.
		Click(map.FindWorldPortalNode(0, 1).UIItem, 2f);
		Assert.Equal(1, map.CurWorldId);
		Click(map.FindNode(1, AdvMapNodeType.AdventureChapter, 1).UIItem, 2f);
		AdventurePanel adventure = Panel<AdventurePanel>();
		Assert.True(adventure.IsShowing);
		var stage = (AdventurePanelStageScrollItem)adventure.StageQuickScroll.ScrollListItemInstances[0];
		Assert.Equal("1-1-1", stage.AttachedStage.Id);
		Click(stage.StartSPBtn);
		// Skipping the friend pick leads straight to the PreBattlePanel.
		Click(Btn(Panel<FriendListPanel>(), "_skipBtn"));
		PreBattlePanel preBattle = Panel<PreBattlePanel>();
		Assert.True(preBattle.IsShowing);

		int stamina = User.Currencies.Stamina;
		User.Currencies.Stamina = 2;
		// With Stamina at 2 the start is refused with the Battle dialog; the stage costs 3, as the
		// last assert shows, so the real stamina is restored after Cancel.
		Click(Btn(preBattle, "_startBtn"));
		AssertDialog("Battle");
		Click(Dialog.CancelBtn);
		User.Currencies.Stamina = stamina;

		string starter = User.Units[0].MongoId;
		// 0 seconds, since this click loads CoreGameScene and RunUntil does the waiting.
		Click(Btn(preBattle, "_startBtn"), 0f);
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "CoreGameScene", 1200));
		Assert.Equal("1-1-1", CoreGameManager.Setup.StageId);
		Assert.Equal(GameModeEnum.Story, CoreGameManager.Setup.GameMode);
		// The starter is the first unit of team 1 as set up for the battle.
		Assert.Equal(starter, CoreGameManager.Setup.Team1StartingUnits[0].MongoId);
		Assert.NotNull(CoreGameManager.Setup.StageData.CreepWaves);
		Assert.Equal("1-1-1", CoreGameCutscenesManager.StageId);
		Assert.Equal(stamina - 3, User.Currencies.Stamina);
	}

	[Fact]
	public void SettingsButtonsOpenTheirPanelsAndLogOut()
	{
		EnterMainMenu();
		Click(BtmBar.SettingsBtn);
		SettingsPanel settings = Panel<SettingsPanel>();
		// The social login button ends in the Error dialog here.
		Click(Btn(settings, "_facebookLoginBtn"));
		AssertDialog("Error");
		Click(Dialog.OkBtn);

		Click(Btn(settings, "_preferenceBtn"));
		PreferencePanel preference = Panel<PreferencePanel>();
		tk2dUIToggleButton sound = preference.transform.Find("_soundToggleBtn").GetComponent<tk2dUIToggleButton>();
		bool soundOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.SoundOn;
		// The toggle writes the preference at once, with no engine frames run.
		sound.GetComponent<tk2dUIItem>().SimulateClick();
		Assert.NotEqual(soundOn, SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.SoundOn);
		Click(preference.BackBtn);

		Click(Btn(settings, "_playerInfoBtn"));
		Assert.True(Panel<PlayerInfoPanel>().IsShowing);
		Click(Panel<PlayerInfoPanel>().BackBtn);
		Click(Btn(settings, "_unitsListBtn"));
		Assert.Equal(UnitsInventoryPanel.ModeEnum.Pokedex, Panel<UnitsInventoryPanel>().Mode);
		Assert.True(Panel<UnitsInventoryPanel>().IsShowing);
		Click(Panel<UnitsInventoryPanel>().BackBtn);
		Click(Btn(settings, "_newsBtn"));
		Assert.True(Panel<WebViewPanel>().IsShowing);
		// News and calendar are left by reopening settings from the bottom bar, not by a back
		// button.
		Click(BtmBar.SettingsBtn);
		Click(Btn(settings, "_calendarBtn"));
		Assert.True(Panel<CalendarPanel>().IsShowing);
		Click(BtmBar.SettingsBtn);
		Click(Btn(settings, "_logOutBtn"));
		// Cancel on this dialog carries out the logout: quit is requested and the local MongoId is
		// cleared.
		Click(Dialog.CancelBtn);
		Assert.True(EngineHost.QuitRequested);
		Assert.Null(User.MongoId);
	}

	[Fact]
	public void LanguageChangeReloadsTheGameInTheNewLanguage()
	{
		EnterMainMenu();
		Click(BtmBar.SettingsBtn);
		Click(Btn(Panel<SettingsPanel>(), "_languageBtn"));
		LanguagePanel language = Panel<LanguagePanel>();
		// Index 3 of the group is Thai, as the asserts show; 0 seconds because the game reloads
		// through PreLoadScene.
		language.LanguageBtnGrp.SelectedIndex = 3;
		Click(language.ConfirmBtn, 0f);
		Assert.Equal(Language.Thai, User.PreferredLanguage);
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "PreLoadScene", 120));
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenuScene", 1200));
		Assert.Equal(Language.Thai, SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage);
		// The English line must translate to something else, showing the Thai pack is in use.
		Assert.NotEqual("Let's check Collie Town out!", SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate("Let's check Collie Town out!"));
		PullUser();
		// PullUser shows the server kept the preferred language too.
		Assert.Equal(Language.Thai, User.PreferredLanguage);

		// Simplified Chinese comes with the game: its pack is read from Resources
		Click(BtmBar.SettingsBtn);
		Click(Btn(Panel<SettingsPanel>(), "_languageBtn"));
		// Index 1 picks Simplified Chinese, loaded the same way through PreLoadScene.
		Panel<LanguagePanel>().LanguageBtnGrp.SelectedIndex = 1;
		Click(Panel<LanguagePanel>().ConfirmBtn, 0f);
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "PreLoadScene", 120));
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenuScene", 1200));
		// Compared against the exact line in the bundled pack.
		Assert.Equal("嗨，我是鲍勃！我们从雷恩半岛开始吧！", SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate("Hi, I'm Bob! Let's get started in Reyn Peninsular!"));
	}

	[Fact]
	public void FenroRiaLinkThenAccountDeleted()
	{
		EnterMainMenu();
		Click(BtmBar.SettingsBtn);
		Click(Btn(Panel<SettingsPanel>(), "_fenroRiaLoginBtn"));
		FenroRiaLoginPanel fenroRia = Panel<FenroRiaLoginPanel>();
		Assert.Equal(FenroRiaLoginPanel.ModeEnum.Link, fenroRia.Mode);
		string name = "f" + Guid.NewGuid().ToString("N").Substring(0, 10);
		// The register button is pressed once before the fields are filled and again to submit
		// them.
		Click(fenroRia.FenroRiaRegisterBtn);
		fenroRia.FenroRiaUsernameInput.Text = name;
		fenroRia.PasswordInput.Text = "secret1";
		fenroRia.EmailInput.Text = name + "@mail.test";
		Click(fenroRia.FenroRiaRegisterBtn, 3f);
		PullUser();
		// The server record holds the id of the account MelveLor's session now has.
		Assert.Equal(MelveLor.MelveLor.Instance.UserSession.CurrentUser.Id, User.FenroRiaId);

		string id = User.MongoId;
		Click(BtmBar.SettingsBtn);
		Click(Btn(Panel<SettingsPanel>(), "_wipeBtn"));
		// Cancel on the wipe dialog deletes the account and returns to PreLoadScene with the start
		// button showing.
		Click(Dialog.CancelBtn, 3f);
		Assert.Equal("PreLoadScene", SceneManager.GetActiveScene().name);
		Assert.Null(User.MongoId);
		Assert.True(Object.FindObjectOfType<PreLoadSceneManager>().StartGameBtn.gameObject.activeSelf);
		// Putting the old MongoId back and pulling again shows the server no longer answers for
		// it: the callback has not run after 2 seconds.
		User.MongoId = id;
		bool pulled = false;
		SolvaraMonoSingleton<UserDataService>.Instance.PullDataFromServer(() => pulled = true);
		EngineHost.RunSeconds(2f);
		Assert.False(pulled);
	}

	[Fact]
	public void TeamChangeIsSaved()
	{
		EnterMainMenu();
		string starter = User.Units[0].MongoId;
		Click(BtmBar.UnitsBtn);
		Click(Panel<UnitsPanel>().TeamSetupBtn);
		TeamPanel teams = Panel<TeamPanel>();
		// Slot 0 of team 1 is filled with grid icon 1, which holds the starter; TeamData changes
		// locally at once and PullUser confirms the server kept it.
		Click(teams.ScrollItems[1].UnitIcons[0].Btn);
		Click(GridIcon(Panel<UnitsInventoryPanel>().UnitSelectionGrid, 1).UIItem);
		Assert.Equal(starter, User.TeamData[1][0]);
		Click(BtmBar.HomeBtn);
		PullUser();
		Assert.Equal(starter, User.TeamData[1][0]);
	}

	[Fact]
	public void UnitsAreSoldFusedLockedAndSorted()
	{
		EnterMainMenu();
		// Two summons: one to sell, one as fusion material.
		UserUnitData sold = OrbSummon(), material = OrbSummon();
		UserUnitData starter = User.Units[0];
		int coins = User.Currencies.Coins;
		Click(BtmBar.UnitsBtn);
		Click(Panel<UnitsPanel>().SellBtn);
		UnitsInventoryPanel inventory = Panel<UnitsInventoryPanel>();
		Click(GridIcon(sold).UIItem);
		Click(Btn(inventory, "_sellBtn"));
		Click(Dialog.OkBtn, 2f);
		Assert.DoesNotContain(sold, User.Units);
		// Selling removes the unit locally and pays coins.
		Assert.True(User.Currencies.Coins > coins);

		InventoryFilterEnum filter = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter;
		Click(Btn(inventory, "_sortBtn"));
		// Each sort press moves the saved InventoryFilter to another value.
		Assert.NotEqual(filter, SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter);

		Click(inventory.BackBtn);
		Click(Panel<UnitsPanel>().LevelUpBtn);
		Click(GridIcon(starter).UIItem);
		FusionPanel fusion = Panel<FusionPanel>();
		Assert.Same(starter, fusion.MainUnit);
		int exp = starter.Exp;
		// Icon 0 of the fusion grid is taken as the material, the only unit left besides the
		// starter.
		Click(GridIcon(fusion.UnitsGrid, 0).UIItem);
		Click(fusion.FuseBtn);
		Click(Dialog.OkBtn, 3f);
		PullUser();
		Assert.DoesNotContain(User.Units, x => x.MongoId == material.MongoId);
		// After PullUser the material is gone on the server and the starter gained exp.
		Assert.True(User.Units[0].Exp > exp);

		Click(BtmBar.UnitsBtn);
		Click(Panel<UnitsPanel>().EvolveBtn);
		Click(GridIcon(User.Units[0]).UIItem);
		Click(Panel<EvolvePanel>().EvolveBtn);
		// Evolve is followed only as far as its confirmation dialog.
		AssertDialog("Evolve");
		Click(Dialog.OkBtn);

		Click(BtmBar.UnitsBtn);
		Click(Panel<UnitsPanel>().ViewInventoryBtn);
		UnitDescriptionPanel details = Panel<UnitDescriptionPanel>();
		// The description panel is set up by hand: which unit, how to show it and where Back
		// returns.
		details.BackBtnPanelToCall = inventory;
		details.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowUserUnit;
		details.UserUnitToShow = User.Units[0];
		details.AnimateIn();
		EngineHost.RunSeconds(1f);
		details.transform.Find("_lockToggle").GetComponent<tk2dUIItem>().SimulateClick();
		// With the lock toggled, more than one skill and status row is shown; Back must destroy
		// every one of them.
		Assert.True(details.GetComponentsInChildren<UnitDescriptionPanelSkillNStatusScrollItem>().Length > 1);
		Click(details.BackBtn);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<UnitDescriptionPanelSkillNStatusScrollItem>());
		PullUser();
		Assert.True(User.Units[0].Lock);

		Click(BtmBar.UnitsBtn);
		Click(Panel<UnitsPanel>().ShardBtn);
		Assert.Equal(UnitsInventoryPanel.ModeEnum.ViewShards, inventory.Mode);
	}

	[Fact]
	public void GemSummonRefusedAndOrbSummonGranted()
	{
		EnterMainMenu();
		Click(BtmBar.SummonBtn);
		SummonPanel summon = Panel<SummonPanel>();
		int units = User.Units.Count;
		Click(Btn(summon, "_multiSummonBtn"));
		// A multi summon on the starting 100 gems stops at the Summon dialog; Cancel leaves units
		// and gems unchanged.
		AssertDialog("Summon");
		Click(Dialog.CancelBtn);
		Assert.Equal(units, User.Units.Count);
		Assert.Equal(100, User.Currencies.Gems);

		Click(Btn(summon, "_orbSummonTabBtn"));
		Click(summon.SummonBtn, 6f);
		Assert.Equal(units + 1, User.Units.Count);
		// One orb summon leaves 50 orbs.
		Assert.Equal(50, User.Currencies.Orbs);
		SummonAnimationPanel animation = Panel<SummonAnimationPanel>();
		Assert.True(animation.IsShowing);
		Click(Btn(animation, "_closePanelBtn"), 2f);
		// The second close leads to the description panel for the unit just added at index units.
		Click(Btn(animation, "_closePanelBtn"), 2f);
		Assert.True(Panel<UnitDescriptionPanel>().IsShowing);
		Assert.Same(User.Units[units], Panel<UnitDescriptionPanel>().UserUnitToShow);
		Click(Panel<UnitDescriptionPanel>().BackBtn);

		Click(Btn(summon, "_highlightsBtn"));
		Assert.True(Panel<SummonHighlightsPanel>().IsShowing);
	}

	[Fact]
	public void ShopPurchasesUnpaidAndGemItemsBought()
	{
		EnterMainMenu();
		Click(BtmBar.ShopBtn);
		ShopPanel shop = Panel<ShopPanel>();
		int gems = User.Currencies.Gems;
		Click(Btn(shop, "_buyGemsBtn"));
		var gemItem = ShopItem("_buyGemsQuickScroll");
		Click(gemItem.Btn, 2f);
		Click(shop.BackBtn);
		Click(Btn(shop, "_buySubscriptionBtn"));
		var subscription = ShopItem("_buySubscriptionQuickScroll");
		Assert.StartsWith("caromsub", subscription.AssociatedProductID);
		Click(subscription.Btn, 2f);
		PullUser();
		// Neither the gem item nor the subscription is paid for: gems unchanged after PullUser,
		// and no subscription end set.
		Assert.Equal(gems, User.Currencies.Gems);
		Assert.Equal(0, User.IAPRecords.EndSubscriptionTimestamp);
		Click(shop.BackBtn);

		int box = User.Currencies.BoxSpace;
		Click(Btn(shop, "_buyBoxBtn"));
		Click(Dialog.OkBtn, 2f);
		// Box expansion adds 5 slots for BoxExpandCost gems.
		Assert.Equal(box + 5, User.Currencies.BoxSpace);
		Assert.Equal(gems - GameGlobals.BoxExpandCost, User.Currencies.Gems);
		Click(Dialog.OkBtn);

		User.Currencies.Stamina = 0;
		Click(Btn(shop, "_buyStaminaBtn"));
		Click(Dialog.OkBtn, 2f);
		Assert.True(User.Currencies.Stamina >= UserCurrencies.GetMaxStaminaAtLvl(1));
		// Gem costs accumulate: box expansion, then the stamina refill.
		Assert.Equal(gems - GameGlobals.BoxExpandCost - GameGlobals.StaminaRefillCost, User.Currencies.Gems);
		Click(Dialog.OkBtn);

		User.Currencies.ArenaTickets = 0;
		Click(Btn(shop, "_buyArenaTixBtn"));
		Click(Dialog.OkBtn, 2f);
		AssertDialog("Success");
		// The ticket purchase fills tickets to ArenaStaminaCap.
		Assert.Equal(GameGlobals.ArenaStaminaCap, User.Currencies.ArenaTickets);
		Click(Dialog.OkBtn);

		Click(Btn(shop, "_buyCoinsBtn"));
		var coinItem = ShopItem("_buyCoinsQuickScroll");
		int coins = User.Currencies.Coins;
		Click(coinItem.Btn);
		Click(Dialog.OkBtn, 2f);
		// The coin item adds exactly its listed coins and shows the reward panel.
		Assert.Equal(coins + coinItem.AssociatedCoinShopItem.Coins, User.Currencies.Coins);
		Assert.True(Panel<RewardCollectionPanel>().IsShowing);
		Click(shop.BackBtn);

		Click(Btn(shop, "_buyValorItemsBtn"));
		var valorItem = ShopItem("_valorShopQuickScroll");
		int valor = User.Currencies.ValorPoints;
		Click(valorItem.Btn, 2f);
		// Valor points drop by exactly the item's price.
		Assert.Equal(valor - valorItem.AssociatedValorShopItem.Price, User.Currencies.ValorPoints);
	}

	[Fact]
	public void MissionClaimedAndAdMissionFindsNoAd()
	{
		EnterMainMenu();
		UserUnitData material = OrbSummon();
		// Fusing through the service before opening the panel completes the NumFusion mission.
		Units.FuseUnits(User.Units[0], new[] { material });
		EngineHost.RunSeconds(2f);

		Click(BtmBar.AdditionalUI.QuestBtn);
		MissionPanel missions = Panel<MissionPanel>();
		Assert.True(missions.IsShowing);
		int coins = User.Currencies.Coins;
		MissionPanelScrollItem fusion = null, ad = null;
		// Finds the fusion and ad missions in the shown list; if either is missing it stays null
		// and the next line throws.
		foreach (MissionPanelScrollItem item in missions.QuickScrollableArea.ScrollListItemInstances)
		{
			if (item.AttachedMission != null && item.AttachedMission.Type == MissionType.NumFusion) fusion = item;
			if (item.AttachedMission != null && item.AttachedMission.Type == MissionType.ViewAd) ad = item;
		}
		MissionData fused = fusion.AttachedMission, viewAd = ad.AttachedMission;
		Assert.True(fused.IsComplete);
		Click(fusion.CollectBtn, 2f);
		Assert.True(fused.Claimed);
		// The fusion mission pays 500 coins.
		Assert.Equal(coins + 500, User.Currencies.Coins);
		Assert.True(Panel<RewardCollectionPanel>().IsShowing);

		Click(Btn(missions, "_btnLifetimeMission"));
		Assert.Equal(MissionPanel.MissionListDisplay.Lifetime, missions.MissionListType);
		Click(Btn(missions, "_btnDailyMission"));
		foreach (MissionPanelScrollItem item in missions.QuickScrollableArea.ScrollListItemInstances)
			if (item.AttachedMission == viewAd) ad = item;
		Click(ad.CollectBtn, 2f);
		// No ad is available, so the mission stays unclaimed and the No Ads dialog shows.
		Assert.False(viewAd.Claimed);
		AssertDialog("No Ads");
	}
}
