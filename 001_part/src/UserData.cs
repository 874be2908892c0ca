/*
 * Defines the serialized player save record, UserData, with a nested BattleTowerData for an
 * in-progress tower run, and helpers for unit lookup, teams, sorting and promo codes. Units is the
 * list of owned units. TeamData holds unit MongoIds by team and slot, which GetTeamSlot and
 * GetTeam resolve through GetUnitById. The team lookups, SortUnits, GeneratePromoCode and
 * NameForTranslation read the User held by the PersistentDataController singleton, not this
 * instance, so their results describe that User. The stat sorts fetch per-unit base data from the
 * UnitDataService singleton and break ties by MongoId.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class BattleTowerData
{
	public int Season;
	public int CoOpLeft;
	public int CurStageNum;
	public int CurStageTurnCount;
	public int CurStagePattern;
	public int CurStageWave;
	public StageData CurStageData;
	public float[] CurStageEnemiesHp;
	/// <summary>
	/// The collections start empty rather than null, so a freshly created record can be read
	/// without null checks. CurStageData and CurStageEnemiesHp have no initializer and stay null
	/// until assigned.
	/// </summary>
	public Dictionary<string, int[]> OpenedChests = new Dictionary<string, int[]>();
	public Dictionary<string, int> UsedUnits = new Dictionary<string, int>();
	public RewardData[] StageRareRewards = new RewardData[] {};
	public int[] OpenedRareChests = new int[] {};
}

[Serializable]
public class UserData {
    /// <summary>
    /// Cache for GeneratePromoCode: null until the first call, then returned unchanged on every
    /// later call.
    /// </summary>
    private string _promoCodeString;

    [JsonProperty(PropertyName = "_id")]
    public string MongoId;
    public string Name;
    public int TotalNameChanges;
    public string FacebookId;
    public int FenroRiaId;
    public Language PreferredLanguage;

    public UserUnitData LeaderUnit;
    public int ActiveTeamIndex;
    public int FriendLimit;

    /// <summary>
    /// Stays null until a tower run is assigned, so readers must null-check it.
    /// </summary>
    public BattleTowerData BattleTower = null;

	public UserCurrencies Currencies = new UserCurrencies();

    public int ConsecDaysLoggedIn;
    public int LastLoginTime;
    public int ReferralCount;
    public bool ReferralClaimed;
    public bool DisableDuel;
    public bool DisableBattleTower;
    public int DisableChatTillTime;
    public int ArenaVictoryAura; // depricated - but old player data still require this, so cannot delete.
    public int ArenaVictoryAuraExpiry; // depricated - but old player data still require this, so cannot delete.
    public int RestartVersion;
    public string EventTokenSprite = string.Empty;
    public UserProgress Progression = new UserProgress();
    public UserRecords Records = new UserRecords();

    /// <summary>
    /// Wraps the name in @ markers unless the singleton User prefers English. That check reads the
    /// singleton User's PreferredLanguage, not this object's.
    /// </summary>
    public string NameForTranslation
    {
        get
        {
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.English)
            {
                return Name;
            }
            return "@" + Name + "@";
        }
    }

    public bool StopAskForReview;

    /// <summary>  Team data, indexed by team then slot. </summary>
    public string[][] TeamData = new string[][] { new string[4], new string[4], new string[4] };
    /// <summary>
    /// Owned units. TeamData slots and LeaderUnit refer into this list by MongoId, and GetUnitById
    /// resolves those ids by a linear search.
    /// </summary>
    public List<UserUnitData> Units = new List<UserUnitData>();
    public UserFriends Friends = new UserFriends();
    public List<FriendData> Strangers = new List<FriendData>();
    public List<string> LockedUnits = new List<string>();

    /// <summary> Saved in unix timestamp format. </summary>
    public int CreationTime = 0;

    public List<MailData> Mail = new List<MailData>();
    public List<MissionData> DailyMissions = new List<MissionData>();
    public List<MissionData> LifetimeMissions = new List<MissionData>();
    public List<EventMissionData> EventMissions = new List<EventMissionData>();

    public int LastPlayedWorld = 1;
    public int LastPlayedChapter = 1;
    public string ReferralId = "0";
    public bool DisplayPromoCodeNode = true;

    public int MaxChatChannel = 10;
    /// <summary> Stores the last timestamp the user invited a facebook friend. </summary>
    public Dictionary<string, int> FbFriendInviteTimestamp = new Dictionary<string, int>();
    /// <summary> Stores the timestamp a chapter is unlocked. </summary>
    public Dictionary<string, int> LimitedDurationChapterStartTime = new Dictionary<string, int>();

    public IAPRecords IAPRecords = new IAPRecords();
    public CalendarRecords CalendarRecords = new CalendarRecords();
    public List<int> Rainbow = new List<int>();
    public Dictionary<string, int> Shards = new Dictionary<string, int>();

    // valor shop
    public int FusionEventStartTimestamp = 0;
    /// <summary>
    /// Each event is stored as a start and end timestamp pair, and 0 is the default when no event
    /// has been recorded.
    /// </summary>
    public int FusionEventEndTimestamp = 0;

    public int BattleTowerRareShardEventStartTimestamp = 0;
    public int BattleTowerRareShardEventEndTimestamp = 0;

    public int OrbSummonEventStartTimestamp = 0;
    public int OrbSummonEventEndTimestamp = 0;

    public int ValorPointEventStartTimestamp = 0;
    public int ValorPointEventEndTimestamp = 0;

    public Dictionary<string, ValorShopPurchaseRecord> ValorShopPurchases = new Dictionary<string, ValorShopPurchaseRecord>();
    #region Methods

    /// <summary> Gets the corresponding calendar reward based on the current user data set. </summary>
    public CalendarData FindCalendarRewards() {
        // Stays null if no entry matches the current month and no "0-0" fallback entry exists,
        // including when CalendarRewards is empty.
        CalendarData calendarData = null;

        DateTime date = Utility.UnixTimestampToDateTime(SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime);
        // The month is not zero-padded, so the third month produces an id ending in "-3".
        string id = string.Format("{0}-{1}", date.Year, date.Month);

        for (int i = 0; i < CalendarRecords.CalendarRewards.Length; i++) {
            if (CalendarRecords.CalendarRewards[i].Id.Equals(id)) {
                calendarData = CalendarRecords.CalendarRewards[i];
                break;
            } else {
                // An exact month match breaks out at once. Otherwise the last "0-0" entry seen is
                // kept as the fallback.
                if (CalendarRecords.CalendarRewards[i].Id.Equals("0-0")) {
                    calendarData = CalendarRecords.CalendarRewards[i];
                }
            }
        }
        return calendarData;
    }

    /// <summary>  Returns true if unit is used in team </summary>
    public bool IsUnitInTeam(UserUnitData unit) {
        // Delegates each team index to the two-argument overload and returns on the first team
        // that holds the unit.
        for (int i = 0; i < GameGlobals.NumTeamsTotal; ++i) {
			if (IsUnitInTeam(unit, i)) {
				return true;
			}
		}

        return false;
    }

    /// <summary>
    /// Matches by ordinal MongoId comparison, so a different object with the same id still counts
    /// as the leader.
    /// </summary>
    public bool IsLeaderUnit(UserUnitData unit) {
        if (LeaderUnit == null) return false;
        return string.Compare(LeaderUnit.MongoId, unit.MongoId, StringComparison.Ordinal) == 0;
    }

    public bool IsUnitInTeam(UserUnitData unit, int teamIdx) {
        // Checks TeamData on the singleton User, skipping empty (null) slots and comparing ids
        // ordinally.
        for (int i = 0; i < GameGlobals.MaxCharsPerTeam; ++i) {
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData[teamIdx][i] != null &&
                string.Compare(SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData[teamIdx][i], unit.MongoId, StringComparison.Ordinal) == 0) {
                return true;
            }
        }

        return false;
    }

    /// <summary> Returns true if team slot found for unit, and puts out team index and slot index. </summary>
    public bool GetUnitTeamSlot(UserUnitData unit, out int teamIdx, out int slotIdx) {
		// The out values are set to 0 first, so on a false return they read 0,0 and must not be
		// used as a real slot.
		teamIdx = 0;
		slotIdx = 0;
		for (int i = 0; i < GameGlobals.NumTeamsTotal; ++i) {
			for (int j = 0; j < GameGlobals.MaxCharsPerTeam; ++j) {
				// This is a reference comparison: GetTeamSlot returns the instance from Units, so
				// a clone of a unit never matches.
				if (GetTeamSlot(i, j) == unit) {
					teamIdx = i;
					slotIdx = j;
					return true;
				}
			}
		}

		return false;
	}

    /// <summary>  Return a copy of the current team with the four UserUnitData.  </summary>
    public UserUnitData[] GetTeam(int team) {
        // This is a new array, so writing to it does not change TeamData. A slot is null when it
        // is empty or when its id is not found in Units.
        var result = new UserUnitData[GameGlobals.MaxCharsPerTeam];
        for (int i = 0; i < result.Length; i++) {
            result[i] = GetTeamSlot(team, i);
        }
        return result;
    }

    /// <summary>
    /// Reads the id from the singleton User's TeamData but resolves it against this object's Units.
    /// </summary>
    public UserUnitData GetTeamSlot(int team, int slot) {
        string unitId = SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData[team][slot];
        return unitId != null ? GetUnitById(unitId) : null;
    }

    /// <summary>  Returns the unit with the given unique id. </summary>
    public UserUnitData GetUnitById(string unitId) {
        // Returns the first ordinal match, or null when no unit has that id.
        for (int i = 0; i < Units.Count; ++i) {
            if (string.Compare(Units[i].MongoId, unitId, StringComparison.Ordinal) == 0) {
                return Units[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns every owned copy of the given unit number, or an empty array if there is none. The 5
    /// is only the list's starting capacity.
    /// </summary>
    public UserUnitData[] GetUnitsByUnitNum(int unitNum) {
        var result = new List<UserUnitData>(5);
        for (int i = 0; i < Units.Count; ++i) {
            if (Units[i].UnitNum == unitNum) result.Add(Units[i]);
        }
        return result.ToArray();
    }

    /// <summary>
    /// The cap follows the player level from Progression, mapped through CalculateTeamCost.
    /// </summary>
    public int GetTeamMaxCost() {
        return CalculateTeamCost(Progression.CalculateCurLvl());
    }

    /// <summary>
    /// Mathf.Lerp clamps its fraction to 0..1, and the cast truncates. For example, lvl 0 gives 30,
    /// lvl 1 gives 30.7 truncated to 30, lvl 50 gives 65, and any lvl of 100 or more gives 100.
    /// </summary>
    public static int CalculateTeamCost(int lvl) {
        return (int)Mathf.Lerp(30, 100, lvl / 100f);
    }

    /// <summary>
    /// Stores the filter in the user preferences before sorting, so the chosen order is remembered.
    /// </summary>
    public void SortUnits(InventoryFilterEnum filter) {
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter = filter;
        SortUnits();
    }

    /// <summary> Sorts the current units based on the inventory filter. </summary>
    public void SortUnits() {
        // Sorts the singleton User's Units in place. A filter value without a case here leaves the
        // order unchanged.
        switch (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter) {
            case InventoryFilterEnum.ATK:
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Sort(SortUnitsByAtk);
                break;
            case InventoryFilterEnum.COST:
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Sort(SortUnitsByCost);
                break;

            case InventoryFilterEnum.ELEM:
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Sort(SortUnitsByElement);
               break;

            case InventoryFilterEnum.HP:
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Sort(SortUnitsByHp);   
                break;

            case InventoryFilterEnum.LVL:
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Sort(SortUnitsByLvl);   
                break;

            case InventoryFilterEnum.RARE:
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Sort(SortUnitsByRarity);   
                break;

            case InventoryFilterEnum.REC:
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Sort(SortUnitsByRec);   
                break;

            case InventoryFilterEnum.SPD:
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Sort(SortUnitsBySpd);   
                break;

            case InventoryFilterEnum.TIME:
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Sort(SortUnitsByTime);   
                break;
        }
    }

    /// <summary>
    /// The shared tie-breaker for every sort: ascending MongoId order, whose leading eight hex
    /// digits UserUnitData.TimeStamp reads as a timestamp.
    /// </summary>
    private int SortUnitsByTime(UserUnitData x, UserUnitData y) {
        return x.MongoId.CompareTo(y.MongoId);
    }

    /// <summary>
    /// Levels come from each unit's exp along its own ExpCurve, capped at MaxLvl. The higher level
    /// sorts first.
    /// </summary>
    private int SortUnitsByLvl(UserUnitData x, UserUnitData y) {
        var xUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(x.UnitNum);
        var xLvl = x.CalculateCurLvl(xUnitData.ExpCurve, xUnitData.MaxLvl);
        var yUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(y.UnitNum);
        var yLvl = y.CalculateCurLvl(yUnitData.ExpCurve, yUnitData.MaxLvl);
        int result = yLvl.CompareTo(xLvl);

        if (result == 0) {
            return SortUnitsByTime(x, y);
        }

        return result;
    }

    /// <summary>
    /// The stat is floor((HPBase + HPGain × (level − 1)) × type multiplier). For example, a base of
    /// 100, a gain of 10, level 5 and a multiplier of 1.15 give 140 × 1.15 = 161. The higher HP
    /// sorts first.
    /// </summary>
    private int SortUnitsByHp(UserUnitData x, UserUnitData y) {
        var xUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(x.UnitNum);
        var xLvl = x.CalculateCurLvl(xUnitData.ExpCurve, xUnitData.MaxLvl);
        var xHp = Mathf.FloorToInt((xUnitData.HPBase + (xUnitData.HPGain * (xLvl - 1))) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.HP, x.AttrType));
        
        var yUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(y.UnitNum);
        var yLvl = y.CalculateCurLvl(yUnitData.ExpCurve, yUnitData.MaxLvl);
        var yHp = Mathf.FloorToInt((yUnitData.HPBase + (yUnitData.HPGain * (yLvl - 1))) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.HP, y.AttrType));
        int result = yHp.CompareTo(xHp);

        if (result == 0) {
            return SortUnitsByTime(x, y);
        }

        return result;
    }

    /// <summary>
    /// Uses the same formula as the HP sort, with the ATK base, gain and multiplier. The higher
    /// attack sorts first.
    /// </summary>
    private int SortUnitsByAtk(UserUnitData x, UserUnitData y) {
        var xUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(x.UnitNum);
        var xLvl = x.CalculateCurLvl(xUnitData.ExpCurve, xUnitData.MaxLvl);
        var xAtk = Mathf.FloorToInt((xUnitData.AtkBase + (xUnitData.AtkGain * (xLvl - 1))) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.ATK, x.AttrType));

        var yUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(y.UnitNum);
        var yLvl = y.CalculateCurLvl(yUnitData.ExpCurve, yUnitData.MaxLvl);
        var yAtk = Mathf.FloorToInt((yUnitData.AtkBase + (yUnitData.AtkGain * (yLvl - 1))) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.ATK, y.AttrType));
        int result = yAtk.CompareTo(xAtk);

        if (result == 0) {
            return SortUnitsByTime(x, y);
        }

        return result;
    }

    /// <summary>
    /// Uses the same formula with the SPD values. The higher speed sorts first.
    /// </summary>
    private int SortUnitsBySpd(UserUnitData x, UserUnitData y) {
        var xUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(x.UnitNum);
        var xLvl = x.CalculateCurLvl(xUnitData.ExpCurve, xUnitData.MaxLvl);
        var xSpd = Mathf.FloorToInt((xUnitData.SpdBase + (xUnitData.SpdGain * (xLvl - 1))) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.SPD, x.AttrType));

        var yUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(y.UnitNum);
        var yLvl = y.CalculateCurLvl(yUnitData.ExpCurve, yUnitData.MaxLvl);
        var ySpd = Mathf.FloorToInt((yUnitData.SpdBase + (yUnitData.SpdGain * (yLvl - 1))) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.SPD, y.AttrType));
        int result = ySpd.CompareTo(xSpd);

        if (result == 0) {
            return SortUnitsByTime(x, y);
        }

        return result;
    }

    /// <summary>
    /// Uses the same formula with the REC values. The higher recovery sorts first.
    /// </summary>
    private int SortUnitsByRec(UserUnitData x, UserUnitData y) {
        var xUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(x.UnitNum);
        var xLvl = x.CalculateCurLvl(xUnitData.ExpCurve, xUnitData.MaxLvl);
        var xRec = Mathf.FloorToInt((xUnitData.RecBase + (xUnitData.RecGain * (xLvl - 1))) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.REC, x.AttrType));

        var yUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(y.UnitNum);
        var yLvl = y.CalculateCurLvl(yUnitData.ExpCurve, yUnitData.MaxLvl);
        var yRec = Mathf.FloorToInt((yUnitData.RecBase + (yUnitData.RecGain * (yLvl - 1))) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.REC, y.AttrType));
        int result = yRec.CompareTo(xRec);

        if (result == 0) {
            return SortUnitsByTime(x, y);
        }

        return result;
    }

    /// <summary>
    /// Compares the static Cost from the unit's base data, with the higher cost first.
    /// </summary>
    private int SortUnitsByCost(UserUnitData x, UserUnitData y) {
        var xUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(x.UnitNum);
        var yUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(y.UnitNum);
        int result = yUnitData.Cost.CompareTo(xUnitData.Cost);

        if (result == 0) {
            return SortUnitsByTime(x, y);
        }

        return result;
    }   

    /// <summary>
    /// Compares the static Rarity, with the higher rarity first.
    /// </summary>
    private int SortUnitsByRarity(UserUnitData x, UserUnitData y) {
        var xUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(x.UnitNum);
        var yUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(y.UnitNum);
        int result = yUnitData.Rarity.CompareTo(xUnitData.Rarity);

        if (result == 0) {
            return SortUnitsByTime(x, y);
        }

        return result;    
    }

    /// <summary>
    /// Unlike the other sorts, this one is ascending: the lower Elem value comes first.
    /// </summary>
    private int SortUnitsByElement(UserUnitData x, UserUnitData y) {
        var xUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(x.UnitNum);
        var yUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(y.UnitNum);
        int result = xUnitData.Elem.CompareTo(yUnitData.Elem);

        if (result == 0) {
            return SortUnitsByTime(x, y);
        }

        return result;    
    }

    /// <summary> Generates a promo code from the referal id of the user. </summary>
    public string GeneratePromoCode() {
        // The result is cached after the first call, so a later change to ReferralId does not
        // change the returned code.
        if (_promoCodeString != null) return _promoCodeString;
        // Parses the singleton User's ReferralId, which defaults to "0". ulong.Parse throws on any
        // text that is not a plain non-negative integer.
        ulong value = ulong.Parse(SolvaraMonoSingleton<PersistentDataController>.Instance.User.ReferralId);
        _promoCodeString = "A" + Base36Encoder.Base36Encode(value) + Base36Encoder.Hash(value);
        return _promoCodeString;
    }
    #endregion
}
