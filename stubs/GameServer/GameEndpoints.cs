// Stand-in for the game's web server endpoints (/<endpoint>.php). A request's form carries build, restarts, iv
// and data (the JSON of its fields, AES-encrypted with that iv by the game's SolvaraAES); the answer is what each
// caller reads: "error: ..." (or another plain word such as "duplicate"), plain text, or AES(JSON) with the same
// iv. Accounts are kept in memory and start from the data set (GameData); runs that share a StatePath take turns on
// it (a lock file) and read it again after another run's change. A plain stand-in: it keeps the state
// the replies need, and the records the game counts and reads back at its next start, and no more game rules than
// the game's own code shows; store receipts are never accepted.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace GameServer
{
	public static class GameEndpoints
	{
		public class Reply
		{
			public byte[] Body;
			public string ContentType;
		}

		/// <summary>A refusal the caller reads as a failure: answered "error: " + message.</summary>
		class Refusal : Exception
		{
			public Refusal(string message) : base(message) { }
		}

		/// <summary>What the server keeps of an account besides its UserData.</summary>
		class Account
		{
			public UserData User;
			public string Email, Password;
			/// <summary>The stage or tower game started and not yet ended.</summary>
			public string GameId;
			public int ArenaRating = 1000, ArenaWins, CoOpCount;
			public List<ArenaOpponentData> Opponents;
			public ArenaService.ArenaGameData ArenaGame;
			public ArenaOpponentData ArenaOpponent;
		}

		/// <summary>One request: the form, its iv and the decrypted data fields.</summary>
		class Call
		{
			public NameValueCollection Form;
			public string Iv;
			public JObject Data = new JObject();
			public string Str(string key) { return (string)Data[key]; }
			public int Int(string key) { return (int)Data[key]; }
			public T Get<T>(string key) { return Data[key] == null || Data[key].Type == JTokenType.Null ? default(T) : Data[key].ToObject<T>(); }
		}

		/// <summary>Leaves out properties without a setter and a mission's computed CurValue: the client works them
		/// out itself, and their getters read the client's own singletons.</summary>
		class ServerContractResolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				var info = member as PropertyInfo;
				if (info != null && (!info.CanWrite || info.DeclaringType == typeof(MissionData) && info.Name == "CurValue"))
					property.ShouldSerialize = x => false;
				return property;
			}
		}

		const string PNG = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new ServerContractResolver() };
		static readonly object gate = new object();
		static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		static readonly Dictionary<int, List<KeyValuePair<string[], ChatService.ChatMessage>>> chatChannels = new Dictionary<int, List<KeyValuePair<string[], ChatService.ChatMessage>>>();
		static readonly Dictionary<string, KeyValuePair<int, int>> chatReaders = new Dictionary<string, KeyValuePair<int, int>>();
		static readonly Random random = new Random();
		static long idCounter;
		static int referralCounter = 1000;
		/// <summary>A file that keeps the accounts between runs (the start points it into its data folder); null keeps them in memory only.</summary>
		public static string StatePath;
		/// <summary>When this process last read or wrote StatePath: a later change is another run's, read again.</summary>
		static DateTime stateTime;

		/// <summary>The answer of one request, or null for a path the server does not have.</summary>
		public static Reply Answer(string path, NameValueCollection form)
		{
			if (path.EndsWith(".png") || path == "/IAPPackageImg.php" || path == "/screenTransitionTip.php")
				return new Reply { Body = Convert.FromBase64String(PNG), ContentType = "image/png" };
			if (path.StartsWith("/news/"))
				return Text("<html><body><h1>News</h1><p>Welcome, battler!</p></body></html>", "text/html; charset=utf-8");
			if (!path.EndsWith(".php"))
				return null;

			// Some callers add "iv" twice; each copy holds the same vector.
			var call = new Call { Form = form, Iv = form.GetValues("iv") == null ? null : form.GetValues("iv")[0] };
			if (form["data"] != null && call.Iv != null)
				call.Data = JObject.Parse(SolvaraAES.Instance.Decrypt(form["data"], call.Iv));

			string answer;
			lock (gate)
			using (System.IO.FileStream runs = StatePath == null ? null : Lock(StatePath + ".lock"))
			{
				bool first = accounts.Count == 0;
				if (StatePath != null && System.IO.File.Exists(StatePath) && System.IO.File.GetLastWriteTimeUtc(StatePath) != stateTime)
					JsonConvert.PopulateObject(System.IO.File.ReadAllText(StatePath), accounts, settings);
				if (first)
					foreach (UserData seed in GameData.SeedUsers)
						accounts[seed.MongoId] = new Account { User = seed };
				try
				{
					answer = Dispatch(path.Substring(1, path.Length - 5), call);
					if (StatePath != null)
					{
						System.IO.File.WriteAllText(StatePath, JsonConvert.SerializeObject(accounts, settings));
						stateTime = System.IO.File.GetLastWriteTimeUtc(StatePath);
					}
				}
				catch (Refusal refusal)
				{
					answer = "error: " + refusal.Message;
				}
			}
			return answer == null ? null : Text(answer, "text/plain; charset=utf-8");
		}

		/// <summary>The file that one run at a time holds while it answers, as the runs on one folder share its accounts.</summary>
		static System.IO.FileStream Lock(string path)
		{
			for (;;)
			{
				try { return new System.IO.FileStream(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None); }
				catch (System.IO.IOException) { System.Threading.Thread.Sleep(5); }
			}
		}

		static Reply Text(string text, string contentType)
		{
			return new Reply { Body = Encoding.UTF8.GetBytes(text), ContentType = contentType };
		}

		static string Dispatch(string name, Call c)
		{
			Account a;
			UserData u;
			switch (name)
			{
				// General
				case "unixTimestamp": return Now().ToString();
				case "showPolicy": return Server.ShowPolicy ? "true" : "false";
				case "maintenance": return Server.UnderMaintenance ? "true" : "false";
				case "logMisc":
				case "rainbow":
				case "chatBlockUser":
				case "stageCompleteDuel":
				case "unitsSetTeams":
				case "unitsSetLeader":
				case "completeTutorial":
				case "stopAskForReview":
				case "notificationRegistration":
					return General(name, c);
				case "dataVersion": return Enc(c, GameData.Versions);
				case "dataUnits": return EncText(c, GameData.Text("units"));
				case "dataWorlds": return EncText(c, GameData.Text("worlds"));
				case "dataSummonHighlights": return EncText(c, GameData.Text("summonHighlights"));
				case "dataLanguage":
					Language language = c.Get<Language>("preferredLanguage");
					if (accounts.TryGetValue(c.Str("user") ?? "", out a))
						a.User.PreferredLanguage = language;
					return Enc(c, new TranslationData { Version = 1, CurrentLanguage = language, Dictionary = GameData.LanguagePack(language) });
				case "dataIAPItems": return EncText(c, GameData.Text("iapItems"));
				case "dataIAPPackages":
				case "dataIAPPackages_CN":
					return EncText(c, GameData.Text("iapPackages"));
				case "setIAP":
				case "setIAP_CN":
					return "error: invalid purchase. Please contact customer service if you were charged.";

				// Accounts
				case "accountNew": return AccountNew(c);
				case "dataUser":
					a = Me(c);
					a.User.LastLoginTime = Now();
					a.User.CalendarRecords.CalendarRewards = Calendars();
					Tower(a.User);
					return Enc(c, a.User);
				case "accountRename":
					u = Me(c).User;
					if (accounts.Values.Any(x => x.User != u && string.Equals(x.User.Name, c.Str("name"), StringComparison.OrdinalIgnoreCase)))
						return "duplicate";
					if (u.TotalNameChanges > 0)
						PayGems(u, 100);
					u.Name = c.Str("name");
					u.TotalNameChanges++;
					return EncText(c, u.Name);
				case "accountDelete":
					accounts.Remove(Me(c).User.MongoId);
					return "true";
				case "accountFbLink":
					u = Me(c).User;
					if (accounts.Values.Any(x => x.User != u && x.User.FacebookId == c.Str("fbId")))
						throw new Refusal("this Facebook account is linked to another game account");
					u.FacebookId = c.Str("fbId");
					return "success";
				case "accountFbRestore":
					return EncText(c, Find(x => x.User.FacebookId == c.Str("fbId"), "no game account is linked to this Facebook account").User.MongoId);
				case "accountFenroRiaLink":
					u = Me(c).User;
					if (accounts.Values.Any(x => x.User != u && x.User.FenroRiaId == c.Int("fenroRiaId")))
						throw new Refusal("this FenroRia account is linked to another game account");
					u.FenroRiaId = c.Int("fenroRiaId");
					return "success";
				case "accountFenroRiaRestore":
					return EncText(c, Find(x => x.User.FenroRiaId > 0 && x.User.FenroRiaId.ToString() == c.Str("fenroRiaId"), "no game account is linked to this FenroRia account").User.MongoId);
				case "accountPasswordRestore":
					return EncText(c, Find(x => x.Password != null && x.User.Name == c.Str("userName") && x.Password == c.Str("password"), "wrong user name or password").User.MongoId);
				case "accountPasswordForget":
					a = Find(x => x.Email != null && x.User.Name == c.Str("userName") && x.Email == c.Str("email"), "no account has this name and email");
					return "Your password has been sent to " + a.Email + ".";
				case "accountClaimReferral": return ClaimReferral(c);

				// Friends
				case "friendGetList":
					u = Me(c).User;
					foreach (FriendData friend in u.Friends.Active.Concat(u.Friends.PendingOtherApproval).Concat(u.Friends.PendingSelfApproval))
					{
						if (accounts.TryGetValue(friend.MongoId, out a))
						{
							friend.Name = a.User.Name;
							friend.Exp = a.User.Progression.Exp;
							friend.LeaderUnit = a.User.LeaderUnit;
							friend.LastLoginTime = a.User.LastLoginTime;
						}
					}
					return Enc(c, u.Friends);
				case "userSearchAsFriendData":
					return Enc(c, FriendOf(Find(x => x.User.Name == c.Str("userName"), "user not found").User));
				case "friendSearchAndAdd":
					a = Find(x => x.User.Name == c.Str("friendName"), "user not found");
					u = Find(x => x.User.Name == c.Str("userName"), "invalid user").User;
					CheckFriendLimit(u);
					AddFriendRequest(u, a.User);
					return Enc(c, FriendOf(a.User));
				case "friendRequest":
					u = Me(c).User;
					CheckFriendLimit(u);
					AddFriendRequest(u, Other(c.Str("friendId")).User);
					return "success";
				case "friendAccept":
					u = Me(c).User;
					FriendData request = u.Friends.PendingSelfApproval.Find(x => x.MongoId == c.Str("friendId"));
					if (request == null)
						throw new Refusal("no such friend request");
					a = Other(request.MongoId);
					CheckFriendLimit(u);
					CheckFriendLimit(a.User);
					u.Friends.PendingSelfApproval.Remove(request);
					u.Friends.Active.Add(request);
					a.User.Friends.PendingOtherApproval.RemoveAll(x => x.MongoId == u.MongoId);
					a.User.Friends.Active.Add(FriendOf(u));
					return "success";
				case "friendRemove":
					u = Me(c).User;
					RemoveFriend(u, c.Str("friendId"));
					if (accounts.TryGetValue(c.Str("friendId"), out a))
						RemoveFriend(a.User, u.MongoId);
					return "success";
				case "friendSendOrbs":
					// The sender gets the orbs FriendListPanel shows: 15 within the orb summon event, else 5.
					u = Me(c).User;
					Other(c.Str("friend"));
					u.Currencies.Orbs += Now() > u.OrbSummonEventStartTimestamp && Now() <= u.OrbSummonEventEndTimestamp ? 15 : 5;
					u.Records.ServerUpdated.FriendOrbsTotalTimeSent++;
					foreach (FriendData friend in u.Friends.Active.Where(x => x.MongoId == c.Str("friend")))
						friend.LastOrbSendTime = Now();
					return Enc(c, new UserDataService.SendFriendOrbReturnData { CurrentOrbs = u.Currencies.Orbs, SentTime = Now() });
				case "friendSearchFbList":
					string[] fbIds = c.Get<string[]>("fbIds") ?? new string[0];
					return Enc(c, accounts.Values.Where(x => x.User.FacebookId != null && fbIds.Contains(x.User.FacebookId)).Select(x => FriendOf(x.User)).ToArray());
				case "facebookInvite":
					u = Me(c).User;
					var invites = new Dictionary<string, int>();
					foreach (string invited in c.Get<string[]>("names") ?? new string[0])
					{
						if (!u.FbFriendInviteTimestamp.ContainsKey(invited))
							invites[invited] = u.FbFriendInviteTimestamp[invited] = Now();
					}
					u.Records.ServerUpdated.TotalFriendsInvited += invites.Count;
					return Enc(c, new UserDataService.FacebookInviteReturnData { NewInvites = invites });

				// Stages
				case "stageStartSinglePlayer":
				case "stageStartCoop":
					return StageStart(c, name == "stageStartCoop");
				case "stageComplete":
					a = Me(c);
					if (a.GameId == null || a.GameId != c.Str("gameId"))
						throw new Refusal("invalid game");
					a.GameId = null;
					if (c.Get<bool>("hasPreReq"))
						a.User.Progression.StagesCleared[c.Str("stage")] = Now();
					UserUnitData[] captured = ApplyEarnings(a.User, c.Get<JObject>("earnings"));
					// Counted as CompleteGame counts a clear: by the stage's world ("world-chapter-stage") and the mode.
					WorldData stageWorld = Array.Find(GameData.Worlds, x => x.Id.ToString() == c.Str("stage").Split('-')[0]);
					if (stageWorld != null && stageWorld.Type == WorldTypeEnum.Story)
						a.User.Records.ServerUpdated.AdvStagesCleared++;
					else if (stageWorld != null && stageWorld.Type == WorldTypeEnum.Event)
						a.User.Records.ServerUpdated.EventStagesCleared++;
					if (c.Get<GameModeEnum>("mode") == GameModeEnum.Coop)
						a.User.Records.ServerUpdated.CoopModeCleared++;
					a.User.Records.ClientUpdated = c.Get<UserRecordsClientUpdated>("clientRecords") ?? a.User.Records.ClientUpdated;
					return Enc(c, new UserDataService.EndGameReturnData { StaminaLeft = a.User.Currencies.Stamina, LastStamRegen = a.User.Currencies.LastStamRegen, UnitsCaptured = captured });
				case "stageQuit":
					a = Me(c);
					a.GameId = null;
					a.User.Records.ClientUpdated = c.Get<UserRecordsClientUpdated>("records") ?? a.User.Records.ClientUpdated;
					return "success";
				case "stageRevive":
					u = Me(c).User;
					int reviveCost = GameGlobals.ReviveCost(c.Int("reviveCount"));
					if (u.Currencies.Gems < reviveCost)
						return "insufficient gems";
					u.Currencies.Gems -= reviveCost;
					return Enc(c, u.Currencies);
				case "resetChapterLimitedDuration":
					u = Me(c).User;
					WorldData world = Array.Find(GameData.Worlds, x => x.Id == c.Int("worldId"));
					ChapterData chapter = world == null ? null : Array.Find(world.Chapters, x => x.Id == c.Int("chapterId"));
					if (chapter == null)
						throw new Refusal("no such chapter");
					PayGems(u, chapter.LimitedDurationResetCost);
					u.LimitedDurationChapterStartTime.Remove(world.Id + "-" + chapter.Id);
					return Enc(c, new UserDataService.ResetChapterReturnObject { GemsLeft = u.Currencies.Gems, LimitedDurationChapterStartTime = u.LimitedDurationChapterStartTime });
				case "coOpRankingListGet":
					Me(c);
					return Enc(c, Ranked(x => x.CoOpCount).Select(x => new CoOpRankedUserData { MongoId = x.Value.User.MongoId, Name = x.Value.User.Name, Rank = x.Key, LastVictoriousTeam = Team(x.Value.User), NumOfCoOp = x.Value.CoOpCount }).ToList());

				// Calendar
				case "calendarClaim": return CalendarClaim(c);
				case "newBattlerGiftClaim":
					u = Me(c).User;
					int gifts = u.CalendarRecords.NumOfNewBattlerGiftsCollected;
					if (gifts >= GameData.NewBattlerGifts.Length || Day(u.CalendarRecords.LastGiftCollectionTimestamp) == Day(Now()))
						throw new Refusal("no gift to collect today");
					AddMail(u, "New Battler Gift", "Day " + (gifts + 1) + " of your new battler gifts.", GameData.NewBattlerGifts[gifts]);
					u.CalendarRecords.NumOfNewBattlerGiftsCollected = gifts + 1;
					u.CalendarRecords.LastGiftCollectionTimestamp = Now();
					return EncText(c, (gifts + 1).ToString());

				// Mail
				case "mailGetList": return Enc(c, Me(c).User.Mail);
				case "mailAccept": return MailAccept(c);

				// Units
				case "unitsLevelUp": return UnitsLevelUp(c);
				case "unitsEvolve": return UnitsEvolve(c);
				case "unitsSell": return UnitsSell(c);
				case "gachaGems":
				case "gachaOrbs":
					return Gacha(c, name == "gachaGems");
				case "shardSummon":
					u = Me(c).User;
					string shardKey = c.Int("unitNum").ToString();
					int pieces;
					u.Shards.TryGetValue(shardKey, out pieces);
					if (pieces < 100)
						throw new Refusal("not enough shards");
					u.Shards[shardKey] = pieces - 100;
					CountUnit(u.Records.ServerUpdated, c.Int("unitNum"), false);
					return Enc(c, new UserUnitDataService.ShardSummonReturnData { Unit = AddUnit(u, c.Int("unitNum"), random.Next(1, 9)), PiecesLeft = pieces - 100 });

				// Shop
				case "shopCoinsItemsList": return EncText(c, GameData.Text("coinShop"));
				case "shopValorItemsList": return EncText(c, GameData.Text("valorShop"));
				case "shopBuyCoinItem":
					u = Me(c).User;
					CoinShopItem coinItem = GameData.CoinShop.Find(x => x.ItemId == c.Str("itemId"));
					if (coinItem == null)
						throw new Refusal("no such item");
					PayGems(u, coinItem.Price);
					u.Currencies.Coins += coinItem.Coins;
					u.Records.ServerUpdated.TotalCoinsGained += coinItem.Coins;
					return Enc(c, new ShopService.ValorItemPurchaseReturnData { Currencies = u.Currencies });
				case "shopBuyValorItem": return ShopBuyValorItem(c);
				case "shopRestoreStam":
					u = Me(c).User;
					PayGems(u, GameGlobals.StaminaRefillCost);
					u.Currencies.Stamina = Math.Max(u.Currencies.Stamina, UserCurrencies.GetMaxStaminaAtLvl(u.Progression.CalculateCurLvl()));
					return Enc(c, u.Currencies);
				case "shopRestoreArenaTickets":
					u = Me(c).User;
					PayGems(u, GameGlobals.ArenaStaminaRefillCost);
					u.Currencies.ArenaTickets = Math.Max(u.Currencies.ArenaTickets, GameGlobals.ArenaStaminaCap);
					return Enc(c, u.Currencies);
				case "shopBoxSpace":
					u = Me(c).User;
					PayGems(u, GameGlobals.BoxExpandCost);
					u.Currencies.BoxSpace += 5;
					return Enc(c, u.Currencies);

				// Missions
				case "missionClaimDaily":
				case "achievementClaim":
				case "missionClaimEvent":
					return ClaimMissions(c, name);

				// Battle tower
				case "battleTowerCurStageGet": return Enc(c, Tower(Me(c).User));
				case "battleTowerStageStart": return TowerStageStart(c);
				case "battleTowerStageEnd": return TowerStageEnd(c);
				case "battleTowerOpenChest": return TowerOpenChest(c);
				case "battleTowerResetFatigue":
					u = Me(c).User;
					PayGems(u, GameGlobals.BattleTowerRemoveFatigueGemReq);
					Tower(u).UsedUnits.Remove(c.Str("unitId"));
					return Enc(c, new BattleTowerService.ResetFatigueReturnData { GemsLeft = u.Currencies.Gems, UsedUnits = u.BattleTower.UsedUnits });
				case "battleTowerRankingListGet":
				case "battleTowerAllTimeRankingListGet":
					return TowerRankings(c, name == "battleTowerAllTimeRankingListGet");
				case "battleTowerRewardPoolGet": return Enc(c, GameData.BattleTower.RewardPool);

				// Arena
				case "arenaRewardListGet": return Enc(c, GameData.ArenaLeagues);
				case "arenaRankingListGet":
				case "arenaOpponentListGet":
					return ArenaList(c, name == "arenaOpponentListGet");
				case "arenaPrevRankingListGet":
					Me(c);
					return Enc(c, Ranked(x => x.ArenaRating).Take(3).Select(x => new ArenaHallOfFamerData { MongoId = x.Value.User.MongoId, Name = x.Value.User.Name, Rank = x.Key, LastVictoriousTeam = Team(x.Value.User), ArenaWins = x.Value.ArenaWins, Rating = x.Value.ArenaRating, League = League(x.Key, x.Value.ArenaRating) }).ToList());
				case "arenaDefenseTeamGet":
					Me(c);
					return Enc(c, Team(Other(c.Str("searchId")).User));
				case "arenaStageStart": return ArenaStageStart(c);
				case "arenaStageEnd": return ArenaStageEnd(c);

				// Chat (answered in plain JSON)
				case "chatGet": return Chat(c, c.Str("userName"), c.Int("channel"), null);
				case "chatSendNGet":
					var message = new ChatService.ChatMessage { Msg = c.Str("msg"), Sender = c.Str("userName"), Type = c.Get<ChatService.ChatMessageTypeEnum>("chatType"), MicroTS = (float)(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % 100000000) / 1000f };
					return Chat(c, c.Str("userName"), c.Int("channel"), message);
			}
			return null;
		}

		#region Helpers

		static int Now() { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

		static int Day(int timestamp) { return timestamp / 86400; }

		/// <summary>A new 24-digit id whose first 8 hex digits are the time of creation, as the client reads them.</summary>
		static string NewId() { return Now().ToString("x8") + Environment.ProcessId.ToString("x6") + (++idCounter).ToString("x10"); }

		static string Enc(Call c, object value) { return EncText(c, JsonConvert.SerializeObject(value, settings)); }

		static string EncText(Call c, string text) { return SolvaraAES.Instance.Encrypt(text, c.Iv); }

		/// <summary>The caller's account ("user"), with its stamina and arena tickets regenerated up to now.</summary>
		static Account Me(Call c)
		{
			Account a;
			if (c.Str("user") == null || !accounts.TryGetValue(c.Str("user"), out a))
				throw new Refusal("invalid user");
			UserCurrencies currencies = a.User.Currencies;
			int now = Now();
			int maxStamina = UserCurrencies.GetMaxStaminaAtLvl(a.User.Progression.CalculateCurLvl());
			int gained = Math.Max(0, now - currencies.LastStamRegen) / GameGlobals.LifeGainInterval;
			currencies.LastStamRegen = currencies.Stamina + gained >= maxStamina ? now : currencies.LastStamRegen + gained * GameGlobals.LifeGainInterval;
			if (currencies.Stamina < maxStamina)
				currencies.Stamina = Math.Min(maxStamina, currencies.Stamina + gained);
			gained = Math.Max(0, now - currencies.LastArenaTicketsRefresh) / GameGlobals.ArenaStaminaGainInterval;
			currencies.LastArenaTicketsRefresh = currencies.ArenaTickets + gained >= GameGlobals.ArenaStaminaCap ? now : currencies.LastArenaTicketsRefresh + gained * GameGlobals.ArenaStaminaGainInterval;
			if (currencies.ArenaTickets < GameGlobals.ArenaStaminaCap)
				currencies.ArenaTickets = Math.Min(GameGlobals.ArenaStaminaCap, currencies.ArenaTickets + gained);
			return a;
		}

		static Account Other(string id)
		{
			Account a;
			if (id == null || !accounts.TryGetValue(id, out a))
				throw new Refusal("user not found");
			return a;
		}

		static Account Find(Func<Account, bool> match, string refusal)
		{
			Account a = accounts.Values.FirstOrDefault(match);
			if (a == null)
				throw new Refusal(refusal);
			return a;
		}

		static void PayGems(UserData u, int gems)
		{
			if (u.Currencies.Gems < gems)
				throw new Refusal("not enough gems");
			u.Currencies.Gems -= gems;
		}

		static void PayCoins(UserData u, int coins)
		{
			if (u.Currencies.Coins < coins)
				throw new Refusal("not enough coins");
			u.Currencies.Coins -= coins;
			u.Records.ServerUpdated.TotalCoinsUsed += coins;
		}

		static UserUnitData AddUnit(UserData u, int unitNum, int attrType)
		{
			var unit = new UserUnitData { MongoId = NewId(), UnitNum = unitNum, AttrType = (AttributeTypeEnum)attrType };
			u.Units.Add(unit);
			u.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(unitNum);
			u.Records.ServerUpdated.TotalUnitsEverOwned++;
			return unit;
		}

		/// <summary>Units of a user by id; a missing one is refused.</summary>
		static List<UserUnitData> UnitsOf(UserData u, IEnumerable<string> ids)
		{
			var units = new List<UserUnitData>();
			foreach (string id in ids ?? new string[0])
			{
				UserUnitData unit = u.GetUnitById(id);
				if (unit == null)
					throw new Refusal("no such unit");
				units.Add(unit);
			}
			return units;
		}

		/// <summary>Takes units out of the inventory and out of every team slot.</summary>
		static void RemoveUnits(UserData u, List<UserUnitData> units)
		{
			foreach (UserUnitData unit in units)
			{
				u.Units.Remove(unit);
				foreach (string[] team in u.TeamData)
					for (int i = 0; i < team.Length; i++)
						if (team[i] == unit.MongoId)
							team[i] = null;
			}
		}

		/// <summary>The active team's units, with null for empty slots (UserData.GetTeam reads the client's user).</summary>
		static UserUnitData[] Team(UserData u)
		{
			return u.TeamData[u.ActiveTeamIndex].Select(id => id == null ? null : u.GetUnitById(id)).ToArray();
		}

		static int Lvl(UserUnitData unit)
		{
			UnitData data = GameData.Unit(unit.UnitNum);
			return unit.CalculateCurLvl(data.ExpCurve, data.MaxLvl);
		}

		/// <summary>Grants one reward: currencies, units (Params: unit number, attribute type) or shards (Params: unit
		/// number). New units and shards are also collected for the reply.</summary>
		static void Grant(UserData u, RewardData r, List<UserUnitData> units, Dictionary<string, int> shards)
		{
			UserCurrencies currencies = u.Currencies;
			switch (r.Type)
			{
				case RewardData.RewardTypeEnum.Coin: currencies.Coins += r.Qty; u.Records.ServerUpdated.TotalCoinsGained += r.Qty; break;
				case RewardData.RewardTypeEnum.Orb: currencies.Orbs += r.Qty; u.Records.ServerUpdated.TotalOrbsGained += r.Qty; break;
				case RewardData.RewardTypeEnum.Gem: currencies.Gems += r.Qty; break;
				case RewardData.RewardTypeEnum.Stamina: currencies.Stamina += r.Qty; break;
				case RewardData.RewardTypeEnum.BoxSpace: currencies.BoxSpace += r.Qty; break;
				case RewardData.RewardTypeEnum.ArenaTicket: currencies.ArenaTickets += r.Qty; break;
				case RewardData.RewardTypeEnum.ValorPoint: currencies.ValorPoints += r.Qty; break;
				case RewardData.RewardTypeEnum.Shard:
					string key = r.Params[0].ToString();
					int have;
					u.Shards.TryGetValue(key, out have);
					u.Shards[key] = have + r.Qty;
					shards.TryGetValue(key, out have);
					shards[key] = have + r.Qty;
					break;
				case RewardData.RewardTypeEnum.Unit:
				case RewardData.RewardTypeEnum.PremiumSummon:
				case RewardData.RewardTypeEnum.RarePremiumSummon:
					for (int i = 0; i < r.Qty; i++)
						units.Add(AddUnit(u, r.Params[0], r.Params.Length > 1 ? r.Params[1] : (int)AttributeTypeEnum.Balance));
					break;
			}
		}

		static void AddMail(UserData u, string title, string body, RewardData reward)
		{
			u.Mail.Add(new MailData { MongoId = NewId(), Title = title, Body = body, Reward = reward });
		}

		/// <summary>Counts a summoned or captured unit, in all and by its element, as the client's services do.</summary>
		static void CountUnit(UserRecordsServerUpdated records, int unitNum, bool captured)
		{
			if (captured) records.TotalUnitsCaptured++; else records.TotalUnitsSummoned++;
			switch (GameData.Unit(unitNum).Elem)
			{
				case ElementEnum.Fire: if (captured) records.FireUnitsCaptured++; else records.FireUnitsSummoned++; break;
				case ElementEnum.Water: if (captured) records.WaterUnitsCaptured++; else records.WaterUnitsSummoned++; break;
				case ElementEnum.Nature: if (captured) records.GrassUnitsCaptured++; else records.GrassUnitsSummoned++; break;
				case ElementEnum.Light: if (captured) records.LightUnitsCaptured++; else records.LightUnitsSummoned++; break;
				case ElementEnum.Dark: if (captured) records.DarkUnitsCaptured++; else records.DarkUnitsSummoned++; break;
			}
		}

		/// <summary>Refuses a friend more for a user whose friend list already holds FriendLimit friends.</summary>
		static void CheckFriendLimit(UserData u)
		{
			if (u.Friends.Active.Count >= u.FriendLimit)
				throw new Refusal("the friend list of " + u.Name + " is full");
		}

		static FriendData FriendOf(UserData u)
		{
			return new FriendData { MongoId = u.MongoId, Name = u.Name, FacebookId = u.FacebookId, Exp = u.Progression.Exp, LeaderUnit = u.LeaderUnit, LastLoginTime = u.LastLoginTime, RequestTime = Now() };
		}

		static bool IsRelated(UserData u, string id)
		{
			return u.Friends.Active.Concat(u.Friends.PendingOtherApproval).Concat(u.Friends.PendingSelfApproval).Any(x => x.MongoId == id);
		}

		static void AddFriendRequest(UserData from, UserData to)
		{
			if (from == to || IsRelated(from, to.MongoId))
				throw new Refusal(to.Name + " is already a friend or requested");
			from.Friends.PendingOtherApproval.Add(FriendOf(to));
			to.Friends.PendingSelfApproval.Add(FriendOf(from));
		}

		static void RemoveFriend(UserData u, string id)
		{
			u.Friends.Active.RemoveAll(x => x.MongoId == id);
			u.Friends.PendingOtherApproval.RemoveAll(x => x.MongoId == id);
			u.Friends.PendingSelfApproval.RemoveAll(x => x.MongoId == id);
		}

		/// <summary>Accounts by a score, highest first, paired with their rank from 1.</summary>
		static IEnumerable<KeyValuePair<int, Account>> Ranked(Func<Account, int> score)
		{
			return accounts.Values.OrderByDescending(score).ThenBy(x => x.User.Name).Select((x, i) => new KeyValuePair<int, Account>(i + 1, x));
		}

		/// <summary>The highest league whose rank and rating are met (as ArenaService.MyLeague).</summary>
		static int League(int rank, int rating)
		{
			List<ArenaWeeklyRewards> leagues = GameData.ArenaLeagues;
			for (int i = leagues.Count - 1; i >= 0; i--)
				if ((rank <= leagues[i].ReqRank || leagues[i].ReqRank == 0) && rating >= leagues[i].ReqRating)
					return i;
			return 0;
		}

		/// <summary>Adds a stage's earnings as the client adds them (coins, gems, orbs, experience) and keeps its
		/// captured units, which get ids; the records count them as the client's services do.</summary>
		static UserUnitData[] ApplyEarnings(UserData u, JObject earnings)
		{
			var captured = new List<UserUnitData>();
			if (earnings != null)
			{
				int coins = (int?)earnings["CoinsEarned"] ?? 0, gems = (int?)earnings["GemsEarned"] ?? 0, orbs = (int?)earnings["OrbsEarned"] ?? 0;
				u.Currencies.Coins += coins;
				u.Currencies.Gems += gems;
				u.Currencies.Orbs += orbs;
				u.Progression.Exp += (int?)earnings["PlayerExpEarned"] ?? 0;
				UserRecordsServerUpdated records = u.Records.ServerUpdated;
				records.TotalCoinsGained += coins;
				records.CoinsFromStages += coins;
				records.TotalOrbsGained += orbs;
				records.GemsFromStages += gems;
				records.TotalEventTokensGained += (int?)earnings["EventTokensEarned"] ?? 0;
				foreach (UserUnitData unit in earnings["CapturedUnits"] == null ? new List<UserUnitData>() : earnings["CapturedUnits"].ToObject<List<UserUnitData>>())
				{
					UserUnitData added = AddUnit(u, unit.UnitNum, (int)unit.AttrType);
					added.Exp = unit.Exp;
					captured.Add(added);
					CountUnit(records, unit.UnitNum, true);
				}
			}
			return captured.ToArray();
		}

		#endregion

		#region Endpoints

		static string General(string name, Call c)
		{
			if (name == "logMisc" || name == "chatBlockUser")
				return "success";
			UserData u = Me(c).User;
			switch (name)
			{
				case "rainbow":
					if (!u.Rainbow.Contains(c.Int("type")))
						u.Rainbow.Add(c.Int("type"));
					break;
				case "unitsSetTeams":
					u.ActiveTeamIndex = int.Parse(c.Str("activeTeamIndex"));
					u.TeamData = c.Get<string[][]>("teamData");
					u.LockedUnits = (c.Get<string[]>("lockData") ?? new string[0]).ToList();
					break;
				case "unitsSetLeader":
					u.LeaderUnit = UnitsOf(u, new[] { c.Str("unitId") })[0];
					break;
				case "completeTutorial":
					u.Progression.TutorialClearedTimestamp = c.Int("tutorialCompleteTime");
					break;
				case "stageCompleteDuel":
					u.Records.ServerUpdated.LiveDuelAttempted++;
					u.Records.ServerUpdated.LiveDuelStagesWon += c.Int("wasMatchWon");
					break;
				case "stopAskForReview":
					u.StopAskForReview = true;
					break;
				case "notificationRegistration":
					return EncText(c, "success");
			}
			return "success";
		}

		/// <summary>A new account from the template newUser.json with the chosen starter unit as leader. Another
		/// battler's friend request waits for it, so there is one to accept.</summary>
		static string AccountNew(Call c)
		{
			string name = c.Str("name");
			if (string.IsNullOrWhiteSpace(name))
				throw new Refusal("please choose a name");
			if (accounts.Values.Any(x => string.Equals(x.User.Name, name, StringComparison.OrdinalIgnoreCase)))
				return "duplicate";

			UserData u = GameData.Read<UserData>("newUser");
			u.MongoId = NewId();
			u.Name = name;
			u.FacebookId = c.Str("fbId") == "0" ? null : c.Str("fbId");
			u.FenroRiaId = c.Get<int>("fenroRiaId");
			u.PreferredLanguage = c.Get<Language>("preferredLanguage");
			u.ReferralId = (++referralCounter).ToString();
			u.CreationTime = u.LastLoginTime = u.Currencies.LastStamRegen = u.Currencies.LastArenaTicketsRefresh = Now();
			UserUnitData starter = AddUnit(u, c.Int("unit"), (int)AttributeTypeEnum.Balance);
			u.LeaderUnit = starter;
			u.TeamData[0][0] = starter.MongoId;
			MissionService.RequestMissionReturnData missions = GameData.Read<MissionService.RequestMissionReturnData>("missions");
			u.DailyMissions = missions.DailyMissions.ToList();
			u.LifetimeMissions = missions.LifetimeMissions.ToList();
			u.EventMissions = missions.EventMissions.ToList();
			u.CalendarRecords.CalendarRewards = Calendars();
			foreach (MailData mail in u.Mail)
				mail.MongoId = NewId();

			accounts[u.MongoId] = new Account { User = u, Email = c.Str("email"), Password = c.Str("password") };
			Account battler;
			if (accounts.TryGetValue(GameData.SeedUsers[0].MongoId, out battler))
				AddFriendRequest(battler.User, u);
			// A few strangers to bring along before the first stage start hands out more.
			u.Strangers.AddRange(accounts.Values.Where(x => x.User != u && !IsRelated(u, x.User.MongoId)).Take(3).Select(x => FriendOf(x.User)));
			return EncText(c, u.MongoId);
		}

		/// <summary>A referral code is another account's promo code (see UserData.GeneratePromoCode); it pays 50 gems
		/// once per account.</summary>
		static string ClaimReferral(Call c)
		{
			UserData u = Me(c).User;
			if (u.ReferralClaimed)
				throw new Refusal("a referral code was already used on this account");
			Account referrer = Find(x => x.User != u && string.Equals(c.Str("code"), "A" + Base36Encoder.Base36Encode(ulong.Parse(x.User.ReferralId)) + Base36Encoder.Hash(ulong.Parse(x.User.ReferralId)), StringComparison.OrdinalIgnoreCase), "invalid code");
			u.ReferralClaimed = true;
			u.Currencies.Gems += 50;
			referrer.User.ReferralCount++;
			return Enc(c, new UserDataService.PromoCodeReturnData { Currencies = new UserCurrencies { Gems = 50 }, Text = "You received 50 gems from " + referrer.User.Name + "'s code!", MongoId = referrer.User.MongoId });
		}

		/// <summary>Takes the stage's stamina and starts a game. A helper brought earns 2 orbs; single player also gets
		/// a few strangers (battlers not yet friends) to pick from next time. The records count the start.</summary>
		static string StageStart(Call c, bool coOp)
		{
			Account a = Me(c);
			UserData u = a.User;
			int worldId = int.Parse(c.Str("world")), chapterId = int.Parse(c.Str("chapter"));
			StageData stage = GameData.Stage(worldId, chapterId, c.Str("stage"));
			if (stage == null)
				throw new Refusal("no such stage");
			if (u.Currencies.Stamina < stage.StaminaReq)
				throw new Refusal("not enough stamina");
			u.Currencies.Stamina -= stage.StaminaReq;
			int orbsEarned = c.Str("friendId") != null ? 2 : 0;
			u.Currencies.Orbs += orbsEarned;
			a.GameId = NewId();
			u.Records.ServerUpdated.TotalStaminaUsed += stage.StaminaReq;
			if (coOp)
			{
				a.CoOpCount++;
				u.Records.ServerUpdated.CoopModeAttempted++;
				// the partners play the same game and end it themselves
				foreach (string uid in c.Get<string[]>("playersUid") ?? new string[0])
					if (uid != u.MongoId && accounts.ContainsKey(uid))
					{
						accounts[uid].GameId = a.GameId;
						accounts[uid].CoOpCount++;
						accounts[uid].User.Records.ServerUpdated.CoopModeAttempted++;
					}
			}

			FriendData[] strangers = coOp ? new FriendData[0] : accounts.Values.Where(x => x.User != u && !IsRelated(u, x.User.MongoId)).Take(3).Select(x => FriendOf(x.User)).ToArray();
			// As StartSinglePlayerGame counts it: strangers handed out count a stranger used, else the friend brought.
			if (strangers.Length > 0)
				u.Records.ServerUpdated.StrangersUsed++;
			else if (!coOp && c.Str("friendId") != null)
				u.Records.ServerUpdated.FriendsUsed++;
			return Enc(c, new UserDataService.StartGameReturnData
			{
				WorldId = worldId, ChapterId = chapterId, StageData = stage, StaminaLeft = u.Currencies.Stamina, LastStamRegen = u.Currencies.LastStamRegen,
				RandomSeed = random.Next(), OrbsEarned = orbsEarned, GameInstanceId = a.GameId, Strangers = strangers
			});
		}

		/// <summary>The data set's calendars, its "0-0" one (any month) as the calendar of the server's current month:
		/// year, month and the "year-month" id that UserData.FindCalendarRewards looks for.</summary>
		static CalendarData[] Calendars()
		{
			DateTime now = DateTimeOffset.FromUnixTimeSeconds(Now()).UtcDateTime;
			CalendarData[] calendars = GameData.Read<CalendarData[]>("calendar");
			foreach (CalendarData calendar in calendars.Where(x => x.Id == "0-0"))
			{
				calendar.Year = now.Year;
				calendar.Month = now.Month;
				calendar.Id = now.Year + "-" + now.Month;
			}
			return calendars;
		}

		/// <summary>One reward a day from the month's calendar (its id is "year-month"), sent as mail; the answer is
		/// the number collected this month.</summary>
		static string CalendarClaim(Call c)
		{
			UserData u = Me(c).User;
			CalendarData calendar = Array.Find(Calendars(), x => x.Id == c.Str("calendarId"));
			if (calendar == null)
				throw new Refusal("no such calendar");
			CalendarRecords records = u.CalendarRecords;
			DateTime last = DateTimeOffset.FromUnixTimeSeconds(records.LastCalendarCollectionTimestamp).UtcDateTime;
			int collected = last.Year == c.Int("year") && last.Month == c.Int("month") ? records.NumOfCalendarCollectionThisMonth : 0;
			if (Day(records.LastCalendarCollectionTimestamp) == Day(Now()) || collected >= calendar.CalendarReward.Length)
				throw new Refusal("today's reward is already collected");
			AddMail(u, "Daily Reward", "Your calendar reward for day " + (collected + 1) + ".", calendar.CalendarReward[collected].Reward);
			records.NumOfCalendarCollectionThisMonth = collected + 1;
			records.LastCalendarCollectionTimestamp = Now();
			return EncText(c, (collected + 1).ToString());
		}

		static string MailAccept(Call c)
		{
			UserData u = Me(c).User;
			var units = new List<UserUnitData>();
			var shards = new Dictionary<string, int>();
			foreach (string id in c.Get<string[]>("mailIds") ?? new string[0])
			{
				MailData mail = u.Mail.Find(x => x.MongoId == id);
				if (mail == null)
					throw new Refusal("mail not found");
				if (mail.Reward != null)
					Grant(u, mail.Reward, units, shards);
				u.Mail.Remove(mail);
			}
			return Enc(c, new MailService.AcceptMailReturnData { NewUnits = units.ToArray(), Currencies = u.Currencies, Shards = shards });
		}

		/// <summary>Fusion as FusionPanel counts it: each seed costs 10 coins per level of the main unit (below its
		/// max level) and of the seed, and gives its FusionExp plus 60% of its experience, half as much again for a seed
		/// of the main unit's element. Seeds of max level 1 whose first passive is a Blessing raise the main unit's
		/// blessing of its attribute, lowest rarity first, while all its blessings stay below the Blessing's cap; a
		/// Purify seed takes the blessings it had away.</summary>
		static string UnitsLevelUp(Call c)
		{
			UserData u = Me(c).User;
			UserUnitData main = UnitsOf(u, new[] { c.Str("unitId") })[0];
			List<UserUnitData> seeds = UnitsOf(u, c.Get<string[]>("seedIds"));
			if (seeds.Count == 0 || seeds.Contains(main))
				throw new Refusal("invalid fusion");
			UnitData mainData = GameData.Unit(main.UnitNum);
			int mainLvl = Lvl(main), cost = 0, expUp = 0;
			int[] bless = new int[4];
			var blessSeeds = new List<UnitData>();
			foreach (UserUnitData seed in seeds)
			{
				UnitData data = GameData.Unit(seed.UnitNum);
				cost += (mainLvl < mainData.MaxLvl ? mainLvl * 10 : 0) + Lvl(seed) * 10;
				int exp = data.FusionExp + (int)Math.Floor(seed.Exp * 0.6f);
				expUp += data.Elem == mainData.Elem ? (int)Math.Floor(exp * 1.5f) : exp;
				if (data.MaxLvl == 1 && data.Passives.Length > 0 && data.Passives[0].Contains("Bless"))
					blessSeeds.Add(data);
				else if (data.MaxLvl == 1 && data.Passives.Length > 0 && data.Passives[0].Contains("Purify"))
					bless = new[] { -main.HpBless, -main.AtkBless, -main.SpdBless, -main.RecBless };
			}
			int blessings = main.HpBless + main.AtkBless + main.SpdBless + main.RecBless;
			foreach (UnitData data in blessSeeds.OrderBy(x => x.Rarity))
			{
				BlessingPS blessing = GameData.Blessing(data.Passives[0]);
				if (blessings < blessing.BlessMaxLevel)
				{
					blessings++;
					bless[(int)blessing.AttributeType]++;
				}
			}
			PayCoins(u, cost);
			main.Exp += expUp;
			main.HpBless += bless[(int)AttributeEnum.HP];
			main.AtkBless += bless[(int)AttributeEnum.ATK];
			main.SpdBless += bless[(int)AttributeEnum.SPD];
			main.RecBless += bless[(int)AttributeEnum.REC];
			RemoveUnits(u, seeds);
			u.Records.ServerUpdated.LevelUpFusions++;
			u.Records.ServerUpdated.UnitsFusedForLeveling += seeds.Count;
			return Enc(c, new UserUnitDataService.FuseUnitReturnData
			{
				CoinsLeft = u.Currencies.Coins, Multiplier = 1f, ExpUp = expUp,
				HpBlessUp = bless[(int)AttributeEnum.HP], AtkBlessUp = bless[(int)AttributeEnum.ATK], SpdBlessUp = bless[(int)AttributeEnum.SPD], RecBlessUp = bless[(int)AttributeEnum.REC]
			});
		}

		/// <summary>The evolved unit is a new unit (level 1, skills kept) that takes the base unit's team slots and
		/// leadership; the base unit and the materials are used up.</summary>
		static string UnitsEvolve(Call c)
		{
			UserData u = Me(c).User;
			UserUnitData baseUnit = UnitsOf(u, new[] { c.Str("unitId") })[0];
			List<UserUnitData> materials = UnitsOf(u, c.Get<string[]>("seedIds"));
			EvolveData evolve = (GameData.Unit(baseUnit.UnitNum).EvolvedForms ?? new EvolveData[0]).FirstOrDefault(x => x.EvolveToUnitNum == c.Int("evoToUnitNum"));
			if (evolve == null || materials.Contains(baseUnit))
				throw new Refusal("this unit can't evolve so");
			PayCoins(u, evolve.CoinCost);

			UserUnitData evolved = baseUnit.Clone();
			evolved.MongoId = NewId();
			evolved.UnitNum = evolve.EvolveToUnitNum;
			evolved.Exp = 0;
			evolved.Lock = false;
			u.Units.Add(evolved);
			u.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(evolved.UnitNum);
			foreach (string[] team in u.TeamData)
				for (int i = 0; i < team.Length; i++)
					if (team[i] == baseUnit.MongoId)
						team[i] = evolved.MongoId;
			if (u.LeaderUnit == null || u.LeaderUnit.MongoId == baseUnit.MongoId)
				u.LeaderUnit = evolved;
			UserRecordsServerUpdated records = u.Records.ServerUpdated;
			records.EvolveFusions++;
			records.UnitsFusedForEvolution += materials.Count;
			records.TotalUnitsEverOwned++;
			if (GameData.Unit(evolved.UnitNum).Rarity == 4)
				records.Rarity4UnitsEvolved++;
			else if (GameData.Unit(evolved.UnitNum).Rarity == 5)
				records.Rarity5UnitsEvolved++;
			materials.Add(baseUnit);
			RemoveUnits(u, materials);
			return Enc(c, new UserUnitDataService.EvolveUnitReturnData { EvolvedUnit = evolved, LeaderUnit = u.LeaderUnit, CoinsUsed = evolve.CoinCost });
		}

		/// <summary>Each unit sells for its SellValue plus SellValueLvl per level above 1. The caller reads the answer
		/// without an error check, so units it does not have are just left out.</summary>
		static string UnitsSell(Call c)
		{
			UserData u = Me(c).User;
			var sold = new List<UserUnitData>();
			foreach (string id in c.Get<string[]>("unitIds") ?? new string[0])
			{
				UserUnitData unit = u.GetUnitById(id);
				if (unit == null || u.LeaderUnit != null && u.LeaderUnit.MongoId == id)
					continue;
				UnitData data = GameData.Unit(unit.UnitNum);
				int coins = data.SellValue + data.SellValueLvl * (Lvl(unit) - 1);
				u.Currencies.Coins += coins;
				u.Records.ServerUpdated.CoinsFromSellingUnits += coins;
				u.Records.ServerUpdated.TotalCoinsGained += coins;
				sold.Add(unit);
			}
			RemoveUnits(u, sold);
			return Enc(c, new UserUnitDataService.SellUnitsReturnData { SoldUnitsIds = sold.Select(x => x.MongoId).ToArray(), CoinsLeft = u.Currencies.Coins });
		}

		/// <summary>count summons at GameGlobals' cost each, drawn by the weights of the gem or orb pool; the records
		/// count them as GachaUnit does.</summary>
		static string Gacha(Call c, bool gems)
		{
			UserData u = Me(c).User;
			UserRecordsServerUpdated records = u.Records.ServerUpdated;
			int count = Math.Max(1, c.Int("count")), cost = (gems ? GameGlobals.GemGachaCost : GameGlobals.OrbGachaCost) * count;
			if (gems)
			{
				PayGems(u, cost);
				records.GemsUsedToSummonUnits += cost;
			}
			else if (u.Currencies.Orbs < cost)
				throw new Refusal("not enough orbs");
			else
			{
				u.Currencies.Orbs -= cost;
				records.OrbsUsedToSummonUnits += cost;
				records.TotalOrbsUsed += cost;
			}

			KeyValuePair<int, float>[] pool = gems
				? GameData.Gacha.UnitGemGacha.Select(x => new KeyValuePair<int, float>(x.UnitNum, x.Chance)).ToArray()
				: GameData.Gacha.UnitOrbGacha.Select(x => new KeyValuePair<int, float>(x.UnitNum, x.Chance)).ToArray();
			var units = new List<UserUnitData>();
			for (int i = 0; i < count; i++)
			{
				double roll = random.NextDouble() * pool.Sum(x => x.Value);
				KeyValuePair<int, float> drawn = pool.First(x => (roll -= x.Value) < 0 || x.Key == pool[pool.Length - 1].Key);
				units.Add(AddUnit(u, drawn.Key, random.Next(1, 9)));
				CountUnit(records, drawn.Key, false);
			}
			return Enc(c, new UserUnitDataService.GachaReturnData { Units = units.ToArray(), OrbsLeft = u.Currencies.Orbs, GemsLeft = u.Currencies.Gems, CoinsLeft = u.Currencies.Coins });
		}

		/// <summary>Valor items cost valor points and may be bought MaxPurchaseCount times per arena week.</summary>
		static string ShopBuyValorItem(Call c)
		{
			UserData u = Me(c).User;
			string itemId = c.Str("itemId");
			ValorShopItem item = GameData.ValorShop.Find(x => x.ItemId == itemId);
			if (item == null)
				throw new Refusal("no such item");
			int period = (Now() + GameGlobals.ArenaTimeOffset) / 604800;
			ValorShopPurchaseRecord record;
			if (!u.ValorShopPurchases.TryGetValue(itemId, out record) || record.LastPurchaseSeason != period)
				record = new ValorShopPurchaseRecord { LastPurchaseSeason = period };
			if (item.MaxPurchaseCount > 0 && record.PurchaseCount >= item.MaxPurchaseCount)
				throw new Refusal("this item is sold out for the week");
			if (u.Currencies.ValorPoints < item.Price)
				throw new Refusal("not enough valor points");
			u.Currencies.ValorPoints -= item.Price;
			record.PurchaseCount++;
			u.ValorShopPurchases[itemId] = record;

			var units = new List<UserUnitData>();
			var shards = new Dictionary<string, int>();
			Grant(u, item.Reward, units, shards);
			return Enc(c, new ShopService.ValorItemPurchaseReturnData { NewUnits = units.ToArray(), Currencies = u.Currencies, Shards = shards, DialogTitle = "Purchase Successful", DialogMessage = "You bought " + item.Title + "." });
		}

		static string ClaimMissions(Call c, string name)
		{
			UserData u = Me(c).User;
			IEnumerable<MissionData> missions = name == "missionClaimDaily" ? u.DailyMissions : name == "achievementClaim" ? u.LifetimeMissions : u.EventMissions.Cast<MissionData>();
			var units = new List<UserUnitData>();
			var shards = new Dictionary<string, int>();
			foreach (int id in c.Get<int[]>(name == "achievementClaim" ? "achieveIds" : "missionIds") ?? new int[0])
			{
				MissionData mission = missions.FirstOrDefault(x => x.Id == id);
				if (mission == null || mission.Claimed)
					throw new Refusal("this mission can't be claimed");
				if (mission.Reward != null)
					Grant(u, mission.Reward, units, shards);
				mission.Claimed = true;
				// MissionService counts a claim outside the daily missions as an achievement.
				if (name == "missionClaimDaily")
					u.Records.ServerUpdated.DailyMissionsClaimed++;
				else
					u.Records.ServerUpdated.AchievementsClaimed++;
			}
			if (name == "missionClaimEvent")
				return Enc(c, new MissionService.ClaimEventMissionReturnData { NewUnits = units.ToArray(), Currencies = u.Currencies, Shards = shards });
			return Enc(c, new MissionService.ClaimMissionReturnData { NewUnits = units.ToArray(), Currencies = u.Currencies, Shards = shards });
		}

		/// <summary>Today's tower of a user (a season is a day), made anew on a new day at floor 1.</summary>
		static BattleTowerData Tower(UserData u)
		{
			int season = Now() / 86400;
			if (u.BattleTower == null || u.BattleTower.Season != season)
				u.BattleTower = new BattleTowerData { Season = season, CoOpLeft = 3, CurStageNum = 1, CurStageData = TowerStage(1), StageRareRewards = GameData.BattleTower.RareRewards };
			return u.BattleTower;
		}

		/// <summary>The stage of a tower floor: the data set's stages in turn.</summary>
		static StageData TowerStage(int stageNum)
		{
			StageData[] stages = GameData.BattleTower.Stages;
			StageData stage = JsonConvert.DeserializeObject<StageData>(JsonConvert.SerializeObject(stages[(stageNum - 1) % stages.Length]));
			stage.Id = "BT-" + stageNum;
			stage.Name = "Floor " + stageNum;
			return stage;
		}

		/// <summary>The units used are fatigued for the day; bringing a friend uses one of the day's co-op games.</summary>
		static string TowerStageStart(Call c)
		{
			Account a = Me(c);
			BattleTowerData tower = Tower(a.User);
			if (c.Str("friend") != null)
			{
				if (tower.CoOpLeft <= 0)
					throw new Refusal("no co-op games left today");
				tower.CoOpLeft--;
			}
			foreach (string unitId in c.Get<string[]>("unitsUsed") ?? new string[0])
				if (unitId != null)
					tower.UsedUnits[unitId] = tower.CurStageNum;
			a.GameId = NewId();
			// the friend plays the same game and ends it itself
			if (c.Str("friend") != null && accounts.ContainsKey(c.Str("friend")))
				accounts[c.Str("friend")].GameId = a.GameId;
			a.User.Records.ServerUpdated.BattleTowerStagesAttempted++;
			return Enc(c, new BattleTowerService.StartStageReturnData { RandomSeed = random.Next(), GameInstanceId = a.GameId, CoOpLeft = tower.CoOpLeft });
		}

		/// <summary>A cleared floor moves the tower up one; otherwise the wave and the creeps' HP are kept for the next
		/// try.</summary>
		static string TowerStageEnd(Call c)
		{
			Account a = Me(c);
			if (a.GameId == null || a.GameId != c.Str("gameId"))
				throw new Refusal("invalid game");
			a.GameId = null;
			BattleTowerData tower = Tower(a.User);
			// a helper earns, and the floor it helped on is the host's
			if (!c.Get<bool>("isHost"))
				return Enc(c, new BattleTowerService.SubmitGameReturnData { BattleTowerData = tower, StaminaLeft = a.User.Currencies.Stamina, LastStamRegen = a.User.Currencies.LastStamRegen, UnitsCaptured = ApplyEarnings(a.User, c.Get<JObject>("earnings")) });
			tower.CurStageTurnCount += c.Get<int>("turnCount");
			if (c.Get<bool>("isStageCleared"))
			{
				a.User.Records.ServerUpdated.BattleTowerStagesCleared++;
				tower.CurStageNum++;
				tower.CurStageData = TowerStage(tower.CurStageNum);
				tower.CurStageWave = 0;
				tower.CurStageEnemiesHp = null;
			}
			else
			{
				tower.CurStageWave = c.Get<int>("waveClearedTo");
				tower.CurStageEnemiesHp = c.Get<float[]>("enemiesHpLeft");
			}
			UserUnitData[] captured = ApplyEarnings(a.User, c.Get<JObject>("earnings"));
			return Enc(c, new BattleTowerService.SubmitGameReturnData { BattleTowerData = tower, StaminaLeft = a.User.Currencies.Stamina, LastStamRegen = a.User.Currencies.LastStamRegen, UnitsCaptured = captured });
		}

		/// <summary>A chest opened with gems is the rare one: it gives the floor's rare reward, the one the stage tab
		/// shows. GemsLeft is the balance before a gem reward, which the client adds itself.</summary>
		static string TowerOpenChest(Call c)
		{
			UserData u = Me(c).User;
			BattleTowerData tower = Tower(u);
			string stageNum = c.Int("stageNum").ToString();
			int[] opened;
			if (tower.OpenedChests.TryGetValue(stageNum, out opened) && opened.Contains(c.Int("chestIdx")))
				throw new Refusal("this chest is already open");
			bool rare = c.Get<bool>("useGems");
			if (rare)
				PayGems(u, GameGlobals.BattleTowerOpenRareChest);
			tower.OpenedChests[stageNum] = (opened ?? new int[0]).Concat(new[] { c.Int("chestIdx") }).ToArray();
			if (rare)
				tower.OpenedRareChests = tower.OpenedRareChests.Concat(new[] { c.Int("stageNum") }).ToArray();

			RewardData[] pool = rare ? GameData.BattleTower.RareRewards : GameData.BattleTower.RewardPool;
			RewardData reward = rare && c.Int("stageNum") <= tower.StageRareRewards.Length ? tower.StageRareRewards[c.Int("stageNum") - 1] : pool[random.Next(pool.Length)];
			int gemsLeft = u.Currencies.Gems;
			Grant(u, reward, new List<UserUnitData>(), new Dictionary<string, int>());
			return Enc(c, new BattleTowerService.OpenChestReturnData { IsRareChest = rare, Reward = reward, GemsLeft = gemsLeft });
		}

		/// <summary>Battlers who have a tower, by floor reached then fewest turns.</summary>
		static string TowerRankings(Call c, bool allTime)
		{
			UserData me = Me(c).User;
			Tower(me);
			List<BattleTowerRankedUserData> list = accounts.Values.Where(x => x.User.BattleTower != null)
				.OrderByDescending(x => x.User.BattleTower.CurStageNum).ThenBy(x => x.User.BattleTower.CurStageTurnCount)
				.Select((x, i) => new BattleTowerRankedUserData { MongoId = x.User.MongoId, Name = x.User.Name, Rank = i + 1, LastVictoriousTeam = Team(x.User), Exp = x.User.Progression.Exp, StageNum = x.User.BattleTower.CurStageNum, TurnsTaken = x.User.BattleTower.CurStageTurnCount })
				.ToList();
			if (allTime)
				return Enc(c, list);
			BattleTowerRankedUserData mine = list.First(x => x.MongoId == me.MongoId);
			return Enc(c, new BattleTowerService.GetRankingListReturnData { Rank = mine.Rank, StageNum = mine.StageNum, TurnsTaken = mine.TurnsTaken, StageAtMaxRank = list[0].StageNum, RankingList = list });
		}

		static ArenaOpponentData OpponentOf(int rank, Account a)
		{
			return new ArenaOpponentData { MongoId = a.User.MongoId, Name = a.User.Name, Exp = a.User.Progression.Exp, ArenaWins = a.ArenaWins, Rank = rank, Rating = a.ArenaRating, ArenaDefenseTeam = Team(a.User) };
		}

		/// <summary>The top of the week, or the caller's opponents: three other battlers, drawn anew for an arena ticket
		/// when refreshed.</summary>
		static string ArenaList(Call c, bool opponents)
		{
			Account me = Me(c);
			List<KeyValuePair<int, Account>> ranked = Ranked(x => x.ArenaRating).ToList();
			List<ArenaOpponentData> list = ranked.Take(50).Select(x => OpponentOf(x.Key, x.Value)).ToList();
			if (opponents)
			{
				if (c.Get<bool>("refresh"))
				{
					if (me.User.Currencies.ArenaTickets <= 0)
						throw new Refusal("no arena tickets left");
					me.User.Currencies.ArenaTickets--;
				}
				if (me.Opponents == null || c.Get<bool>("refresh"))
					me.Opponents = ranked.Where(x => x.Value != me).OrderBy(x => random.Next()).Take(3).Select(x => OpponentOf(x.Key, x.Value)).ToList();
				list = me.Opponents;
			}
			return Enc(c, new ArenaService.ArenaListReturnData
			{
				List = list, Rank = ranked.First(x => x.Value == me).Key, Rating = me.ArenaRating, ArenaWins = me.ArenaWins,
				ArenaTickets = me.User.Currencies.ArenaTickets, LastArenaTicketsRefresh = me.User.Currencies.LastArenaTicketsRefresh
			});
		}

		/// <summary>A match against one of the caller's opponents, for an arena ticket; a win pays the match rewards
		/// of the caller's league.</summary>
		static string ArenaStageStart(Call c)
		{
			Account me = Me(c);
			ArenaOpponentData opponent = me.Opponents == null ? null : me.Opponents.Find(x => x.MongoId == c.Str("opponentId"));
			if (opponent == null || opponent.Defeated || opponent.DefeatedBy)
				throw new Refusal("this opponent can't be challenged");
			if (me.User.Currencies.ArenaTickets <= 0)
				throw new Refusal("no arena tickets left");
			me.User.Currencies.ArenaTickets--;
			me.User.Records.ServerUpdated.ArenaStagesAttempted++;

			ArenaWeeklyRewards league = GameData.ArenaLeagues[League(Ranked(x => x.ArenaRating).First(x => x.Value == me).Key, me.ArenaRating)];
			me.ArenaOpponent = opponent;
			me.ArenaGame = new ArenaService.ArenaGameData
			{
				GameInstanceId = NewId(), RandomSeed = random.Next(), RatingIfWin = 20, RatingIfLose = -10,
				CoinsIfWin = league.MatchWonCoins, ValorIfWin = league.MatchWonValor, StamIfWin = league.MatchWonStamina
			};
			return Enc(c, new ArenaService.StartGameReturnData { Game = me.ArenaGame, ArenaTickets = me.User.Currencies.ArenaTickets, LastArenaTicketsRefresh = me.User.Currencies.LastArenaTicketsRefresh });
		}

		static string ArenaStageEnd(Call c)
		{
			Account me = Me(c);
			ArenaService.ArenaGameData game = me.ArenaGame;
			if (game == null || game.GameInstanceId != c.Str("gameId"))
				throw new Refusal("invalid game");
			me.ArenaGame = null;
			bool isWin = c.Get<bool>("isWin");
			me.ArenaRating = Math.Max(0, me.ArenaRating + (isWin ? game.RatingIfWin : game.RatingIfLose));
			me.ArenaOpponent.Defeated = isWin;
			me.ArenaOpponent.DefeatedBy = !isWin;
			if (isWin)
			{
				me.ArenaWins++;
				me.User.Records.ServerUpdated.ArenaStagesWon++;
				me.User.Currencies.Coins += game.CoinsIfWin;
				me.User.Currencies.Gems += game.GemsIfWin;
				me.User.Currencies.ValorPoints += game.ValorIfWin;
				me.User.Currencies.Stamina += game.StamIfWin;
				me.User.Currencies.EventToken += game.EventTokensIfWin;
			}
			return Enc(c, new ArenaService.SubmitGameReturnData { Rank = Ranked(x => x.ArenaRating).First(x => x.Value == me).Key, Rating = me.ArenaRating, ArenaWins = me.ArenaWins, Currencies = me.User.Currencies });
		}

		/// <summary>Sends a message (if any) to a channel, then answers the channel's messages the reader has not had
		/// yet, in plain JSON. IsNewConn is true when the reader joins a channel; a whisper reaches only the names of
		/// its whisper list.</summary>
		static string Chat(Call c, string reader, int channel, ChatService.ChatMessage message)
		{
			List<KeyValuePair<string[], ChatService.ChatMessage>> messages;
			if (!chatChannels.TryGetValue(channel, out messages))
				chatChannels[channel] = messages = new List<KeyValuePair<string[], ChatService.ChatMessage>>();
			if (message != null)
				messages.Add(new KeyValuePair<string[], ChatService.ChatMessage>(c.Get<string[]>("whisperList"), message));

			reader = reader ?? string.Empty;
			KeyValuePair<int, int> read;
			bool isNewConn = !chatReaders.TryGetValue(reader, out read) || read.Key != channel;
			int from = isNewConn ? Math.Max(0, messages.Count - 20) : read.Value;
			chatReaders[reader] = new KeyValuePair<int, int>(channel, messages.Count);
			List<ChatService.ChatMessage> unread = messages.Skip(from).Where(x => x.Key == null || x.Key.Contains(reader)).Select(x => x.Value).ToList();
			return JsonConvert.SerializeObject(new ChatService.ReturnData { Msgs = unread, IsNewConn = isNewConn });
		}

		#endregion
	}
}
