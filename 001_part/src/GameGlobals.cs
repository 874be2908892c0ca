/*
 * Holds the game's shared configuration. Server, build and region values come from a GameGlobalsSO
 * asset that is loaded once from Resources under "globals" the first time one of those properties
 * is read. Gameplay costs, caps and intervals are fixed constants. The two orb-reward properties
 * triple their base value while server time is inside the user's orb summon event window. Two
 * helpers turn a rarity into a sprite number and a revive count into a cost.
 */
using UnityEngine;

public static class GameGlobals 
{
	public static ServerTypeEnum ConnectionType { get { LoadScriptableObject(); return _so.ConnectionType; } }
	/// <summary>
	/// A Live connection uses the live address; any other type uses staging.
	/// </summary>
	public static string WebServerAddr { get { LoadScriptableObject(); return _so.ConnectionType == ServerTypeEnum.Live ? _so.LiveWebServerAddr : _so.StagingWebServerAddr; } }
	public static string ChatServerAddr { get { LoadScriptableObject(); return _so.ConnectionType == ServerTypeEnum.Live ? _so.ChatServerLive : _so.ChatServerStaging; } }
    /// <summary>
    /// The live address stays unchanged for RestOfWorld; other live regions and staging get every
    /// "https" replaced by "http".
    /// </summary>
    public static string WebServerAddrHttp { get { LoadScriptableObject(); return _so.ConnectionType == ServerTypeEnum.Live ? (_so.Region == ReleaseRegion.RestOfWorld ? _so.LiveWebServerAddr : _so.LiveWebServerAddr.Replace("https", "http")) : _so.StagingWebServerAddr.Replace("https", "http"); } }
    public static string WebServerStagingAddr { get { LoadScriptableObject(); return _so.StagingWebServerAddr; } }
	public static int Build { get { LoadScriptableObject(); return _so.Build; } }
	public static string PhotonBuildString { get { LoadScriptableObject(); return _so.PhotonBuildString; } }
	/// <summary>
	/// Constant true; it does not load the asset.
	/// </summary>
	public static bool ActivateAnalytics { get { return true; }}
	public static ReleaseRegion Region { get { LoadScriptableObject(); return _so.Region; } }
	
	public static readonly int NumTeamsTotal = 3;
	public static readonly int MaxCharsPerTeam = 4;
	public static readonly int MaxCharsPerSquad = 5;
	public static readonly int MaxSkillLvl = 15;
	
	public static readonly int LifeGainInterval = 480;
	
	public static readonly int ArenaStaminaGainInterval = 1800;
	
	public static readonly int GemGachaCost = 50;
	public static readonly int OrbGachaCost = 50;
	public static readonly int StaminaRefillCost = 10;
	public static readonly int ArenaStaminaRefillCost = 10;
	public static readonly int ArenaStaminaCap = 5;
	public static readonly int BoxExpandCost = 10;
	private static readonly int _battleWithStrangerOrbGained = 2;
	private static readonly int _battleWithFriendOrbGained = 4;
	/// <summary>
	/// The window excludes its start and includes its end; the stranger reward goes from 2 to 6
	/// inside it. Both singletons must already exist.
	/// </summary>
	public static int BattleWithStrangerOrbGained { get { return SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > SolvaraMonoSingleton<PersistentDataController>.Instance.User.OrbSummonEventStartTimestamp && 
			SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.OrbSummonEventEndTimestamp ? _battleWithStrangerOrbGained * 3 : _battleWithStrangerOrbGained; } }
	public static int BattleWithFriendOrbGained { get { return SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > SolvaraMonoSingleton<PersistentDataController>.Instance.User.OrbSummonEventStartTimestamp && 
			SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.OrbSummonEventEndTimestamp ? _battleWithFriendOrbGained * 3 : _battleWithFriendOrbGained; } }
	public static readonly int BringFriendToBattleInterval = 21600;
	public static readonly int TotalReferralsAllowed = 10;
	public static readonly int[] BlessingStacksAllowed = new int[] { 10, 20, 30, 40, 50, 60 };
	
	public static readonly float PressAndHoldDuration = 0.5f;
	public static readonly int ArenaTimeOffset = 345600;
	
	// max user level
	public static readonly int MaxUserLevel = 100;
	
	public static readonly int UnlockChapterGem = 10;
	public static readonly int BattleTowerOpenRareChest = 5;
	public static readonly int BattleTowerRemoveFatigueGemReq = 5;
	
	public static readonly int BATTLE_TOWER_WORLD_ID = 100000;
	
	// Android
	public static string APP_STORE_URL
	{
		get { LoadScriptableObject(); return Region == ReleaseRegion.China ? "https://play.google.com/store/apps/details?id=YOUR_APP_ID" : "https://play.google.com/store/apps/details?id=YOUR_APP_ID"; }
	}
    public static readonly string AndroidProjectNumber = "YOUR_ANDROID_PROJECT_NUMBER";
	
	private static GameGlobalsSO _so; 
	
	/// <summary>
	/// Loaded lazily and cached. If Resources.Load finds no asset, _so stays null, the load is
	/// retried on the next read, and the calling property throws.
	/// </summary>
	private static void LoadScriptableObject() 
	{
		if (_so == null) 
		{
			_so = Resources.Load<GameGlobalsSO>("globals");
		}
	}
	
	public static int UnitRarityToDiskSpriteNumber(int rarity) 
	{
		// Integer halving, then clamping to 1..4: rarity 0–3 gives 1, 5 gives 2, 9 and above give
		// 4.
		return Mathf.Clamp(rarity / 2, 1, 4);
	}
    
    public static int ReviveCost(int reviveCount)
    {
        // Base 5 plus 5 for each of the first three revives: 0 gives 5, 1 gives 10, 3 or more give
        // 20, and a negative count gives 5.
        int revivalCost = 5;
        for (int i = 0; i < reviveCount && i < 3; ++i)
            revivalCost += 5;
        return revivalCost;
    }
}
