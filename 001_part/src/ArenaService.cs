using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Singleton client for the arena's web calls: leagues and their rewards, rankings, opponents, a
/// user's defence team, and the start and result of an arena match. Each request encrypts its JSON
/// payload with a fresh IV, and the reply is decrypted with that same IV.
/// </summary>
public class ArenaService : SolvaraMonoSingleton<ArenaService>
{
	/// <summary>
	/// The match being played, from the start reply: its instance and seed, and what it pays or
	/// costs once over.
	/// </summary>
	public class ArenaGameData
	{
		public string GameInstanceId;
		public int RandomSeed;
		public int RatingIfWin;
		public int RatingIfLose;
		public int CoinsIfWin;
		public int GemsIfWin;
		public int EventTokensIfWin;
		public int ValorIfWin;
		public int StamIfWin;
	}

	/// <summary>
	/// Reply of the rankings and opponents calls: the list and the player's own standing. The
	/// ticket fields are only filled by the opponents call.
	/// </summary>
	public class ArenaListReturnData
	{
		public List<ArenaOpponentData> List;
		public int Rank;
		public int Rating;
		public int ArenaWins;
		public int ArenaTickets;
		public int LastArenaTicketsRefresh;
	}

	/// <summary>
	/// Reply of a match start. ArenaTickets is the balance after the match's ticket was taken.
	/// </summary>
	public class StartGameReturnData
	{
		public ArenaGameData Game;
		public int ArenaTickets;
		public int LastArenaTicketsRefresh;
	}

	/// <summary>
	/// Reply of a match result: the player's new standing and currency totals.
	/// </summary>
	public class SubmitGameReturnData
	{
		public int Rank;
		public int Rating;
		public int ArenaWins;
		public UserCurrencies Currencies;
	}

	private List<ArenaWeeklyRewards> _arenaWeeklyRewardsList;
	private List<ArenaOpponentData> _arenaRankingTopList;
	private List<ArenaHallOfFamerData> _arenaPrevRankingTopList;
	private List<ArenaOpponentData> _opponentList;
	private ArenaGameData _curArenaGame;
	private ArenaOpponentData _curOpponent;
	private int _myRank;
	private int _myRating;
	private int _myWins;
	private int _myRatingAtStartOfMatch;

	/// <summary>
	/// The lists stay null until their first successful fetch.
	/// </summary>
	public List<ArenaWeeklyRewards> ArenaWeeklyRewardsList { get { return _arenaWeeklyRewardsList; } }
	public List<ArenaOpponentData> ArenaRankingTopList { get { return _arenaRankingTopList; } }
	public List<ArenaHallOfFamerData> ArenaPrevRankingTopList { get { return _arenaPrevRankingTopList; } }
	public List<ArenaOpponentData> OpponentList { get { return _opponentList; } }
	public ArenaGameData CurArenaGame { get { return _curArenaGame; } }
	/// <summary>
	/// 0 or less means unranked.
	/// </summary>
	public int MyRank { get { return _myRank; } }
	public int MyRating { get { return _myRating; } }
	public int MyWins { get { return _myWins; } }
	public int MyRatingAtStartOfMatch { get { return _myRatingAtStartOfMatch; } }

	/// <summary>
	/// The highest league whose rank and rating the player meets, as an index into
	/// ArenaWeeklyRewardsList; 0 when none is met or the leagues are not loaded.
	/// </summary>
	public int MyLeague
	{
		get
		{
			if (_arenaWeeklyRewardsList == null)
				return 0;

			for (int i = _arenaWeeklyRewardsList.Count - 1; i >= 0; i--)
			{
				if ((_myRank <= _arenaWeeklyRewardsList[i].ReqRank || _arenaWeeklyRewardsList[i].ReqRank == 0) && _myRating >= _arenaWeeklyRewardsList[i].ReqRating)
					return i;
			}
			return 0;
		}
	}

	/// <summary>
	/// The aura level while it lasts, 0 once it has expired.
	/// </summary>
	public int MyVictoryAura
	{
		get
		{
			if (PersistentDataController.Instance.User.ArenaVictoryAuraExpiry > GeneralService.Instance.ServerTimestamp)
				return PersistentDataController.Instance.User.ArenaVictoryAura;
			return 0;
		}
	}

