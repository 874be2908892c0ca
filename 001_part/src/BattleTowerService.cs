/*
 * Talks to the battle tower server endpoints and keeps itself alive across scenes as a singleton.
 * Each request method builds a WWWForm with build and restart fields, then serializes a small
 * Hashtable of arguments to JSON. It AES-encrypts that JSON with a fresh IV string and posts it
 * through WWWUtility.DialogIfUnsucessfulJob. The reply is decrypted with the same IV and
 * deserialized into one of the nested return types. Stage progress, currencies, units and records
 * are written into PersistentDataController.Instance.User, while ranking lists and the reward pool
 * are cached in this object's fields. StartStage reads User.BattleTower, so that data must be
 * loaded first, for example by GetCurStageSummary.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.Analytics;
using System;
using System.Collections.Generic;
using System.Collections;
using Hashtable = System.Collections.Hashtable;
using Random = UnityEngine.Random;
using Newtonsoft.Json;

/// <summary>
/// Every reply handler returns false to the request helper only when the transport reported an
/// error, and true once the server answered, even if that answer is an error: text.
/// </summary>
public class BattleTowerService : SolvaraMonoSingleton<BattleTowerService>
{
	/// <summary>
	/// Reply of the stage-start call, filled by Json.NET by field name. Only CoOpLeft is stored
	/// locally; the seed and game instance id reach the caller through onComplete.
	/// </summary>
	public class StartStageReturnData
	{
		public int RandomSeed;
		public string GameInstanceId;
		public int CoOpLeft;
	}

	/// <summary>
	/// Reply of the stage-end call. BattleTowerData replaces the user's whole tower state, and
	/// UnitsCaptured is appended to the unit list.
	/// </summary>
	public class SubmitGameReturnData
	{
		public BattleTowerData BattleTowerData;
		public int StaminaLeft;
		public int LastStamRegen;
		public UserUnitData[] UnitsCaptured;
		private RewardData RareChestReward;
	}

	/// <summary>
	/// Reply of the chest call. GemsLeft overwrites the local gem balance before Reward is
	/// credited.
	/// </summary>
	public class OpenChestReturnData
	{
		public bool IsRareChest;
		public RewardData Reward;
		public int GemsLeft;
	}

	/// <summary>
	/// Reply of the fatigue reset. Only GemsLeft is read; the one unit is removed locally instead
	/// of using UsedUnits.
	/// </summary>
	public class ResetFatigueReturnData
	{
		public int GemsLeft;
		public Dictionary<string, int> UsedUnits;
	}

	/// <summary>
	/// Reply of the ranking call. StageNum becomes MyFurthestStage and RankingList replaces the
	/// cached list; StageAtMaxRank is not copied anywhere here.
	/// </summary>
	public class GetRankingListReturnData
	{
		public int										Rank;
		public int										StageNum;
		public int										TurnsTaken;
		public int										StageAtMaxRank;
		public List<BattleTowerRankedUserData>			RankingList;
	}
	
	/// <summary>
	/// Player's own standing from the last successful GetRankingList, 0 until then.
	/// </summary>
	private int _myRank;
	private int _myFurthestStage;
	private int _myTurnsTaken;
	/// <summary>
	/// Starts empty so RankingList is non-null before the first fetch. Each successful fetch
	/// replaces it rather than merging, and it is then sorted by Rank.
	/// </summary>
	private List<BattleTowerRankedUserData> _rankingList = new List<BattleTowerRankedUserData>();
	/// <summary>
	/// Null until GetAllTimeRankingList succeeds.
	/// </summary>
	private List<BattleTowerRankedUserData> _allTimeRankingList;
	/// <summary>
	/// Empty array until GetRewardPool succeeds, and it keeps its previous value if deserialization
	/// throws.
	/// </summary>
	private RewardData[] _rewardPool = new RewardData[0];
	
	public List<BattleTowerRankedUserData> AllTimeRankingList { get { return _allTimeRankingList; } }
	public List<BattleTowerRankedUserData> RankingList { get { return _rankingList; } }
	public int MyRank { get { return _myRank; } }
	public int MyFurthestStage { get { return _myFurthestStage; } }
	public int MyTurnsTaken { get { return _myTurnsTaken; } }
	public RewardData[] RewardPool { get { return _rewardPool; } }



	/// <summary>
	/// Unlike the getters below, this one has no null check and returns whatever is stored, null
	/// included.
	/// </summary>
	public BattleTowerData BattleTowerData { get { return PersistentDataController.Instance.User.BattleTower; } }
	/// <summary>
	/// These getters return null (or 0 for CurDataSeason) while tower data is not loaded, so
	/// callers can use them before GetCurStageSummary completes.
	/// </summary>
	public StageData CurStageData { get { return (PersistentDataController.Instance.User.BattleTower == null) ? null : PersistentDataController.Instance.User.BattleTower.CurStageData; } }
	public Dictionary<string, int[]> OpenedChests { get { return (PersistentDataController.Instance.User.BattleTower == null) ? null : PersistentDataController.Instance.User.BattleTower.OpenedChests; } }
	public Dictionary<string, int> UsedUnits { get { return (PersistentDataController.Instance.User.BattleTower == null) ? null : PersistentDataController.Instance.User.BattleTower.UsedUnits; } }
	/// <summary>
	/// Integer division of the server timestamp by 86400. For example 172800 gives 2 and 259199
	/// still gives 2, so the value steps once per 86400 timestamp units.
	/// </summary>
	public int CurSeason { get { return GeneralService.Instance.ServerTimestamp / 86400; } }
	public int CurDataSeason { get { return (PersistentDataController.Instance.User.BattleTower == null) ? 0 : PersistentDataController.Instance.User.BattleTower.Season; } }

	protected override void Awake ()
	{
		base.Awake();
		// Keeps the object across scene loads, and with it the cached ranking lists and reward
		// pool.
		DontDestroyOnLoad(this);
	}

	/// <summary>
	/// Fetches the player's current tower state and replaces User.BattleTower with it; showLoad is
	/// passed through to the request helper. onComplete gets true only after the replacement. It
	/// gets false on a transport error or an error: reply, and the old data then remains.
	/// </summary>
	public void GetCurStageSummary(bool showLoad, Action<bool> onComplete)
	{
		var originalForm = new WWWForm();
		// A fresh IV per request. The same string encrypts the payload and later decrypts the
		// reply, which is why the lambda captures it.
		var ive = SolvaraAES.Instance.GenerateEncryptionVectorString();
		originalForm.AddField("iv", ive);
		originalForm.AddField("build", GameGlobals.Build.ToString());
		originalForm.AddField("android", "1");
		originalForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
		
		var hashTable = new Hashtable(1);
		hashTable["user"] = PersistentDataController.Instance.User.MongoId;
		// Only the user id is sent, as an encrypted JSON object with a single user key.
		originalForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashTable), ive));
		originalForm.AddField("iv", ive);
		
		var loginUrl = GameGlobals.WebServerAddr + "/battleTowerCurStageGet.php";
		WWWUtility.DialogIfUnsucessfulJob(loginUrl, originalForm, showLoad, true, (www) =>
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				if (onComplete != null)
					onComplete(false);
				// False tells the helper the transport failed; the error: branch below returns
				// true because the server did answer.
				return false;
			}
			// Server-side failures arrive as plain text starting with error: and are not
			// encrypted, so they are checked before decrypting.
			if (www.text.StartsWith("error:"))
			{
				if (Debug.isDebugBuild) Debug.Log(www.text);
				if (onComplete != null)
					onComplete(false);
				return true;
			}
			
			if (Debug.isDebugBuild) Debug.Log(www.text);
			var decryptedResponse = SolvaraAES.Instance.Decrypt(www.text, ive);
			if (Debug.isDebugBuild) Debug.Log(decryptedResponse);
			
			var summarryData = JsonConvert.DeserializeObject<BattleTowerData>(decryptedResponse);
			// Whole-object replacement: any local change to the tower data since the last fetch is
			// discarded.
			PersistentDataController.Instance.User.BattleTower = summarryData;
			
			if (onComplete != null)
				onComplete(true);
			
			return true;
		});
	}
	
	/// <summary>
	/// Asks the server to begin the current stage. A null friendId means single player; otherwise
	/// the friend id is included as co-op. It reads User.BattleTower.CurStageNum, so tower data
	/// must already be loaded. onComplete receives null on any failure.
	/// </summary>
	public void StartStage(string[] unitsUsed, string friendId, Action<StartStageReturnData> onComplete)
	{
		var originalForm = new WWWForm();
		var ive = SolvaraAES.Instance.GenerateEncryptionVectorString();
		originalForm.AddField("iv", ive);
		originalForm.AddField("build", GameGlobals.Build.ToString());
		originalForm.AddField("android", "1");
		originalForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
		
		var hashTable = new Hashtable(5);
		hashTable["user"] = PersistentDataController.Instance.User.MongoId;
		// When playing alone the friend key is left out entirely rather than sent as null.
		if (friendId != null) hashTable["friend"] = friendId;
		hashTable["unitsUsed"] = unitsUsed;
		hashTable["curStageNum"] = PersistentDataController.Instance.User.BattleTower.CurStageNum;
		string ive2;
		// The password and its own IV come from Utility.MyPassword and travel inside the encrypted
		// payload, separate from the form IV.
		hashTable["password"] = Utility.MyPassword(out ive2);
		hashTable["passwordIv"] = ive2;
		originalForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashTable), ive));
		originalForm.AddField("iv", ive);
		
		var loginUrl = GameGlobals.WebServerAddr + "/battleTowerStageStart.php";
		WWWUtility.DialogIfUnsucessfulJob(loginUrl, originalForm, false, true, (www) =>
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				if (onComplete != null)
					onComplete(null);
				return false;
			}
			if (www.text.StartsWith("error:"))
			{
				if (Debug.isDebugBuild) Debug.Log(www.text);
				if (onComplete != null)
					onComplete(null);
				return true;
			}
			
			if (Debug.isDebugBuild) Debug.Log(www.text);
			var decryptedResponse = SolvaraAES.Instance.Decrypt(www.text, ive);
			if (Debug.isDebugBuild) Debug.Log(decryptedResponse);
			
			var serverData = JsonConvert.DeserializeObject<StartStageReturnData>(decryptedResponse);

			// Only the remaining co-op count is stored; RandomSeed and GameInstanceId are handed
			// to the caller unchanged.
			PersistentDataController.Instance.User.BattleTower.CoOpLeft = serverData.CoOpLeft;
			if (GameGlobals.ActivateAnalytics)
			{
				// The event name depends on whether a friend was given, and the stage number is
				// read from local tower data at reply time.
				if (friendId == null)
				   Analytics.CustomEvent("Single Player: Start Game", new Dictionary<string,object> { { "Type", "BattleTower" }, { "Stage", PersistentDataController.Instance.User.BattleTower.CurStageNum } });
				else Analytics.CustomEvent("CoOp: Start Game", new Dictionary<string,object> { { "Type", "BattleTower" }, { "Stage", PersistentDataController.Instance.User.BattleTower.CurStageNum }, { "Friend", friendId } });
			}
			// Counted once the server accepts the start, whether or not the stage is later
			// cleared.
			PersistentDataController.Instance.User.Records.ServerUpdated.BattleTowerStagesAttempted++;

			if (onComplete != null)
				onComplete(serverData);

			return true;
		});
	}

	/// <summary>
	/// Reports a finished stage: waveIdx is the wave reached, and enemiesHpLeft the remaining enemy
	/// HP. The earnings object is sent and then also applied locally. On success the server's tower
	/// data, stamina and captured units replace or extend local state. onComplete(false) on failure
	/// leaves local state unchanged.
	/// </summary>
	public void SubmitGameResult(CoreGameSetup setup, bool stageCleared, CoreGameEarnings gameEarnings, int waveIdx, int turnCount, float[] enemiesHpLeft, Action<bool> onComplete)
	{
		var originalForm = new WWWForm();
		var ive = SolvaraAES.Instance.GenerateEncryptionVectorString();
		originalForm.AddField("iv", ive);
		originalForm.AddField("build", GameGlobals.Build.ToString());
		originalForm.AddField("android", "1");
		originalForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
		
		var hashTable = new Hashtable(12);
		// PlayerIdx 0 counts as host here, and again below where host-only records are
		// incremented.
		hashTable["isHost"] = setup.PlayerIdx == 0;
		hashTable["mode"] = setup.GameMode.ToString();
		hashTable["user"] = PersistentDataController.Instance.User.MongoId;
		hashTable["gameId"] = setup.GameInstanceId;
		hashTable["isStageCleared"] = stageCleared;
		hashTable["earnings"] = gameEarnings;
		hashTable["waveClearedTo"] = waveIdx;
		hashTable["enemiesHpLeft"] = enemiesHpLeft;
		hashTable["turnCount"] = turnCount;
		// Client-maintained records are uploaded with the result; the ServerUpdated counters are
		// instead incremented locally in the reply handler.
		hashTable["clientRecords"] = PersistentDataController.Instance.User.Records.ClientUpdated;
		hashTable["team"] = setup.Team1StartingUnits;
		// These booleans are sent as 1 or 0 rather than JSON true/false.
		hashTable["check"] = setup.Check ? 1 : 0;
		hashTable["check2"] = setup.Check2 ? 1 : 0;
		originalForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashTable), ive));
		originalForm.AddField("iv", ive);
		
		var loginUrl = GameGlobals.WebServerAddr + "/battleTowerStageEnd.php";
		WWWUtility.DialogIfUnsucessfulJob(loginUrl, originalForm, false, true, (www) =>
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				if (onComplete != null)
					onComplete(false);
				return false;
			}
			if (www.text.StartsWith("error:"))
			{
				Debug.Log(www.text);
				if (onComplete != null)
					onComplete(false);
				return true;
			}
			
			if (Debug.isDebugBuild) Debug.Log(www.text);
			var decryptedResponse = SolvaraAES.Instance.Decrypt(www.text, ive);
			if (Debug.isDebugBuild) Debug.Log(decryptedResponse);
			
			var serverData = JsonConvert.DeserializeObject<SubmitGameReturnData>(decryptedResponse);
			// Stamina and regen time come from the server as absolute values. Coins, gems, orbs
			// and exp below are instead added from the client's own gameEarnings.
			PersistentDataController.Instance.User.BattleTower = serverData.BattleTowerData;
			PersistentDataController.Instance.User.Currencies.Stamina = serverData.StaminaLeft;
			PersistentDataController.Instance.User.Currencies.LastStamRegen = serverData.LastStamRegen;
			// AddRange throws ArgumentNullException if UnitsCaptured is null, and that happens
			// before onComplete is reached.
			PersistentDataController.Instance.User.Units.AddRange(serverData.UnitsCaptured);

			PersistentDataController.Instance.User.Currencies.Coins		+= gameEarnings.CoinsEarned;
			PersistentDataController.Instance.User.Currencies.Gems		+= gameEarnings.GemsEarned;
			PersistentDataController.Instance.User.Currencies.Orbs		+= gameEarnings.OrbsEarned;
			PersistentDataController.Instance.User.Progression.Exp		+= gameEarnings.PlayerExpEarned;

			// Local copies of ServerUpdated counters. For example, 50 coins earned adds 50 to both
			// TotalCoinsGained and CoinsFromStages.
			PersistentDataController.Instance.User.Records.ServerUpdated.TotalCoinsGained		+= gameEarnings.CoinsEarned;
			PersistentDataController.Instance.User.Records.ServerUpdated.CoinsFromStages		+= gameEarnings.CoinsEarned;
			PersistentDataController.Instance.User.Records.ServerUpdated.TotalOrbsGained		+= gameEarnings.OrbsEarned;
			PersistentDataController.Instance.User.Records.ServerUpdated.OrbsFromStages			+= gameEarnings.OrbsEarned;
			PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsGained		+= gameEarnings.GemsEarned;
			PersistentDataController.Instance.User.Records.ServerUpdated.GemsFromStages			+= gameEarnings.GemsEarned;
			PersistentDataController.Instance.User.Records.ServerUpdated.TotalEventTokensGained	+= gameEarnings.EventTokensEarned;

			// Incremented for the host (PlayerIdx 0) on every submit, whether cleared or not.
			if (setup.PlayerIdx == 0) PersistentDataController.Instance.User.Records.ServerUpdated.BattleTowerCoOpHelp++;
			// The stages-cleared counter only moves for the host, and only when stageCleared is
			// true.
			if (stageCleared)
			{
				PersistentDataController.Instance.User.Records.ServerUpdated.GemsFromStages += gameEarnings.GemsEarned;
				if (setup.PlayerIdx == 0) PersistentDataController.Instance.User.Records.ServerUpdated.BattleTowerStagesCleared++;
			}

			if (onComplete != null)
				onComplete(true);

			return true;
		});
	}
	
	/// <summary>
	/// Opens chest chestIdx of stage stageNum, optionally paying with gems. On success the chest is
	/// recorded locally and the gem balance is set from the server. A rare chest adds stageNum to
	/// OpenedRareChests, and the returned reward is credited by type. onComplete receives null on
	/// failure and the decoded reply on success.
	/// </summary>
	public void OpenRewardChest(int stageNum, int chestIdx, bool useGems, Action<OpenChestReturnData> onComplete)
	{
		var originalForm = new WWWForm();
		var ive = SolvaraAES.Instance.GenerateEncryptionVectorString();
		originalForm.AddField("iv", ive);
		originalForm.AddField("build", GameGlobals.Build.ToString());
		originalForm.AddField("android", "1");
		originalForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
		
		var hashTable = new Hashtable(3);
		hashTable["user"] = PersistentDataController.Instance.User.MongoId;
		hashTable["stageNum"] = stageNum;
		hashTable["chestIdx"] = chestIdx;
		hashTable["useGems"] = useGems;
		originalForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashTable), ive));
		originalForm.AddField("iv", ive);
		
		var loginUrl = GameGlobals.WebServerAddr + "/battleTowerOpenChest.php";
		WWWUtility.DialogIfUnsucessfulJob(loginUrl, originalForm, true, true, (www) =>
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				if (onComplete != null)
					onComplete(null);
				return false;
			}
			if (www.text.StartsWith("error:"))
			{
				Debug.Log(www.text);
				if (onComplete != null)
					onComplete(null);
				return true;
			}
			
			if (Debug.isDebugBuild) Debug.Log(www.text);
			var decryptedResponse = SolvaraAES.Instance.Decrypt(www.text, ive);
			if (Debug.isDebugBuild) Debug.Log(decryptedResponse);
			
			var stageNumStr = stageNum.ToString();
			// OpenedChests is keyed by the stage number as a string and holds a growing array of
			// opened indices. For example, stage 3 with [0, 2] and chestIdx 1 becomes "3": [0, 2,
			// 1], and a first chest 1 on stage 4 creates "4": [1].
			if (PersistentDataController.Instance.User.BattleTower.OpenedChests.ContainsKey(stageNumStr))
			{
				var list = PersistentDataController.Instance.User.BattleTower.OpenedChests[stageNumStr];
				// Array.Resize creates a new array, so the result has to be stored back into the
				// dictionary on the following lines.
				Array.Resize(ref list, list.Length + 1);
				list[list.Length - 1] = chestIdx;
				PersistentDataController.Instance.User.BattleTower.OpenedChests[stageNumStr] = list;
			}
			else
			{
				var arr = new int[] { chestIdx };
				PersistentDataController.Instance.User.BattleTower.OpenedChests[stageNumStr] = arr;
			}
			
			var serverData = JsonConvert.DeserializeObject<OpenChestReturnData>(decryptedResponse);
			var normalReward = serverData.Reward;
			
			// Gems are first set to the server's balance, and a Gem reward below then adds its Qty
			// on top. For example, GemsLeft 90 plus a 10-gem reward gives 100.
			PersistentDataController.Instance.User.Currencies.Gems = serverData.GemsLeft;
			if (serverData.IsRareChest)
			{
				// Array.Resize on the field by ref grows OpenedRareChests by one, and the new last
				// slot then receives stageNum. The array must be non-null beforehand.
				Array.Resize(ref PersistentDataController.Instance.User.BattleTower.OpenedRareChests, PersistentDataController.Instance.User.BattleTower.OpenedRareChests.Length + 1);
				PersistentDataController.Instance.User.BattleTower.OpenedRareChests[PersistentDataController.Instance.User.BattleTower.OpenedRareChests.Length - 1] = stageNum;
			}
			
			// A null reward skips crediting. Each listed type updates one currency, some also
			// update matching record counters, and unlisted types are not credited here.
			if (normalReward != null)
			{
				if (normalReward.Type == RewardData.RewardTypeEnum.ArenaTicket)
				{
					PersistentDataController.Instance.User.Currencies.ArenaTickets += normalReward.Qty;

					PersistentDataController.Instance.User.Records.ServerUpdated.TotalArenaTicketsGained		+= normalReward.Qty;
					PersistentDataController.Instance.User.Records.ServerUpdated.ArenaTicketsBattleTower		+= normalReward.Qty;
				}
				else if (normalReward.Type == RewardData.RewardTypeEnum.BoxSpace)
					PersistentDataController.Instance.User.Currencies.BoxSpace += normalReward.Qty;
				else if (normalReward.Type == RewardData.RewardTypeEnum.Coin)
				{
					PersistentDataController.Instance.User.Currencies.Coins += normalReward.Qty;

					PersistentDataController.Instance.User.Records.ServerUpdated.TotalCoinsGained		+= normalReward.Qty;
					PersistentDataController.Instance.User.Records.ServerUpdated.CoinsFromBattleTower	+= normalReward.Qty;
				}
				else if (normalReward.Type == RewardData.RewardTypeEnum.Gem)
				{
					PersistentDataController.Instance.User.Currencies.Gems += normalReward.Qty;

					PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsGained			+= normalReward.Qty;
					PersistentDataController.Instance.User.Records.ServerUpdated.GemsFromBattleTower		+= normalReward.Qty;
				}
				else if (normalReward.Type == RewardData.RewardTypeEnum.Orb)
				{
					PersistentDataController.Instance.User.Currencies.Orbs += normalReward.Qty;

					PersistentDataController.Instance.User.Records.ServerUpdated.TotalOrbsGained		+= normalReward.Qty;
					PersistentDataController.Instance.User.Records.ServerUpdated.OrbsFromBattleTower	+= normalReward.Qty;
				}
				else if (normalReward.Type == RewardData.RewardTypeEnum.Stamina)
				{
					PersistentDataController.Instance.User.Currencies.Stamina += normalReward.Qty;

					PersistentDataController.Instance.User.Records.ServerUpdated.TotalOrbsGained		+= normalReward.Qty;
					PersistentDataController.Instance.User.Records.ServerUpdated.OrbsFromBattleTower	+= normalReward.Qty;
				}
				else if (normalReward.Type == RewardData.RewardTypeEnum.ValorPoint)
					PersistentDataController.Instance.User.Currencies.ValorPoints += normalReward.Qty;
				else if (normalReward.Type == RewardData.RewardTypeEnum.Shard)
				{
					// Shard rewards carry the unit id in Params[0]; without it the reward is only
					// logged and not credited.
					if (normalReward.Params == null || normalReward.Params.Length <= 0)
						Debug.LogError("Invalid reward");
					else
					{
						var unitId = normalReward.Params[0].ToString();
						// Adds to an existing shard count or creates one. For example, Params[0]
						// 105 with Qty 3 gives Shards["105"] = 3, and a second such reward makes
						// it 6.
						if (PersistentDataController.Instance.User.Shards.ContainsKey(unitId))
							PersistentDataController.Instance.User.Shards[unitId] += normalReward.Qty;
						else
							PersistentDataController.Instance.User.Shards[unitId] = normalReward.Qty;
					}
				}
			}

			if (onComplete != null)
				onComplete(serverData);
			
			// Sent after onComplete on every successful open, with the rare-chest gem cost from
			// GameGlobals as Cost.
			if (GameGlobals.ActivateAnalytics)
				Analytics.CustomEvent("Purchase: BattleTower Chest", new Dictionary<string, object> { { "Cost", GameGlobals.BattleTowerOpenRareChest }, { "Currency",  "Gem" } });
			
			return true;
		});
	}
	
	/// <summary>
	/// Asks the server to clear fatigue for one unit. On success the gem balance is overwritten
	/// from the reply, the unit is removed from UsedUnits, and onComplete(true) follows. A failed
	/// request or an error: reply gives onComplete(false).
	/// </summary>
	public void ResetFatique(string unitId, Action<bool> onComplete)
	{
		var originalForm = new WWWForm();
		var ive = SolvaraAES.Instance.GenerateEncryptionVectorString();
		originalForm.AddField("iv", ive);
		originalForm.AddField("build", GameGlobals.Build.ToString());
		originalForm.AddField("android", "1");
		originalForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
		
		var hashTable = new Hashtable(2);
		hashTable["user"] = PersistentDataController.Instance.User.MongoId;
		hashTable["unitId"] = unitId;
		originalForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashTable), ive));
		originalForm.AddField("iv", ive);
		
		var loginUrl = GameGlobals.WebServerAddr + "/battleTowerResetFatigue.php";
		WWWUtility.DialogIfUnsucessfulJob(loginUrl, originalForm, true, true, (www) =>
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				if (onComplete != null)
					onComplete(false);
				return false;
			}
			if (www.text.StartsWith("error:"))
			{
				if (Debug.isDebugBuild) Debug.Log(www.text);
				if (onComplete != null)
					onComplete(false);
				return true;
			}
			
			if (Debug.isDebugBuild) Debug.Log(www.text);
			var decryptedResponse = SolvaraAES.Instance.Decrypt(www.text, ive);
			if (Debug.isDebugBuild) Debug.Log(decryptedResponse);
			
			var serverData = JsonConvert.DeserializeObject<ResetFatigueReturnData>(decryptedResponse);
			// A null reply body, such as the JSON literal null, skips the update and returns false
			// without invoking onComplete.
			if (serverData != null)
			{
				PersistentDataController.Instance.User.Currencies.Gems = serverData.GemsLeft;
				// The unit's entry is removed outright; Remove changes nothing if the key is
				// absent.
				PersistentDataController.Instance.User.BattleTower.UsedUnits.Remove(unitId);
				if (onComplete != null)
					onComplete(true);
				return true;
			}

			if (GameGlobals.ActivateAnalytics)
				Analytics.CustomEvent("Purchase: BattleTower Fatigue Reset", new Dictionary<string, object> { { "Cost", GameGlobals.BattleTowerRemoveFatigueGemReq }, { "Currency", "Gem" } });
			
			return false;
		});
	}
	
	/// <summary>
	/// Fetches the current ranking. On success it replaces the cached list and the player's rank,
	/// turns and furthest stage, sorts the list, then calls onComplete(true).
	/// </summary>
	public void GetRankingList(Action<bool> onComplete)
	{
		var originalForm = new WWWForm();
		originalForm.AddField("build", GameGlobals.Build.ToString());
		originalForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
		
		// Unlike the stage calls, this form carries no android flag and only one iv field.
		var ive = SolvaraAES.Instance.GenerateEncryptionVectorString();
		var hashTable = new Hashtable(7);
		hashTable["user"] = PersistentDataController.Instance.User.MongoId;
		originalForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashTable), ive));
		originalForm.AddField("iv", ive);
		
		var loginUrl = GameGlobals.WebServerAddr + "/battleTowerRankingListGet.php";
		WWWUtility.DialogIfUnsucessfulJob(loginUrl, originalForm, false, true, (www) =>
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			if (www.text.StartsWith("error:"))
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				return true;
			}
			
			if (Debug.isDebugBuild) Debug.Log(www.text);
			var decryptedResponse = SolvaraAES.Instance.Decrypt(www.text, ive);
			if (Debug.isDebugBuild) Debug.Log(decryptedResponse);
			
			var serverData = JsonConvert.DeserializeObject<GetRankingListReturnData>(decryptedResponse);
			_rankingList = serverData.RankingList;
			_myRank = serverData.Rank;
			_myTurnsTaken = serverData.TurnsTaken;
			_myFurthestStage = serverData.StageNum;

			// Sorted ascending by Rank so list order follows rank order; ranks 3, 1, 2 become 1,
			// 2, 3.
			_rankingList.Sort((x, y) =>
			{
				return x.Rank.CompareTo(y.Rank);
			});
			
			if (onComplete != null)
				onComplete(true);
			
			return true;
		});
	}
	
	/// <summary>
	/// Replaces the all-time list on success. On error the previous list remains and onComplete is
	/// called with false.
	/// </summary>
	public void GetAllTimeRankingList(Action<bool> onComplete)
	{
		var originalForm = new WWWForm();
		originalForm.AddField("build", GameGlobals.Build.ToString());
		originalForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
		
		var ive = SolvaraAES.Instance.GenerateEncryptionVectorString();
		var hashTable = new Hashtable(7);
		hashTable["user"] = PersistentDataController.Instance.User.MongoId;
		originalForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashTable), ive));
		originalForm.AddField("iv", ive);
		
		var loginUrl = GameGlobals.WebServerAddr + "/battleTowerAllTimeRankingListGet.php";
		WWWUtility.DialogIfUnsucessfulJob(loginUrl, originalForm, false, true, (www) =>
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			if (www.text.StartsWith("error:"))
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				if (onComplete != null)
					onComplete(false);
				return true;
			}
			
			if (Debug.isDebugBuild) Debug.Log(www.text);
			var decryptedResponse = SolvaraAES.Instance.Decrypt(www.text, ive);
			if (Debug.isDebugBuild) Debug.Log(decryptedResponse);

			// Replaced wholesale and not sorted, so the order is as the server sent it.
			_allTimeRankingList = JsonConvert.DeserializeObject<List<BattleTowerRankedUserData>>(decryptedResponse);

			if (onComplete != null)
				onComplete(true);
			
			return true;
		});
	}

	/// <summary>
	/// Loads the reward pool into RewardPool. onComplete(false) follows a transport error or an
	/// error: reply, and onComplete(true) follows a successful parse.
	/// </summary>
	public void GetRewardPool(Action<bool> onComplete)
	{
		var originalForm = new WWWForm();
		originalForm.AddField("build", GameGlobals.Build.ToString());
		originalForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
		
		var ive = SolvaraAES.Instance.GenerateEncryptionVectorString();
		var hashTable = new Hashtable(7);
		hashTable["user"] = PersistentDataController.Instance.User.MongoId;
		originalForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashTable), ive));
		originalForm.AddField("iv", ive);
		
		var loginUrl = GameGlobals.WebServerAddr + "/battleTowerRewardPoolGet.php";
		WWWUtility.DialogIfUnsucessfulJob(loginUrl, originalForm, false, true, (www) =>
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				if (onComplete != null)
					onComplete(false);
				return false;
			}
			if (www.text.StartsWith("error:"))
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				if (onComplete != null)
					onComplete(false);
				return true;
			}
			
			// Unlike the other handlers, the raw reply is not logged; only the decrypted one is,
			// prefixed with the endpoint name.
			var decryptedResponse = SolvaraAES.Instance.Decrypt(www.text, ive);
			if (Debug.isDebugBuild) Debug.Log("battleTowerRewardPoolGet.php: " + decryptedResponse);
			
			// Only this handler guards deserialization. An exception is logged with the URL, raw
			// text and exception, and _rewardPool keeps its previous value. onComplete is then not
			// called, yet true is still returned since the server did answer.
			try
			{
				_rewardPool = JsonConvert.DeserializeObject<RewardData[]>(decryptedResponse);

				if (onComplete != null)
					onComplete(true);
			}
			catch (Exception e) { Debug.LogError(www.url + "\n" + www.text + "\n" + e); }

			return true;
		});
	}
}
