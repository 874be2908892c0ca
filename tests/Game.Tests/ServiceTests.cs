/*
 * Exercises the game's client services against the server over HTTP, stepping engine frames until
 * each callback or flag reports back. Services are reached through SolvaraMonoSingleton. The
 * player's data lives in PersistentDataController.User, which Accounts.SignUpNewPlayer fills with
 * a new account and PullDataFromServer reloads from the server. Many tests change something
 * through a service and then compare what the client applied with a fresh pull through
 * AssertWalletMatchesServer. Where a second account is needed, the test sets User.MongoId and
 * pulls, so the client carries on as that player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The game's services against the server stand-in over HTTP.</summary>
public class ServiceTests : GameTest
{
	static PersistentDataController Data { get { return SolvaraMonoSingleton<PersistentDataController>.Instance; } }
	static UserData User { get { return Data.User; } }

	/// <summary>
	/// Fails with "no reply" if the condition is still false after 300 frames.
	/// </summary>
	static void Run(Func<bool> done) { Assert.True(EngineHost.RunUntil(done, 300), "no reply"); }

	/// <summary>The counted currencies, for comparing the client's copy with the server's.</summary>
	static int[] Wallet() { var c = User.Currencies; return new[] { c.Coins, c.Gems, c.Orbs, c.ArenaTickets, c.ValorPoints, c.BoxSpace }; }

	/// <summary>Pulls the user again and checks the server holds what the client applied.</summary>
	static void AssertWalletMatchesServer()
	{
		// Copied before the pull, which replaces the client's currencies with the server's; equal
		// arrays afterwards mean both sides agree.
		int[] local = Wallet();
		bool pulled = false;
		SolvaraMonoSingleton<UserDataService>.Instance.PullDataFromServer(() => pulled = true);
		Run(() => pulled);
		Assert.Equal(local, Wallet());
	}

	static void LoadUnitData()
	{
		// Waits up to 300 frames for UnitDataService to report its data loaded.
		Run(() => SolvaraMonoSingleton<UnitDataService>.Instance.IsInitialised);
	}

	#region Account and data

	[Fact]
	public void SignUpAndPullTheUser()
	{
		// The returned id is already in the client's user: the starter, unit 1, leads slot 0 of
		// team 0, and the wallet starts at 5000 coins.
		string id = Accounts.SignUpNewPlayer();
		Assert.Equal(id, User.MongoId);
		Assert.Equal(1, User.LeaderUnit.UnitNum);
		Assert.Equal(User.LeaderUnit.MongoId, User.TeamData[0][0]);
		Assert.Equal(5000, User.Currencies.Coins);
	}

	[Fact]
	public void SignUpRefusalsReachOnSignupComplete()
	{
		Accounts.SignUpNewPlayer();
		string taken = User.Name;
		var replies = new List<string>();
		// Subscribed after the first sign-up, so only the two refused attempts reach it; a success
		// would fail the assertion inside the handler.
		SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete += (success, msg) => { Assert.False(success); replies.Add(msg); };
		// A name made only of a space is refused as no name at all.
		SolvaraMonoSingleton<UserDataService>.Instance.Signup(" ", 1);
		Run(() => replies.Count == 1);
		SolvaraMonoSingleton<UserDataService>.Instance.Signup(taken, 1);
		Run(() => replies.Count == 2);
		Assert.Equal(new[] { "please choose a name", "Sorry, that name is already in use!" }, replies);
	}

	[Fact]
	public void RequestAndReplyAreEncryptedWithTheRequestsOwnVector()
	{
		string id = Accounts.SignUpNewPlayer();
		// Each call gives a new vector, which a second call checks.
		string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
		Assert.NotEqual(iv, SolvaraAES.Instance.GenerateEncryptionVectorString());
		var form = new WWWForm();
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("iv", iv);
		// The body is a small JSON naming the user, encrypted with that vector, and the vector is
		// sent alongside it in the iv field.
		form.AddField("data", SolvaraAES.Instance.Encrypt("{\"user\":\"" + id + "\"}", iv));
		var www = new WWW(GameGlobals.WebServerAddr + "/dataUser.php", form);
		Run(() => www.isDone);
		// The reply decrypts with the request's vector into the same user.
		Assert.Equal(id, Newtonsoft.Json.JsonConvert.DeserializeObject<UserData>(SolvaraAES.Instance.Decrypt(www.text, iv)).MongoId);
		// Decrypting with any other vector gives different text, so the reply depends on the
		// request's vector and not on a fixed one.
		Assert.NotEqual(SolvaraAES.Instance.Decrypt(www.text, iv), SolvaraAES.Instance.Decrypt(www.text, SolvaraAES.Instance.GenerateEncryptionVectorString()));
	}

	[Theory]
	[InlineData(0, true)]
	[InlineData(1, false)]
	public void UnitDataIsPulledOnlyWhenTheLocalVersionIsOlder(int localVersion, bool pulled)
	{
		// Waits for the persisted data to load, so the stale array and version below are set on
		// loaded data.
		Run(() => Data.IsInitialised);
		var stale = new[] { new UnitData { Id = 1, Name = "stale" } };
		Data.Units = stale;
		Data.LocalFileVersions.UnitData = localVersion;
		LoadUnitData();
		// This is a reference comparison: a pull replaces the array, so version 0 gives a new
		// array and version 1 keeps stale. Either way the version ends at 1, the server's unit
		// data version.
		Assert.Equal(pulled, Data.Units != stale);
		Assert.Equal(1, Data.LocalFileVersions.UnitData);
		Assert.Equal(pulled ? "Emberling" : "stale", SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(1).Name);
	}

	[Fact]
	public void ServerClockLoads()
	{
		Run(() => SolvaraMonoSingleton<GeneralService>.Instance.IsServerClockLoaded);
		// Server time may differ from the local clock by at most two seconds either way.
		Assert.InRange(SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -2, 2);
	}

	#endregion

	#region Shop, missions, mail, calendar

	[Fact]
	public void CoinShopPurchaseTakesGemsAndRefusesWhenTooFew()
	{
		Accounts.SignUpNewPlayer();
		var results = new List<bool>();
		CoinShopItem chest = null;
		// Last() picks the final coin shop entry once the list has loaded.
		SolvaraMonoSingleton<ShopService>.Instance.PullCoinsShopItems(ok => chest = SolvaraMonoSingleton<ShopService>.Instance.CoinShopItems.Last());
		Run(() => chest != null);
		SolvaraMonoSingleton<ShopService>.Instance.PurchaseCoinShopItem(chest, results.Add);
		Run(() => results.Count == 1);
		// A new player has 5000 coins and 100 gems, so an item of 20000 coins for 60 gems would
		// leave 25000 coins and 40 gems.
		Assert.Equal(new[] { 5000 + chest.Coins, 100 - chest.Price }, Wallet().Take(2));
		SolvaraMonoSingleton<ShopService>.Instance.PurchaseCoinShopItem(chest, results.Add);
		Run(() => results.Count == 2);
		// The second purchase reports false because the gems left no longer cover the price.
		Assert.Equal(new[] { true, false }, results);
		AssertWalletMatchesServer();
	}

	[Fact]
	public void DailyMissionIsClaimedOnce()
	{
		Accounts.SignUpNewPlayer();
		// Picks the first daily mission whose reward is gems, so the gem count can be checked.
		MissionData mission = User.DailyMissions.First(m => m.Reward.Type == RewardData.RewardTypeEnum.Gem);
		RewardData[] rewards = null;
		SolvaraMonoSingleton<MissionService>.Instance.ClaimDailyMissionRewards(new[] { mission }, (ok, r) => rewards = r);
		Run(() => rewards != null);
		Assert.True(mission.Claimed);
		Assert.Equal(mission.Reward.Qty, rewards.Single(r => r.Type == RewardData.RewardTypeEnum.Gem).Qty);
		AssertWalletMatchesServer();

		int gems = User.Currencies.Gems;
		rewards = null;
		// The mission is looked up again by Id in the pulled data. The server refuses the second
		// claim, DialogPanel shows, the callback does not run and the gems stay as they were.
		SolvaraMonoSingleton<MissionService>.Instance.ClaimDailyMissionRewards(new[] { User.DailyMissions.First(m => m.Id == mission.Id) }, (ok, r) => rewards = r);
		Run(() => SolvaraMonoSingletonPanel<DialogPanel>.Instance.IsShowing);
		Assert.Null(rewards);
		Assert.Equal(gems, User.Currencies.Gems);
	}

	[Fact]
	public void AcceptingMailGrantsItsRewards()
	{
		Accounts.SignUpNewPlayer();
		int units = User.Units.Count;
		List<RewardData> rewards = null;
		SolvaraMonoSingleton<MailService>.Instance.OnMailAcceptComplete += (ok, r) => rewards = r;
		// ToArray copies the list because accepting empties MailList.
		SolvaraMonoSingleton<MailService>.Instance.AcceptMail(SolvaraMonoSingleton<MailService>.Instance.MailList.ToArray());
		Run(() => rewards != null);
		Assert.Empty(SolvaraMonoSingleton<MailService>.Instance.MailList);
		Assert.Equal(units + 1, User.Units.Count);
		// The premium summon reward names the unit it produced in Params[0], which is the newest
		// unit.
		Assert.Contains(rewards, r => r.Type == RewardData.RewardTypeEnum.PremiumSummon && r.Params[0] == User.Units.Last().UnitNum);
		// At least one reward is exactly 50 gems.
		Assert.Contains(rewards, r => r.Type == RewardData.RewardTypeEnum.Gem && r.Qty == 50);
		AssertWalletMatchesServer();
	}

	[Fact]
	public void CalendarClaimCountsAndMailsTheReward()
	{
		Accounts.SignUpNewPlayer();
		int mails = User.Mail.Count;
		bool mailed = false;
		SolvaraMonoSingleton<MailService>.Instance.OnMailboxChangeComplete += (ok, r) => mailed = ok;
		// A null callback is passed; completion is seen through OnMailboxChangeComplete, because
		// the reward arrives by mail.
		SolvaraMonoSingleton<UserDataService>.Instance.CollectCalendarReward(User.FindCalendarRewards().Id, DateTime.UtcNow, null);
		Run(() => mailed);
		Assert.Equal(1, User.CalendarRecords.NumOfCalendarCollectionThisMonth);
		Assert.Equal(mails + 1, User.Mail.Count);
		// The record found after the claim is for the current UTC month.
		Assert.Equal(DateTime.UtcNow.Month, User.FindCalendarRewards().Month);
	}

	#endregion

	#region Friends

	[Fact]
	public void FriendRequestIsAcceptedByTheOtherPlayer()
	{
		string first = Accounts.SignUpNewPlayer();
		Accounts.SignUpNewPlayer();
		// The second sign-up makes that player current, so the request below goes from second to
		// first.
		string second = User.MongoId;
		bool? sent = null;
		SolvaraMonoSingleton<UserDataService>.Instance.CreateFriendRequest(new FriendData { MongoId = first }, (ok, msg) => sent = ok);
		Run(() => sent != null);
		Assert.True(sent);

		// The client switches to the first account to see the request from its side.
		User.MongoId = first;
		bool pulled = false;
		SolvaraMonoSingleton<UserDataService>.Instance.PullDataFromServer(() => pulled = true);
		Run(() => pulled);
		FriendData request = User.Friends.PendingSelfApproval.Single(f => f.MongoId == second);
		SolvaraMonoSingleton<UserDataService>.Instance.AcceptFriendRequest(request);
		// Accepting moves the same FriendData object from pending to Active.
		Run(() => User.Friends.Active.Contains(request));
		Assert.DoesNotContain(request, User.Friends.PendingSelfApproval);

		bool listed = false;
		// UpdateFriendList reloads the list from the server, and second is still in it.
		SolvaraMonoSingleton<UserDataService>.Instance.UpdateFriendList(ok => listed = ok);
		Run(() => listed);
		Assert.Contains(User.Friends.Active, f => f.MongoId == second);
	}

	[Fact]
	public void FriendAcceptIsRefusedWhenTheListIsFull()
	{
		string me = Accounts.SignUpNewPlayer();
		int limit = User.FriendLimit;
		for (int i = 0; i < limit; i++)
		{
			// Each pass signs up a new player who sends a request to me, limit requests in all.
			Accounts.SignUpNewPlayer();
			bool? sent = null;
			SolvaraMonoSingleton<UserDataService>.Instance.CreateFriendRequest(new FriendData { MongoId = me }, (ok, msg) => sent = ok);
			Run(() => sent == true);
		}
		User.MongoId = me;
		bool pulled = false;
		SolvaraMonoSingleton<UserDataService>.Instance.PullDataFromServer(() => pulled = true);
		Run(() => pulled);
		// ToArray snapshots the pending list because accepting removes from it. A refused accept
		// shows DialogPanel instead of adding to Active, which also ends the wait.
		foreach (FriendData request in User.Friends.PendingSelfApproval.ToArray())
		{
			SolvaraMonoSingleton<UserDataService>.Instance.AcceptFriendRequest(request);
			Run(() => User.Friends.Active.Contains(request) || SolvaraMonoSingletonPanel<DialogPanel>.Instance.IsShowing);
		}
		// Pending held more requests than the limit, so once Active reaches it the rest is refused
		// and exactly one request is left.
		Assert.Equal(limit, User.Friends.Active.Count);
		Assert.Single(User.Friends.PendingSelfApproval);
		Assert.EndsWith("is full", SolvaraMonoSingletonPanel<DialogPanel>.Instance.DialogBoxText.text);
	}

	#endregion

	#region Units

	[Fact]
	public void SummonFuseEvolveAndSellUnits()
	{
		Accounts.SignUpNewPlayer();
		LoadUnitData();
		var units = SolvaraMonoSingleton<UserUnitDataService>.Instance;
		UserUnitDataService.GachaReturnData summoned = null;
		units.OnGachaComplete += r => summoned = r;
		// Two orb summons: with 100 orbs at start and a cost of 5 each, 90 would remain.
		units.GachaUnit(UserUnitDataService.GachaType.Orb, 2);
		Run(() => summoned != null);
		Assert.Equal(3, User.Units.Count);
		Assert.Equal(100 - 2 * GameGlobals.OrbGachaCost, User.Currencies.Orbs);
		Assert.Equal(2, User.Records.ServerUpdated.TotalUnitsSummoned);
		// starter is the sign-up unit; the other two come from the summon, in list order.
		UserUnitData starter = User.Units[0], seed = User.Units[1], spare = User.Units[2];

		UserUnitDataService.FuseUnitReturnData fused = null;
		units.OnFusionComplete += r => fused = r;
		units.FuseUnits(starter, new[] { seed });
		Run(() => fused != null);
		// starter had no experience before, so its Exp equals what this fusion added.
		Assert.True(fused.ExpUp > 0);
		Assert.Equal(fused.ExpUp, starter.Exp);
		Assert.DoesNotContain(seed, User.Units);

		UserUnitDataService.EvolveUnitReturnData evolved = null;
		units.OnEvolveComplete += r => evolved = r;
		// Evolves into unit 2 with no materials. The old unit is replaced by a new one that takes
		// its place as leader and in team slot 0.
		units.EvolveUnit(starter, 2, new UserUnitData[0]);
		Run(() => evolved != null);
		Assert.DoesNotContain(starter, User.Units);
		Assert.Equal(2, User.LeaderUnit.UnitNum);
		Assert.Equal(evolved.EvolvedUnit.MongoId, User.TeamData[0][0]);

		UserUnitDataService.SellUnitsReturnData sold = null;
		units.OnSellComplete += r => sold = r;
		units.SellUnits(new[] { spare });
		Run(() => sold != null);
		Assert.Equal(new[] { spare.MongoId }, sold.SoldUnitsIds);
		Assert.Single(User.Units);
		AssertWalletMatchesServer();
		// The summon records held on the server count both orb summons.
		Assert.Equal(2 * GameGlobals.OrbGachaCost, User.Records.ServerUpdated.OrbsUsedToSummonUnits);
		Assert.Equal(2, User.Records.ServerUpdated.TotalUnitsSummoned);
	}

	[Fact]
	public void FusionCountsTheMainUnitsElementAndBlessSeeds()
	{
		Accounts.SignUpNewPlayer();
		LoadUnitData();
		var shop = SolvaraMonoSingleton<ShopService>.Instance;
		bool listed = false;
		shop.PullValorShopItems(ok => listed = ok);
		Run(() => listed);
		bool? bought = null;
		// Buys the valor shop unit whose Params[0] is 23 and uses it, the newest unit, as the only
		// fusion material.
		shop.PurchaseValorItem(shop.ValorShopItems.Single(x => x.Reward.Type == RewardData.RewardTypeEnum.Unit && x.Reward.Params[0] == 23), (ok, r) => bought = ok);
		Run(() => bought == true);
		UserUnitData starter = User.Units[0], charm = User.Units.Last();

		UserUnitDataService.FuseUnitReturnData fused = null;
		SolvaraMonoSingleton<UserUnitDataService>.Instance.OnFusionComplete += r => fused = r;
		SolvaraMonoSingleton<UserUnitDataService>.Instance.FuseUnits(starter, new[] { charm });
		Run(() => fused != null);
		// The expected gain is the material's FusionExp times 3, halved with integer division,
		// e.g. 101 * 3 / 2 = 151.
		Assert.Equal(SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(charm.UnitNum).FusionExp * 3 / 2, fused.ExpUp);
		// The material also gives one HP bless, and the pull below shows that the server kept it.
		Assert.Equal(1, starter.HpBless);
		AssertWalletMatchesServer();
		Assert.Equal(1, User.Units[0].HpBless);
	}

	#endregion

	#region Battle tower and arena

	[Fact]
	public void BattleTowerChestOpensOnce()
	{
		Accounts.SignUpNewPlayer();
		var tower = SolvaraMonoSingleton<BattleTowerService>.Instance;
		bool loaded = false;
		// The stage summary is loaded first, so the chest calls act on the current stage.
		tower.GetCurStageSummary(false, ok => loaded = ok);
		Run(() => loaded);
		var replies = new List<BattleTowerService.OpenChestReturnData>();
		// Chest 0 of stage 1 opens with a reward, asking for it again answers null, and chest 1
		// opened as rare answers IsRareChest.
		tower.OpenRewardChest(1, 0, false, replies.Add);
		Run(() => replies.Count == 1);
		tower.OpenRewardChest(1, 0, false, replies.Add);
		Run(() => replies.Count == 2);
		tower.OpenRewardChest(1, 1, true, replies.Add);
		Run(() => replies.Count == 3);
		Assert.NotNull(replies[0].Reward);
		Assert.Null(replies[1]);
		Assert.True(replies[2].IsRareChest);
		// The record keeps each chest index once, in order: {0, 1}.
		Assert.Equal(new[] { 0, 1 }, tower.OpenedChests["1"]);
		AssertWalletMatchesServer();
	}

	[Fact]
	public void ArenaOpponentsArePulledAndRefreshedForATicket()
	{
		Accounts.SignUpNewPlayer();
		var arena = SolvaraMonoSingleton<ArenaService>.Instance;
		int calls = 0;
		// false asks for the current list without paying.
		arena.GetArenaOpponents(false, () => calls++);
		Run(() => calls == 1);
		Assert.Equal(3, arena.OpponentList.Count);
		Assert.DoesNotContain(arena.OpponentList, o => o.MongoId == User.MongoId);
		Assert.True(arena.MyRank > 0);
		int tickets = User.Currencies.ArenaTickets;
		// true refreshes the list and costs one arena ticket.
		arena.GetArenaOpponents(true, () => calls++);
		Run(() => calls == 2);
		Assert.Equal(tickets - 1, User.Currencies.ArenaTickets);
	}

	#endregion
}