	/// <summary>
	/// The arena week, counted from the epoch shifted by GameGlobals.ArenaTimeOffset, so a new
	/// period starts at the same time every week. Weekly limits such as valor shop purchases count
	/// within one period.
	/// </summary>
	public int Period { get { return (GeneralService.Instance.TryGetServerTime + GameGlobals.ArenaTimeOffset) / 604800; } }

	protected override void Awake()
	{
		base.Awake();
		// Keeps the service alive across scene loads, so a match result sent while leaving the
		// battle still finds its handler.
		DontDestroyOnLoad(this);
	}

	/// <summary>
	/// HP bonus of arena units for a player level: 1% for every 10 levels, so level 50 gives 0.05.
	/// </summary>
	public float CalBonusHpMultiplier(int lvl)
	{
		return lvl / 1000f;
	}

	public string LeagueToString(int league)
	{
		return _arenaWeeklyRewardsList[league].Name;
	}

	/// <summary>
	/// Loads the leagues, lowest first. onComplete is called only on success.
	/// </summary>
	public void GetRankingRewards(Action onComplete)
	{
		Request("/arenaRewardListGet.php", new Hashtable(), (decrypted) =>
		{
			_arenaWeeklyRewardsList = JsonConvert.DeserializeObject<List<ArenaWeeklyRewards>>(decrypted);
			if (onComplete != null)
				onComplete();
		}, null);
	}

	/// <summary>
	/// Loads this week's top players with the player's own standing.
	/// </summary>
	public void GetArenaTopRankings(Action<bool> onComplete)
	{
		Request("/arenaRankingListGet.php", new Hashtable(), (decrypted) =>
		{
			var returnData = JsonConvert.DeserializeObject<ArenaListReturnData>(decrypted);
			_arenaRankingTopList = returnData.List;
			SetMyStanding(returnData.Rank, returnData.Rating, returnData.ArenaWins);
			if (onComplete != null)
				onComplete(true);
		}, () =>
		{
			if (onComplete != null)
				onComplete(false);
		});
	}

	/// <summary>
	/// Loads the top players of past weeks, for the hall of fame.
	/// </summary>
	public void GetArenaPrevTopRankings(Action<bool> onComplete)
	{
		Request("/arenaPrevRankingListGet.php", new Hashtable(), (decrypted) =>
		{
			_arenaPrevRankingTopList = JsonConvert.DeserializeObject<List<ArenaHallOfFamerData>>(decrypted);
			if (onComplete != null)
				onComplete(true);
		}, () =>
		{
			if (onComplete != null)
				onComplete(false);
		});
	}

	/// <summary>
	/// Loads the player's opponents. With refresh the server draws new ones for an arena ticket, and
	/// the ticket balance is taken from the reply. onComplete is called only on success.
	/// </summary>
	public void GetArenaOpponents(bool refresh, Action onComplete)
	{
		var hashTable = new Hashtable(2);
		hashTable["refresh"] = refresh;
		Request("/arenaOpponentListGet.php", hashTable, (decrypted) =>
		{
			var returnData = JsonConvert.DeserializeObject<ArenaListReturnData>(decrypted);
			_opponentList = returnData.List;
			SetMyStanding(returnData.Rank, returnData.Rating, returnData.ArenaWins);
			PersistentDataController.Instance.User.Currencies.ArenaTickets = returnData.ArenaTickets;
			PersistentDataController.Instance.User.Currencies.LastArenaTicketsRefresh = returnData.LastArenaTicketsRefresh;
			if (onComplete != null)
				onComplete();
		}, null);
	}

	/// <summary>
	/// Loads the defence team of any user. onComplete gets the id asked for, so a caller can tell
	/// a late reply for another user apart.
	/// </summary>
	public void GetUserDefenseTeam(string userId, Action<string, UserUnitData[]> onComplete)
	{
		var hashTable = new Hashtable(2);
		hashTable["searchId"] = userId;
		Request("/arenaDefenseTeamGet.php", hashTable, (decrypted) =>
		{
			if (onComplete != null)
				onComplete(userId, JsonConvert.DeserializeObject<UserUnitData[]>(decrypted));
		}, null);
	}

