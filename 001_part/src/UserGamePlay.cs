/*
 * Holds the player data models that Newtonsoft.Json reads and writes: missions, rewards,
 * currencies, IAP and calendar records, lifetime gameplay counters, experience progress and
 * friends. MissionData works out progress for most counter-based mission types as a live
 * difference. It reads a lifetime counter from the user records held by the
 * PersistentDataController singleton and subtracts a baseline stored in MissionParams[0].
 * Self-recording missions (type codes 2000 to 9999) keep their own count instead. UserProgress has
 * a static experience curve that turns total experience into a level, and player-level missions,
 * the progress helpers and FriendData all use it. Several values are kept in ObscuredInt fields
 * and exposed as plain int properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class MissionData
{
    /// <summary>
    /// For counter missions the getter returns the lifetime counter minus the baseline in
    /// MissionParams[0]. For example, TotalUnitsCaptured 57 with a baseline of "50" gives 7. The
    /// result can be negative if the baseline is larger than the counter, so callers that display
    /// it use CurValueClamped. Any exception returns 0, for example a null or empty MissionParams
    /// or user records that are not loaded yet. Because this property is not JsonIgnore'd,
    /// Newtonsoft writes the computed value and assigns it back through the setter on load.
    /// </summary>
    public int CurValue
    {
        get
        {
            try
            {
                switch (this.Type)
                {
                    case MissionType.EventTokenCollected:
                        // Convert.ToInt32 accepts the boxed baseline whether JSON produced a
                        // string or a numeric type. A value that cannot be converted throws and
                        // ends in the catch below.
                        return SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalEventTokensGained - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.CaptureUnit:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.TotalUnitsCaptured - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.ClearAnyAdventureStage:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.AdvStagesCleared - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.ClearAnyEventStage:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.EventStagesCleared - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.CompleteDailyMission:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.DailyMissionsClaimed - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.AttemptDuel:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.LiveDuelAttempted - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.WinDuel:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.LiveDuelStagesWon - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.EarnCoinsFromStage:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.CoinsFromStages - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.EarnGemFromStage:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.GemsFromStages - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.EvolveUnit:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.EvolveFusions - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.EvolveUnitRarity4:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.Rarity4UnitsEvolved - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.EvolveUnitRarity5:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.Rarity5UnitsEvolved - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.NumFusion:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.LevelUpFusions - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.KillEnemies:
                        // This is the only case that reads ClientUpdated records; every other
                        // counter here comes from ServerUpdated.
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ClientUpdated.TotalUnitsDefeated - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.UseFriend:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.FriendsUsed - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.UseCoins:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.TotalCoinsUsed - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.UseStamina:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.TotalStaminaUsed - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.TotalSummons:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.TotalUnitsSummoned - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.FriendsInvited:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.TotalFriendsInvited - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.TimeSentFriendOrbs:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.FriendOrbsTotalTimeSent - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.AttemptArena:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.ArenaStagesAttempted - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.WinArena:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.ArenaStagesWon - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.ClearAnyBattleTowerStage:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.BattleTowerStagesCleared - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.AttemptAnyBattleTowerStage:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.BattleTowerStagesAttempted - System.Convert.ToInt32(MissionParams[0]);
                    // Player-level missions take no baseline. They convert total experience into a
                    // level, so they compare against TargetValueParsed and not against the raw
                    // experience target.
                    case MissionType.PlayerLevelReached:
                        int lvl = 0; int curExp = 0;
                        UserProgress.CalculateCurLvlAndExp(SolvaraMonoSingleton<PersistentDataController>.Reference.User.Progression.Exp, out lvl,
                            out curExp);
                        return lvl;
                    case MissionType.GemsPurchasedCurMission:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.GemsPurchased - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.GemsPurchasedLifetime:
                        // The lifetime variant skips the baseline subtraction, so gems bought
                        // before the mission existed also count.
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.GemsPurchased;
                    case MissionType.UseStranger:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.StrangersUsed - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.CoOpAttempted:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.CoopModeAttempted - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.CoOpCleared:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.CoopModeCleared - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.ViewAd:
                        return SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.MissionAdsViewed - System.Convert.ToInt32(MissionParams[0]);
                    case MissionType.Subscription:
                        // Returns 1 only while the server time is strictly between the stored
                        // start and end timestamps; a time equal to either bound gives 0.
                        if (SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime > SolvaraMonoSingleton<PersistentDataController>.Instance.User.IAPRecords.StartSubscriptionTimestamp
                            && SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime < SolvaraMonoSingleton<PersistentDataController>.Instance.User.IAPRecords.EndSubscriptionTimestamp)
                            return 1;
                        return 0;
                    default:
                        // Self-recording missions return their stored count. Any other unhandled
                        // type logs an error and breaks out to the final return of 0.
                        if (this.IsSelfRecordingMission)
                        {
                            return this._curValue;
                        }
                        else
                        {
                            Debug.LogError("Calculations not coded for this mission: " + this.Type.ToString());
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                // Exceptions are swallowed in every build and logged only in debug builds, so a
                // failed lookup looks the same as zero progress.
                if (Debug.isDebugBuild)
                    Debug.LogError(e.Message);
            }
            return 0;
        }
        // The raw setter stores the value without clamping and without raising the client-update
        // flag; client code goes through CurValueClientSet.
        set { this._curValue = value; }
    }

    /// <summary>
    /// Client-side write path, meant only for self-recording missions; for any other type it
    /// changes nothing and only logs in debug builds.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public int CurValueClientSet
    {
        get { return CurValue; }
        set
        {
            if (IsSelfRecordingMission)
            {
                // Returning early on an unchanged value keeps _isUpdatedOnClient from being raised
                // when there is nothing new to sync.
                if (_curValue == value)
                    return;

                // Caps the value from above only. With TargetValue 10, setting 12 stores 10, while
                // a negative value is stored as is.
                if (value > TargetValue)
                    value = TargetValue;

                _curValue = value;
                // Marks the mission as changed locally; the flag stays set until something assigns
                // IsUpdatedOnClient again.
                _isUpdatedOnClient = true;
            }
            else if (Debug.isDebugBuild)
            {
                Debug.LogError("Do not set values for non self recording missions");
            }
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public int CurValueClamped
    {
        // Clamps to the range 0..TargetValue for display; the upper bound is the raw TargetValue,
        // not TargetValueParsed.
        get { return Mathf.Clamp(CurValue, 0, TargetValue); }
    }

    /// <summary>
    /// For PlayerLevelReached the stored TargetValue is a total experience amount, which is turned
    /// into a level through the shared curve. Every other type returns the stored target unchanged.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public int TargetValueParsed
    {
        get
        {
            switch (Type)
            {
                case MissionType.PlayerLevelReached:
                    int lvl = 0; int curExp = 0;
                    UserProgress.CalculateCurLvlAndExp(TargetValue, out lvl,
                        out curExp);
                    return lvl;
                default:
                    return TargetValue;
            }
        }
        // Writes the raw target with no conversion, so for PlayerLevelReached the value assigned
        // is stored as experience.
        set { TargetValue = value; }
    }

    /// <summary>
    /// Mapped to the JSON key "_id".
    /// </summary>
    [Newtonsoft.Json.JsonProperty(PropertyName = "_id")]
    public int Id;
    public bool IsSpecial;

    public int SortPriority;
    public string Title;
    public string CustomDescription;
    public MissionType Type;
    public int TargetValue;
    /// <summary>
    /// Element 0 holds the counter baseline for counter-based types. It is typed object because the
    /// deserialized value may be a string or a number, and CurValue converts it on each read.
    /// </summary>
    public object[] MissionParams;
    public RewardData Reward;
    public bool Claimed;

    /// <summary>
    /// ObscuredInt keeps the count encoded in memory and converts implicitly to and from int. This
    /// private field is not written by Newtonsoft itself; it persists through the CurValue
    /// property.
    /// </summary>
    ObscuredInt _curValue;

    /// <summary>
    /// Not serialized; it is set by CurValueClientSet and read or reset through IsUpdatedOnClient.
    /// </summary>
    bool _isUpdatedOnClient;
    [Newtonsoft.Json.JsonIgnore]
    public bool IsUpdatedOnClient { get { return _isUpdatedOnClient; } set { _isUpdatedOnClient = value; } }

    [Newtonsoft.Json.JsonIgnore]
    public bool IsSelfRecordingMission { get { return (int)Type >= 2000 && (int)Type < 10000; } }

    [Newtonsoft.Json.JsonIgnore]
    public bool IsComplete { get { return CurValue >= TargetValueParsed; } }

    [Newtonsoft.Json.JsonIgnore]
    public string Description
    {
        get
        {
            // A non-empty custom description replaces the generated text but still gets the
            // progress suffix; null or empty falls through to the switch.
            if (CustomDescription != null && !CustomDescription.Equals(string.Empty))
                return CustomDescription + " (" + CurValueClamped + "/" + TargetValueParsed + ")";

            StringBuilder sb = new StringBuilder(16);
            switch (Type)
            {
                case MissionType.EventTokenCollected:
                    sb.Append("Collect " + TargetValue + " Event Token");
                    break;
                case MissionType.CaptureUnit:
                    sb.Append("Capture " + TargetValue + " Units from Stages");
                    break;
                case MissionType.ClearAnyAdventureStage:
                    sb.Append("Clear " + TargetValue + " Adventure Stages");
                    break;
                case MissionType.ClearAnyEventStage:
                    sb.Append("Clear " + TargetValue + " Event Stages");
                    break;
                case MissionType.CompleteDailyMission:
                    sb.Append("Complete " + TargetValue + " Daily Missions");
                    break;
                case MissionType.AttemptDuel:
                    sb.Append("Attempt " + TargetValue + " Live Duels");
                    break;
                case MissionType.WinDuel:
                    sb.Append("Win " + TargetValue + " Live Duels");
                    break;
                case MissionType.EarnCoinsFromStage:
                    sb.Append("Earn " + TargetValue + " Coins from Stages");
                    break;
                case MissionType.EarnGemFromStage:
                    sb.Append("Earn " + TargetValue + " Gems from Stages");
                    break;
                case MissionType.EvolveUnit:
                    sb.Append("Evolve " + TargetValue + " Spheres");
                    break;
                case MissionType.EvolveUnitRarity4:
                    // The singular form is used only when TargetValue is 1 or less; 1 gives
                    // "Sphere", 2 gives "Spheres".
                    sb.Append("Evolve " + TargetValue + (TargetValue > 1 ? " Spheres" : " Sphere") + " to 4 Stars");
                    break;
                case MissionType.EvolveUnitRarity5:
                    sb.Append("Evolve " + TargetValue + (TargetValue > 1 ? " Spheres" : " Sphere") + " to 5 Stars");
                    break;
                case MissionType.NumFusion:
                    sb.Append("Perform " + TargetValue + " Sphere Fusions");
                    break;
                case MissionType.KillEnemies:
                    sb.Append("Vanquish " + TargetValue + " Enemies");
                    break;
                case MissionType.UseFriend:
                    sb.Append("Bring " + TargetValue + " friends to Battle");
                    break;
                case MissionType.UseCoins:
                    sb.Append("Spend " + TargetValue + " Coins");
                    break;
                // UseOrbs and UseGems have text here but no case in CurValue, so their progress
                // comes from CurValue's default branch.
                case MissionType.UseOrbs:
                    sb.Append("Spend " + TargetValue + " Orbs");
                    break;
                case MissionType.UseGems:
                    sb.Append("Spend " + TargetValue + " Gems");
                    break;
                case MissionType.UseStamina:
                    sb.Append("Spend " + TargetValue + " Stamina");
                    break;
                case MissionType.PlayerLevelReached:
                    // Uses TargetValueParsed so the text shows a level and not the raw experience
                    // target.
                    sb.Append("Clear stages and obtain experience to reach level " + TargetValueParsed);
                    break;
                case MissionType.TotalSummons:
                    sb.Append("Summon " + TargetValue + " monsters");
                    break;
                case MissionType.FriendsInvited:
                    sb.Append("Invite " + TargetValue + " Facebook friends");
                    break;
                case MissionType.TimeSentFriendOrbs:
                    sb.Append("Send " + TargetValue + " friends Orbs");
                    break;
                case MissionType.GemsPurchasedCurMission:
                // Both gem purchase types share one text; they differ only in whether CurValue
                // subtracts a baseline.
                case MissionType.GemsPurchasedLifetime:
                    sb.Append("Purchase " + TargetValue + " gems from shop");
                    break;
                case MissionType.UseStranger:
                    sb.Append("Bring " + TargetValue + " strangers to battle");
                    break;
                case MissionType.Subscription:
                    sb.Append("Purchase a 30 Day subscription from the shop");
                    break;
                case MissionType.AttemptArena:
                    sb.Append("Attempt " + TargetValue + " Arena matches");
                    break;
                case MissionType.WinArena:
                    sb.Append("Win " + TargetValue + " Arena matches");
                    break;
                case MissionType.ClearAnyBattleTowerStage:
                    sb.Append("Clear " + TargetValue + " Battle Tower " + (TargetValue > 1 ? "Stages" : "Stage"));
                    break;
                case MissionType.AttemptAnyBattleTowerStage:
                    sb.Append("Attempt " + TargetValue + " Battle Tower " + (TargetValue > 1 ? "Stages" : "Stage"));
                    break;
                case MissionType.CoOpAttempted:
                    sb.Append("Attempt " + TargetValue + " Co-op Mode");
                    break;
                case MissionType.CoOpCleared:
                    sb.Append("Clear " + TargetValue + " Co-Op Mode");
                    break;
                case MissionType.ViewAd:
                    sb.Append("View " + TargetValue + " Video Ads");
                    break;
                default:
                    // Unknown types return an empty string without the progress suffix and only
                    // log a warning.
                    Debug.LogWarning("Missing mission text! " + Type.ToString());
                    return string.Empty;
            }
            // Appends progress as clamped current over parsed target, e.g. "Clear 5 Adventure
            // Stages (3/5)".
            sb.Append(" (" + CurValueClamped + "/" + TargetValueParsed + ")");
            return sb.ToString();
        }
    }
}

[Serializable]
public class RewardData
{
    /// <summary>
    /// The member names are also used to build icon names in ItemIcon, so renaming a member changes
    /// the icon it looks up.
    /// </summary>
    public enum RewardTypeEnum
    {
        Coin,
        Orb,
        Gem,
        Stamina,
        BoxSpace,
        Unit,
        ArenaTicket,
        ValorPoint,
        PremiumSummon,
        RarePremiumSummon,
        Shard,
        ViewAd
    }

    public RewardTypeEnum Type;
    public int Qty;
    public int[] Params;

    [Newtonsoft.Json.JsonIgnore]
    public string ItemIcon { get { return "iconReward" + Type.ToString(); } }
    [Newtonsoft.Json.JsonIgnore]
    public string IconOverlay
    {
        get
        {
            // Only shard rewards get an overlay; null means no overlay for every other type.
            if (Type == RewardTypeEnum.Shard)
                return "shard";
            return null;
        }
    }
}

[Serializable]
public class UserCurrencies
{
    /// <summary>
    /// Not serialized. It is invoked after each setter of Coins, Gems, Orbs, ValorPoints, Stamina,
    /// ArenaTickets and BoxSpace, but not after the regen timestamps or EventToken. The null check
    /// lets the setters run with no subscriber.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public Action OnCurrenciesUpdated;

    /// <summary>
    /// Balances are held as ObscuredInt and reach JSON through the public int properties, so the
    /// JSON keys are the property names, not these field names.
    /// </summary>
    ObscuredInt _coins;
    ObscuredInt _gems;
    ObscuredInt _orbs;
    ObscuredInt _valorPoints;
    ObscuredInt _boxSpace;
    ObscuredInt _eventToken;

    ObscuredInt _stamina;
    ObscuredInt _lastStamRegen;

    ObscuredInt _arenaStamina;
    ObscuredInt _pvpLastStamRegen;

    /// <summary>
    /// Every assignment raises the callback, even one that leaves the value unchanged, and that
    /// includes assignments made during deserialization once a subscriber is attached.
    /// </summary>
    public int Coins { get { return _coins; } set { _coins = value; if (OnCurrenciesUpdated != null) OnCurrenciesUpdated(); } }
    public int Gems { get { return _gems; } set { _gems = value; if (OnCurrenciesUpdated != null) OnCurrenciesUpdated(); } }
    public int Orbs { get { return _orbs; } set { _orbs = value; if (OnCurrenciesUpdated != null) OnCurrenciesUpdated(); } }
    public int ValorPoints { get { return _valorPoints; } set { _valorPoints = value; if (OnCurrenciesUpdated != null) OnCurrenciesUpdated(); } }

    public int Stamina { get { return _stamina; } set { _stamina = value; if (OnCurrenciesUpdated != null) OnCurrenciesUpdated(); } }
    /// <summary>
    /// Arena tickets are stored in the field named for arena stamina; the JSON key is ArenaTickets.
    /// </summary>
    public int ArenaTickets { get { return _arenaStamina; } set { _arenaStamina = value; if (OnCurrenciesUpdated != null) OnCurrenciesUpdated(); } }

    public int BoxSpace { get { return _boxSpace; } set { _boxSpace = value; if (OnCurrenciesUpdated != null) OnCurrenciesUpdated(); } }
    public int LastStamRegen { get { return _lastStamRegen; } set { _lastStamRegen = value; } }
    /// <summary>
    /// Backed by the field named for the PvP stamina regen; no update callback is raised here.
    /// </summary>
    public int LastArenaTicketsRefresh { get { return _pvpLastStamRegen; } set { _pvpLastStamRegen = value; } }

    public int EventToken { get { return _eventToken; } set { _eventToken = value; } }

    /// <summary>
    /// Up to level 50 the result is a linear ramp from 15 to 50; above level 50 it equals the
    /// level. Level 1 gives floor(0.7) + 15 = 15, level 10 gives 7 + 15 = 22, level 50 gives 50 and
    /// level 51 gives 51, so the curve is continuous at 50.
    /// </summary>
    public static int GetMaxStaminaAtLvl(int curPlayerLvl)
    {
        if (curPlayerLvl > 50)
            return curPlayerLvl;
        // 35 * curPlayerLvl is computed as an int before the float division; a level of 0 or below
        // gives 15 or less.
        return Mathf.FloorToInt(35 * curPlayerLvl / 50f) + 15; // y = mx + b
    }
}

[Serializable]
public class IAPRecords
{
    /// <summary>
    /// These bounds are compared with the server time in the Subscription mission, where both ends
    /// are exclusive.
    /// </summary>
    public int StartSubscriptionTimestamp;
    public int EndSubscriptionTimestamp;
    public List<IAPPurchaseRecord> IAPPurchased = new List<IAPPurchaseRecord>();
}

[Serializable]
public class CalendarRecords
{
    /// <summary>
    /// Calendar and gift counters are stored as ObscuredInt and serialized through the int
    /// properties below.
    /// </summary>
    ObscuredInt _lastCalendarCollectionTimestamp;
    ObscuredInt _numOfCalendarCollectionThisMonth;

    ObscuredInt _lastGiftCollectionTimestamp;
    ObscuredInt _numOfNewBattlerGiftsCollected;

    public int LastCalendarCollectionTimestamp { get { return _lastCalendarCollectionTimestamp; } set { _lastCalendarCollectionTimestamp = value; } }
    public int NumOfCalendarCollectionThisMonth { get { return _numOfCalendarCollectionThisMonth; } set { _numOfCalendarCollectionThisMonth = value; } }

    public int LastGiftCollectionTimestamp { get { return _lastGiftCollectionTimestamp; } set { _lastGiftCollectionTimestamp = value; } }
    public int NumOfNewBattlerGiftsCollected { get { return _numOfNewBattlerGiftsCollected; } set { _numOfNewBattlerGiftsCollected = value; } }

    public CalendarData[] CalendarRewards;
}

[Serializable]
public class UserPushNotification
{
    public string DeviceToken;
    public int DeviceType;
    public int DeviceStatus;
}

[Serializable]
public class UserRecords
{
    /// <summary>
    /// Both halves are created with the object, so a new UserRecords never has null sections.
    /// Missions read ServerUpdated, except KillEnemies, which reads ClientUpdated.
    /// </summary>
    public UserRecordsServerUpdated ServerUpdated = new UserRecordsServerUpdated();
    public UserRecordsClientUpdated ClientUpdated = new UserRecordsClientUpdated();
}

[Serializable]
public class UserRecordsServerUpdated
{
    //GENERAL
    public int ActiveSkillLevelsGained;
    public int FriendSkillLevelsGained;
    public int PassiveSkillLevelsGained;
    public int UniqueStagesCleared;
    public int StagesAttempted;
    public int StagesCleared;
    public int AdvStagesAttempted;
    public int AdvStagesCleared;
    public int EventStagesAttempted;
    public int EventStagesCleared;
    public int ArenaStagesAttempted;
    public int ArenaStagesWon;
    public int LiveDuelAttempted;
    public int LiveDuelStagesWon;
    public int PvpStagesAttempted;
    public int PvpStagesWon;
    public int SPModeAttempted;
    public int SPModeCleared;
    public int CoopModeAttempted;
    public int CoopModeCleared;
    public int BattleTowerStagesAttempted;
    public int BattleTowerStagesCleared;
    public int BattleTowerCoOpHelp;
    public int LargestConsecLoginStreak;
    public int UniqueDaysLoggedIn;
    //CURRENCIES
    public int TotalCoinsGained;
    public int CoinsFromStages;
    public int CoinsFromSellingUnits;
    public int CoinsFromMail;
    public int CoinsFromMissions;
    public int CoinsFromPurchases;
    public int CoinsFromValorShop;
    public int CoinsFromBattleTower;
    public int TotalCoinsUsed;
    public int CoinsUsedToLevelUnits;
    public int CoinsUsedToEvolveUnits;
    public int TotalOrbsGained;
    public int OrbsFromStages;
    public int OrbsFromPeerUsage;
    public int OrbsFromMissions;
    public int OrbsFromMail;
    public int OrbsFromValorShop;
    public int OrbsFromBattleTower;
    public int TotalArenaTicketsGained;
    public int ArenaTicketsBattleTower;
    public int ArenaTicketsFromMail;
    public int TotalOrbsUsed;
    public int OrbsUsedToSummonUnits;
    public int TotalGemsGained;
    public int GemsFromStages;
    public int GemsFromMail;
    public int GemsPurchased;
    public int GemsFromMissions;
    public int GemsFromValorShop;
    public int GemsFromBattleTower;
    public int TotalGemsUsed;
    public int GemsUsedToSummonUnits;
    public int GemsUsedToExpandInventory;
    public int GemsUsedToExpandFriendsList;
    public int GemsUsedToRefreshStamina;
    public int GemsUsedToRetryStages;
    public int GemsUsedToRefreshArenaTickets;
    public int GemsUsedToRefreshEventDuration;
    public int TotalEventTokensGained;
    public int TotalEventTokensUsed;
    public int TotalStaminaUsed;
    //COLLECTION
    public int UniqueUnitsOwned;
    public int TotalUnitsEverOwned;
    /// <summary>
    /// Must stay sorted ascending, because AddUnitsOwnBeforeIfNotExist finds entries by binary
    /// search.
    /// </summary>
    public List<int> UnitsOwnedBefore = new List<int>();
    public int TotalUnitsCaptured;
    public int FireUnitsCaptured;
    public int WaterUnitsCaptured;
    public int GrassUnitsCaptured;
    public int LightUnitsCaptured;
    public int DarkUnitsCaptured;
    public int Rarity1UnitsCaptured;
    public int Rarity2UnitsCaptured;
    public int Rarity3UnitsCaptured;
    public int Rarity4UnitsCaptured;
    public int Rarity5UnitsCaptured;
    public int Rarity6UnitsCaptured;
    public int TotalUnitsSummoned;
    public int FireUnitsSummoned;
    public int WaterUnitsSummoned;
    public int GrassUnitsSummoned;
    public int LightUnitsSummoned;
    public int DarkUnitsSummoned;
    public int Rarity1UnitsSummoned;
    public int Rarity2UnitsSummoned;
    public int Rarity3UnitsSummoned;
    public int Rarity4UnitsSummoned;
    public int Rarity5UnitsSummoned;
    public int Rarity6UnitsSummoned;
    public int UnitsFusedForEvolution;
    public int EvolveFusions;
    public int Rarity2UnitsEvolved;
    public int Rarity3UnitsEvolved;
    public int Rarity4UnitsEvolved;
    public int Rarity5UnitsEvolved;
    public int Rarity6UnitsEvolved;
    public int UnitsFusedForLeveling;
    public int LevelUpFusions;
    public int LevelUp1p5Successes;
    public int LevelUp2p0Successes;
    public int LevelUp3p0Successes;
    public int TotalUnitsSold;
    //MISSION
    public int DailyMissionsClaimed;
    public int AchievementsClaimed;
    /// <summary>
    /// Computed and get-only. Newtonsoft writes it out but cannot assign it back when reading.
    /// </summary>
    public int TotalMissionsClaimed { get { return DailyMissionsClaimed + AchievementsClaimed; } }
    public int FriendsUsed;
    public int StrangersUsed;
    public int TotalFriendsInvited;
    public int FriendOrbsTotalTimeSent;
    public int FriendOrbsTimeSentToday;
    public int MissionAdsViewed;

    /// <summary>
    /// Returns true and inserts only when the unit number is absent. BinarySearch gives a negative
    /// result for a missing value on a sorted list, and the list is sorted again after Add so later
    /// searches stay valid. If the list were loaded out of order, the search could miss an existing
    /// entry and add a duplicate.
    /// </summary>
    public bool AddUnitsOwnBeforeIfNotExist(int unitNum)
    {
        if (UnitsOwnedBefore.BinarySearch(unitNum) < 0)
        {
            UnitsOwnedBefore.Add(unitNum);
            UnitsOwnedBefore.Sort();
            return true;
        }
        return false;
    }
}

public class IAPPurchaseRecord
{
    public string Id;
    public int Timestamp;
}

[Serializable]
public class UserRecordsClientUpdated
{
    //BATTLE
    public int ActiveSkillActivations;
    /// <summary>
    /// Source counter for KillEnemies missions.
    /// </summary>
    public int TotalUnitsDefeated;
    public int FireUnitsDefeated;
    public int WaterUnitsDefeated;
    public int GrassUnitsDefeated;
    public int LightUnitsDefeated;
    public int DarkUnitsDefeated;
    public int OneTurnMostDamage;
    public int OneTurnMostRicochets;
    public int OneTurnMostHits;
    public int OneTurnMostUnitsCaptured;
    public int OneStageMostGemRetries;
    public int OneStageMostBoostsCollected;
    public int OneStageMostFriendsActivated;
    public int OneStageMostUnitsCaptured;
}

[Serializable]
public class UserProgress
{
    /// <summary>
    /// Total experience earned over all levels; the current level and the progress within it are
    /// derived from it on every call.
    /// </summary>
    public int Exp;
    public int TutorialClearedTimestamp;

    public Dictionary<string, int> StagesCleared = new Dictionary<string, int>();
    public Dictionary<string, int> StagesClearedD2 = new Dictionary<string, int>();
    public Dictionary<string, int> StagesClearedD3 = new Dictionary<string, int>();

    /// <summary>
    /// Returns the fraction of the current level's cost already earned. At the maximum level it
    /// returns 1 instead.
    /// </summary>
    public float CalculateExpPercentageToReachNxtLvl()
    {
        int curLvl = 1; int curExp = 0;
        CalculateCurLvlAndExp(Exp, out curLvl, out curExp);

        if (curLvl >= GameGlobals.MaxUserLevel)
            return 1;

        // Example: 60 total experience gives level 3 with 11 left over, so this returns 11 divided
        // by the level-3 cost of 91, about 0.12.
        return (float)curExp / (float)ExpRequiredToReachNextLevel(curLvl);
    }

    public int CalculateCurLvl()
    {
        int curLvl = 1; int curExp = 0;
        CalculateCurLvlAndExp(Exp, out curLvl, out curExp);

        return curLvl;
    }

    public int CalculateCurLvlExp()
    {
        int curLvl = 1; int curExp = 0;
        CalculateCurLvlAndExp(Exp, out curLvl, out curExp);

        return curExp;
    }

    public int CalculateCurExpRequiredToReachNextLevel()
    {
        int curLvl = 1; int curExp = 0;
        CalculateCurLvlAndExp(Exp, out curLvl, out curExp);

        // At the maximum level the leftover experience keeps growing past the level cost, so this
        // can be zero or negative.
        return ExpRequiredToReachNextLevel(curLvl) - curExp;
    }

    /// <summary>
    /// Walks up from level 1, subtracting each level's cost while the remaining experience covers
    /// it and the level is below GameGlobals.MaxUserLevel. Trace for 60: the cost of level 1 is 10,
    /// leaving 50 at level 2; the cost of level 2 is 39, leaving 11 at level 3; the cost of level 3
    /// is 91, which stops the loop. Negative input never enters the loop and comes back as level 1
    /// with negative leftover.
    /// </summary>
    public static void CalculateCurLvlAndExp(int totalExp, out int lvl, out int expAtLvl)
    {
        lvl = 1;
        expAtLvl = totalExp;
        int expToClearLevel = 0;
        // The cost is assigned inside the condition and tested before the level cap, so at the cap
        // it is computed but not subtracted. Experience past the cap stays in expAtLvl.
        while ((expAtLvl >= (expToClearLevel = ExpRequiredToReachNextLevel(lvl))) && lvl < GameGlobals.MaxUserLevel)
        {
            expAtLvl -= expToClearLevel;
            lvl++;
        }
    }

    public static int ExpRequiredToReachNextLevel(int curLvl)
    {
        // The cost grows as 29.29 * (curLvl - 1)^1.478 + 10, floored. Level 1 costs 10 because the
        // power term is 0, level 2 costs floor(39.29) = 39 and level 3 costs 91.
        return Mathf.FloorToInt(2.929f * Mathf.Pow(curLvl - 1, 1.478f) * 10 + 10);
    }
}

[Serializable]
public class FriendData
{
    /// <summary>
    /// Mapped to the JSON key "_id".
    /// </summary>
    [Newtonsoft.Json.JsonProperty(PropertyName = "_id")]
    public string MongoId;

    public string Name;
    public string FacebookId;

    public int Exp;
    public UserUnitData LeaderUnit;

    public int LastUsedTime;
    public int LastLoginTime;
    public int LastOrbSendTime;
    public int RequestTime;
    public int PvpPoints;

    /// <summary>
    /// Uses the same experience curve as the local player, so a friend's level follows the same
    /// rules as the player's.
    /// </summary>
    public int CalculateCurLvl()
    {
        int curLvl = 1; int curExp = 0;
        UserProgress.CalculateCurLvlAndExp(Exp, out curLvl, out curExp);

        return curLvl;
    }
}

[Serializable]
public class UserFriends
{
    public List<FriendData> Active = new List<FriendData>();
    public List<FriendData> PendingOtherApproval = new List<FriendData>();
    public List<FriendData> PendingSelfApproval = new List<FriendData>();
}

[Serializable]
public class UserTimedChapterRecord
{
    public int World;
    public int Chapter;
    public int StartTime;
}

[Serializable]
public class ValorShopPurchaseRecord
{
    public int PurchaseCount;
    public int LastPurchaseSeason;
}