	/// <summary>
	/// Starts a match against an opponent of OpponentList with the given team, for an arena ticket.
	/// On success CurArenaGame holds the match and the rating at its start is kept for the result.
	/// </summary>
	public void StartArenaGame(ArenaOpponentData opponent, UserUnitData[] team, Action<bool> onComplete)
	{
		var hashTable = new Hashtable(3);
		hashTable["opponentId"] = opponent.MongoId;
		hashTable["team"] = team;
		Request("/arenaStageStart.php", hashTable, (decrypted) =>
		{
			var returnData = JsonConvert.DeserializeObject<StartGameReturnData>(decrypted);
			_curArenaGame = returnData.Game;
			_curOpponent = opponent;
			_myRatingAtStartOfMatch = _myRating;
			PersistentDataController.Instance.User.Currencies.ArenaTickets = returnData.ArenaTickets;
			PersistentDataController.Instance.User.Currencies.LastArenaTicketsRefresh = returnData.LastArenaTicketsRefresh;
			PersistentDataController.Instance.User.Records.ServerUpdated.ArenaStagesAttempted++;
			if (onComplete != null)
				onComplete(true);
		}, () =>
		{
			if (onComplete != null)
				onComplete(false);
		});
	}

	/// <summary>
	/// Reports the end of the current match. On success the standing and currencies are taken
	/// from the reply and the opponent is marked as beaten or lost to. onComplete is called either
	/// way once the server has answered, so the battle can be left.
	/// </summary>
	public void SubmitGameResult(CoreGameSetup setup, CoreGameEarnings gameEarnings, bool isWin, Action onComplete)
	{
		var hashTable = new Hashtable(5);
		hashTable["mode"] = setup.GameMode.ToString();
		hashTable["gameId"] = setup.GameInstanceId;
		hashTable["isWin"] = isWin;
		hashTable["earnings"] = gameEarnings;
		hashTable["team"] = setup.Team1StartingUnits;
		Request("/arenaStageEnd.php", hashTable, (decrypted) =>
		{
			var returnData = JsonConvert.DeserializeObject<SubmitGameReturnData>(decrypted);
			SetMyStanding(returnData.Rank, returnData.Rating, returnData.ArenaWins);

			var currencies = PersistentDataController.Instance.User.Currencies;
			currencies.Coins = returnData.Currencies.Coins;
			currencies.Gems = returnData.Currencies.Gems;
			currencies.Orbs = returnData.Currencies.Orbs;
			currencies.ValorPoints = returnData.Currencies.ValorPoints;
			currencies.Stamina = returnData.Currencies.Stamina;
			currencies.LastStamRegen = returnData.Currencies.LastStamRegen;
			currencies.EventToken = returnData.Currencies.EventToken;

			if (_curOpponent != null)
			{
				_curOpponent.Defeated = isWin;
				_curOpponent.DefeatedBy = !isWin;
			}
			if (isWin)
				PersistentDataController.Instance.User.Records.ServerUpdated.ArenaStagesWon++;

			if (onComplete != null)
				onComplete();
		}, () =>
		{
			if (onComplete != null)
				onComplete();
		});
	}

	private void SetMyStanding(int rank, int rating, int wins)
	{
		_myRank = rank;
		_myRating = rating;
		_myWins = wins;
	}

	/// <summary>
	/// Sends one arena call for the current user. onSuccess gets the decrypted reply; onError runs
	/// on an "error:" reply. Transport errors are retried after a dialog. The panels show their own
	/// load spinner while they wait.
	/// </summary>
	private void Request(string endpoint, Hashtable hashTable, Action<string> onSuccess, Action onError)
	{
		var originalForm = new WWWForm();
		originalForm.AddField("build", GameGlobals.Build.ToString());
		originalForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);

		var ive = SolvaraAES.Instance.GenerateEncryptionVectorString();
		hashTable["user"] = PersistentDataController.Instance.User.MongoId;
		originalForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashTable), ive));
		originalForm.AddField("iv", ive);

		var url = GameGlobals.WebServerAddr + endpoint;
		WWWUtility.DialogIfUnsucessfulJob(url, originalForm, false, true, (www) =>
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			if (www.text.StartsWith("error:"))
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				if (onError != null)
					onError();
				return true;
			}

			var decryptedResponse = SolvaraAES.Instance.Decrypt(www.text, ive);
			if (Debug.isDebugBuild) Debug.Log(endpoint + ": " + decryptedResponse);

			onSuccess(decryptedResponse);
			return true;
		});
	}
}
