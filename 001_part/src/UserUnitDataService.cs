/*
 * Sends unit operations (team and lock setup, tutorial completion, level-up fusion, evolution,
 * selling, currency summons, shard summons and leader choice) to the web server and applies the
 * replies to the locally held user. Each public method builds a WWWForm with the build and restart
 * fields, serializes its parameters to JSON, encrypts them with a freshly generated IV and posts
 * both to a PHP endpoint through WWWUtility. The reply callback returns false on a transport error
 * and, in the dialog-based calls, on an "error:" reply. On success it decrypts with the same IV,
 * deserializes one of the nested result classes, and updates the user's units, currencies and
 * server-updated records. It then raises the matching event or callback, and sends Unity Analytics
 * events when GameGlobals.ActivateAnalytics is set. All state lives in PersistentDataController's
 * User, read through the singleton on every access, so that user must exist before any method here
 * is called.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Analytics;
using Newtonsoft.Json;

/// <summary>
/// Handles communication between client and server for manipulating UserUnitData.
/// </summary>
public class UserUnitDataService: SolvaraMonoSingleton<UserUnitDataService>
{
    #region Events

    public delegate void OnDataChangeDelegate();
    /// <summary>
    /// Each of these four signatures receives the deserialized reply of one server call and types
    /// the matching event below.
    /// </summary>
    public delegate void OnGachaCompleteDelegate(GachaReturnData returnData);
    public delegate void OnFusionCompleteDelegate(FuseUnitReturnData returnData);
    public delegate void OnEvolveCompleteDelegate(EvolveUnitReturnData returnData);
    public delegate void OnSellCompleteDelegate(SellUnitsReturnData returnData);

    /// <summary>
    /// Raised from inside the reply callback only after the local user has been updated, so
    /// subscribers already see the new units, balances and records.
    /// </summary>
    public event OnGachaCompleteDelegate OnGachaComplete;
    public event OnFusionCompleteDelegate OnFusionComplete;
    public event OnEvolveCompleteDelegate OnEvolveComplete;
    public event OnSellCompleteDelegate OnSellComplete;

    #endregion

    /// <summary>
    /// Chooses which summon endpoint GachaUnit posts to and which currency records and analytics
    /// cost it charges.
    /// </summary>
    public enum GachaType
    {
        Gem,
        Orb
    }

    #region Result Data

    /// <summary>
    /// Reply of a currency summon: the new units plus absolute balances, which GachaUnit copies
    /// over the local currencies rather than subtracting a cost.
    /// </summary>
    public class GachaReturnData
    {
        public UserUnitData[] Units;
        public int OrbsLeft;
        public int GemsLeft;
        public int CoinsLeft;
    }

    /// <summary>
    /// Reply of a shard summon: the created unit and the remaining piece count for the requested
    /// unit number.
    /// </summary>
    public class ShardSummonReturnData
    {
        public UserUnitData Unit;
        public int PiecesLeft;
    }

    /// <summary>
    /// Reply of a level-up fusion. CoinsLeft is an absolute balance; every other int is a delta
    /// added to the main unit's matching field and to records; Multiplier only picks which success
    /// tier is counted.
    /// </summary>
    public class FuseUnitReturnData
    {
        public int CoinsLeft;
        public float Multiplier;
        public int ExpUp;
        public int SSLvlUp;
        public int FSLvlUp;
        public int PS1LvlUp;
        public int PS2LvlUp;
        public int PS3LvlUp;
        public int AtkBlessUp;
        public int HpBlessUp;
        public int RecBlessUp;
        public int SpdBlessUp;
    }

    /// <summary>
    /// Reply of an evolution. CoinsUsed is a cost subtracted from local coins, unlike the absolute
    /// balances in the other replies; LeaderUnit may be null.
    /// </summary>
    public class EvolveUnitReturnData
    {
        public UserUnitData EvolvedUnit;
        public UserUnitData LeaderUnit;
        public int CoinsUsed;
    }

    /// <summary>
    /// Reply of a sale; SellUnits reads only CoinsLeft, an absolute balance, and passes the whole
    /// object to OnSellComplete.
    /// </summary>
    public class SellUnitsReturnData
    {
        public string[] SoldUnitsIds;
        public int CoinsLeft;
    }

    #endregion

    #region Monobehavior

    /// <summary>
    /// Runs the base singleton setup first, then marks the object to survive scene loads so its
    /// event subscribers stay attached across scene changes.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        DontDestroyOnLoad(this);
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Saves a team based on UnitData guids as an account.
    /// </summary>
    public void UpdateTeamSetup()
    {
        if (Debug.isDebugBuild) Debug.Log("Updating team setup");

        // Every request starts with the same two plain fields, the build number and the user's
        // restart version, sent unencrypted beside the encrypted data.
        WWWForm webForm = new WWWForm();
        webForm.AddField("build", GameGlobals.Build.ToString());
        webForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        // A new IV is generated per request; it encrypts the JSON payload and is also sent in the
        // clear in the iv field so the server can decrypt it.
        string IV = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable paramData = new Hashtable(4);
        paramData["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        paramData["activeTeamIndex"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex.ToString();
        paramData["teamData"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData;

        // Only the MongoIds of units whose Lock flag is set are sent; with no locked units
        // lockData is still present as an empty array.
        List<string> unitsLocked = new List<string>();
        for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count; ++i)
        {
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[i].Lock)
                unitsLocked.Add(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[i].MongoId);
        }
        paramData["lockData"] = unitsLocked.ToArray();

        // The whole Hashtable, including the nested team arrays and lock list, becomes one JSON
        // string before encryption.
        webForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(paramData), IV));
        webForm.AddField("iv", IV);

        string web = GameGlobals.WebServerAddr.ToString() + "/unitsSetTeams.php";

        // Uses the repeat variant rather than the dialog one; only a transport error returns
        // false, an error: reply is logged and still returns true, and no local state is changed
        // in either case.
        WWWUtility.RepeatIfUnsucessfulJob(web, webForm,
        delegate(WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }
            else
            {
                if (www.text.StartsWith("error:")) Debug.LogError(www.text);
            }

            return true;
        });
    }

    /// <summary>
    /// Posts the locally stored tutorial clear timestamp, then refreshes IAP package data and, once
    /// that finishes, the main menu pop-ups.
    /// </summary>
    public void CompleteTutorial()
    {
        if (Debug.isDebugBuild) Debug.Log("Completed tutorial");

        WWWForm webForm = new WWWForm();
        webForm.AddField("build", GameGlobals.Build.ToString());
        webForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string IV = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable paramData = new Hashtable(2);
        paramData["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        // The timestamp is read from local progression at call time; whatever value is set there
        // then is what the server receives.
        paramData["tutorialCompleteTime"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.TutorialClearedTimestamp;

        webForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(paramData), IV));
        webForm.AddField("iv", IV);

        string web = GameGlobals.WebServerAddr.ToString() + "/completeTutorial.php";

        WWWUtility.RepeatIfUnsucessfulJob(web, webForm,
        delegate(WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }
            else
            {
                if (www.text.StartsWith("error:")) Debug.LogError(www.text);
            }

            // Reached for any reply without a transport error, including error: text, since that
            // case is only logged; pop-ups are set up inside the IAP callback, so only after that
            // request completes.
            SolvaraMonoSingleton<IAPService>.Instance.GetIAPPackageData(() =>
            {
                SolvaraMonoSingleton<MainMenuManager>.Instance.SetupPopUps();
            });

            return true;
        });
    }

    /// <summary>
    /// Fuses the seed units into mainUnit on the server, then adds the returned deltas locally,
    /// removes the seeds and updates fusion records; seeds must be non-null because each MongoId is
    /// read before the request is sent.
    /// </summary>
    public void FuseUnits(UserUnitData mainUnit, UserUnitData[] seeds)
    {
        // Seeds are sent by MongoId only; the UserUnitData objects themselves are kept by the
        // closure for removal and analytics after the reply.
        string[] stringSeeds = new string[seeds.Length];
        for (int i = 0; i < seeds.Length; ++i)
        {
            stringSeeds[i] = seeds[i].MongoId;
        }

        WWWForm webForm = new WWWForm();
        webForm.AddField("build", GameGlobals.Build.ToString());
        webForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string IV = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable paramData = new Hashtable(3);
        paramData["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        paramData["unitId"] = mainUnit.MongoId;
        paramData["seedIds"] = stringSeeds;

        webForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(paramData), IV));
        webForm.AddField("iv", IV);

        string web = GameGlobals.WebServerAddr.ToString() + "/unitsLevelUp.php";

        // Both a transport error and an error: reply return false below, and in those cases the
        // unit, coins and seeds are left untouched.
        WWWUtility.DialogIfUnsucessfulJob(web, webForm, true, true,
        delegate(WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            if (Debug.isDebugBuild) Debug.Log(www.text);

            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                return false;
            }
            else
            {
                // Decrypted with the IV this request generated, captured by the closure, so each
                // reply is paired with its own request's vector.
                string returnData = SolvaraAES.Instance.Decrypt(www.text, IV);
                if (Debug.isDebugBuild) Debug.Log(returnData);
                // Missing JSON fields stay 0 after deserialization, which adds nothing to the
                // matching unit field or record.
                FuseUnitReturnData data = JsonConvert.DeserializeObject<FuseUnitReturnData>(returnData);

                // make sure we know the unit's previous data
                UnitData mainUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(mainUnit.UnitNum);

                // The level is computed from the old Exp before the deltas are added so analytics
                // can report FromLvl; it stays 0 when no local unit data exists for
                // mainUnit.UnitNum.
                int previousUnitLevel = 0;
                if (mainUnitData != null) previousUnitLevel = mainUnit.CalculateCurLvl(mainUnitData.ExpCurve, mainUnitData.MaxLvl);

                // update the level
                mainUnit.Exp += data.ExpUp;
                // The skill level-up counts are added to the skill Exp fields here and the same
                // counts are added to the skill level records below.
                mainUnit.FSExp += data.FSLvlUp;
                mainUnit.SSExp += data.SSLvlUp;
                mainUnit.PS1Exp += data.PS1LvlUp;
                mainUnit.PS2Exp += data.PS2LvlUp;
                mainUnit.PS3Exp += data.PS3LvlUp;
                mainUnit.AtkBless += data.AtkBlessUp;
                mainUnit.HpBless += data.HpBlessUp;
                mainUnit.RecBless += data.RecBlessUp;
                mainUnit.SpdBless += data.SpdBlessUp;

                // Coins are overwritten with the server balance; the old value is kept to derive
                // the spend. Example: 1000 before and CoinsLeft 700 add 300 to both coin-usage
                // records.
                int prevCoins = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins = data.CoinsLeft;

                // remove the fodder units
                for (int i = 0; i < seeds.Length; ++i)
                {
                    // List.Remove drops the first element equal to each seed; its bool result is
                    // ignored, so a seed not found in User.Units is skipped silently.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Remove(seeds[i]);
                }

                // update user records
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LevelUpFusions++;
                // All three passive skill deltas accumulate into the single
                // PassiveSkillLevelsGained total.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.ActiveSkillLevelsGained += data.SSLvlUp;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FriendSkillLevelsGained += data.FSLvlUp;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.PassiveSkillLevelsGained += data.PS1LvlUp;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.PassiveSkillLevelsGained += data.PS2LvlUp;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.PassiveSkillLevelsGained += data.PS3LvlUp;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsUsed += prevCoins - data.CoinsLeft;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsUsedToLevelUnits += prevCoins - data.CoinsLeft;
                // Counts seeds as passed in, including any that were not found in the list.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsFusedForLeveling += seeds.Length;

                // Only the highest matching tier is counted: Multiplier 2.4 fails the 3.0 test and
                // increments LevelUp2p0Successes; anything below 1.5 counts no success.
                if (data.Multiplier >= 3.0f)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LevelUp3p0Successes++;
                }
                else if (data.Multiplier >= 2.0f)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LevelUp2p0Successes++;
                }
                else if (data.Multiplier >= 1.5f)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LevelUp1p5Successes++;
                }

                // Subscribers run after every local update and before analytics, so they see the
                // fused unit, new coins and removed seeds.
                if (OnFusionComplete != null) OnFusionComplete(data);

                // The mission count is refreshed only while an AdventureMap reference exists; the
                // bottom bar itself is reached through Instance.
                if (SolvaraMonoSingleton<AdventureMap>.Reference != null) SolvaraMonoSingleton<MainMenuBtmBar>.Instance.AdditionalUI.UpdateMissionCount();

                if (GameGlobals.ActivateAnalytics)
                {
                    // A Fusion event is sent only for a main unit of rarity 4 or higher, with both
                    // levels computed from the same exp curve and max level.
                    if (mainUnitData != null && mainUnitData.Rarity >= 4)
                    {
                        int currentUnitLevel = mainUnit.CalculateCurLvl(mainUnitData.ExpCurve, mainUnitData.MaxLvl);

                        Analytics.CustomEvent("Fusion", new Dictionary<string, object>()
                        {
                            { "UnitId", mainUnitData.Id },
                            { "UnitName", mainUnitData.Name },
                            { "Rarity", mainUnitData.Rarity },
                            { "FromLvl", previousUnitLevel },
                            { "ToLvl", currentUnitLevel }
                        });
                    }

                    // Each seed of rarity 4 or higher gets its own event, looked up by UnitNum
                    // from the seed objects even though they have left the inventory.
                    for (int i = 0; i < seeds.Length; ++i)
                    {
                        UnitData fodderUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(seeds[i].UnitNum);
                        if (fodderUnitData.Rarity >= 4)
                        {
                            Analytics.CustomEvent("Fusion: Rare Unit food",
                                                  new Dictionary<string, object>() {
                                { "UnitId", fodderUnitData.Id },
                                { "UnitName", fodderUnitData.Name }
                            });
                        }
                    }
                }
            }

            return true;
        });
    }

    /// <summary>
    /// Evolves baseUnit into evolveToUnitNum on the server, consuming materials, then swaps the new
    /// unit into the inventory and every team, applies leader and coin changes and records the
    /// evolution.
    /// </summary>
    public void EvolveUnit(UserUnitData baseUnit, int evolveToUnitNum, UserUnitData[] materials)
    {
        // Materials are sent as a List of MongoIds, which JSON serializes as the same array form
        // the other calls use.
        List<string> stringMaterials = new List<string>();
        for (int i = 0; i < materials.Length; ++i)
        {
            stringMaterials.Add(materials[i].MongoId);
        }

        WWWForm webForm = new WWWForm();
        webForm.AddField("build", GameGlobals.Build.ToString());
        webForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string IV = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable paramData = new Hashtable(4);
        paramData["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        paramData["unitId"] = baseUnit.MongoId;
        paramData["evoToUnitNum"] = evolveToUnitNum;
        paramData["seedIds"] = stringMaterials;

        webForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(paramData), IV));
        webForm.AddField("iv", IV);

        string web = GameGlobals.WebServerAddr.ToString() + "/unitsEvolve.php";

        WWWUtility.DialogIfUnsucessfulJob(web, webForm, true, true,
        delegate(WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }
            else
            {
                if (www.text.StartsWith("error:"))
                {
                    Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                    return false;
                }
                else
                {
                    if (Debug.isDebugBuild) Debug.Log(www.text);

                    string returnData = SolvaraAES.Instance.Decrypt(www.text, IV);
                    if (Debug.isDebugBuild) Debug.Log(returnData);
                    // Deserialized only after the error check; EvolvedUnit is used without a null
                    // test below, so the reply must include it.
                    EvolveUnitReturnData data = JsonConvert.DeserializeObject<EvolveUnitReturnData>(returnData);

                    // rework the team data
                    for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData.Length; ++i)
                    {
                        // Team arrays are edited in place: every slot in any team holding the base
                        // unit's id now holds the evolved unit's id, since the base unit is
                        // removed from the list just below; null slots are skipped.
                        string[] team = SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData[i];
                        for (int j = 0; j < team.Length; ++j)
                        {
                            if (team[j] != null && team[j].Equals(baseUnit.MongoId))
                            {
                                team[j] = data.EvolvedUnit.MongoId;
                            }
                        }
                    }

                    // remove the previous unit
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Remove(baseUnit);

                    // remove the evolve materials
                    for (int i = 0; i < materials.Length; ++i)
                    {
                        // Only material removal checks Remove's result; a missing material logs a
                        // warning and the loop continues with the rest.
                        if (!SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Remove(materials[i]))
                            Debug.LogWarning("Missing evolve material to remove from inventory after evolving");
                    }

                    // add the new unit
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Add(data.EvolvedUnit);
                    // LeaderUnit is optional in the reply; when present it replaces the user's
                    // leader, and when absent the current leader is kept.
                    if (data.LeaderUnit != null)
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.LeaderUnit = data.LeaderUnit;

                    // Unlike the other calls, coins are decremented by the reply's cost rather
                    // than overwritten with a server balance.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins -= data.CoinsUsed;

                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.EvolveFusions++;

                    // Only rarities 2 through 5 have evolution counters; other rarities, or no
                    // local data for the target number, add nothing here.
                    UnitData evolvedUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(evolveToUnitNum);
                    if (evolvedUnitData != null)
                    {
                        if (evolvedUnitData.Rarity == 5)
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity5UnitsEvolved++;
                        }
                        if (evolvedUnitData.Rarity == 4)
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity4UnitsEvolved++;
                        }
                        if (evolvedUnitData.Rarity == 3)
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity3UnitsEvolved++;
                        }
                        if (evolvedUnitData.Rarity == 2)
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity2UnitsEvolved++;
                        }
                    }
                    // Skill records grow by base-unit Exp minus leader Exp: base SSExp 10 and
                    // leader SSExp 4 add 6. baseUnit still holds its pre-evolve values, since it
                    // was only removed from the list, not changed.
                    if (data.LeaderUnit != null)
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.ActiveSkillLevelsGained += baseUnit.SSExp - data.LeaderUnit.SSExp;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FriendSkillLevelsGained += baseUnit.FSExp - data.LeaderUnit.FSExp;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.PassiveSkillLevelsGained += baseUnit.PS1Exp - data.LeaderUnit.PS1Exp;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.PassiveSkillLevelsGained += baseUnit.PS2Exp - data.LeaderUnit.PS2Exp;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.PassiveSkillLevelsGained += baseUnit.PS3Exp - data.LeaderUnit.PS3Exp;
                    }
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsUsed += data.CoinsUsed;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsUsedToEvolveUnits += data.CoinsUsed;
                    // Counts materials as passed in, including any that triggered the
                    // missing-material warning.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsFusedForEvolution += materials.Length;

                    // Raised after inventory, teams, leader, coins and records have all been
                    // updated.
                    if (OnEvolveComplete != null) OnEvolveComplete(data);

                    if (SolvaraMonoSingleton<AdventureMap>.Reference != null) SolvaraMonoSingleton<MainMenuBtmBar>.Instance.AdditionalUI.UpdateMissionCount();

                    if (GameGlobals.ActivateAnalytics)
                    {
                        // The target data is looked up again; an Evolve event is sent only when it
                        // exists and its rarity is 4 or higher.
                        UnitData evolvedUnitData2 = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(evolveToUnitNum);
                        if (evolvedUnitData2 != null && evolvedUnitData2.Rarity >= 4)
                        {
                            Analytics.CustomEvent("Evolve",
                                                  new Dictionary<string, object>() {
                                { "FromUnit", baseUnit.UnitNum },
                                { "ToUnit", evolveToUnitNum },
                                { "UnitName", evolvedUnitData2.Name },
                                { "Rarity", evolvedUnitData2.Rarity }
                            });
                        }

                        // Each consumed material of rarity 4 or higher is reported in its own
                        // event.
                        for (int i = 0; i < materials.Length; ++i)
                        {
                            UnitData materialUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(materials[i].UnitNum);
                            if (materialUnitData.Rarity >= 4)
                            {
                                Analytics.CustomEvent("Evolve: Rare Unit food",
                                                      new Dictionary<string, object>() {
                                    { "UnitId", materialUnitData.Id },
                                    { "UnitName", materialUnitData.Name }
                                });
                            }
                        }
                    }
                }
            }

            return true;
        });
    }

    /// <summary>
    /// Sells the given units on the server, sets coins to the returned balance, records the gain
    /// and only then removes the units locally.
    /// </summary>
    public void SellUnits(UserUnitData[] unitsToSell)
    {
        // The id array is sized from unitsToSell, so an empty array sends an empty unitIds list
        // and, on success, changes only the coin balance and raises the event.
        string[] stringUnits = new string[unitsToSell.Length];
        for (int i = 0; i < stringUnits.Length; ++i)
        {
            stringUnits[i] = unitsToSell[i].MongoId;
        }

        WWWForm webForm = new WWWForm();
        webForm.AddField("build", GameGlobals.Build.ToString());
        webForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string IV = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable paramData = new Hashtable(2);
        paramData["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        paramData["unitIds"] = stringUnits;

        webForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(paramData), IV));
        webForm.AddField("iv", IV);

        string web = GameGlobals.WebServerAddr.ToString() + "/unitsSell.php";

        WWWUtility.DialogIfUnsucessfulJob(web, webForm, true, true,
        delegate(WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }
            else
            {
                if (Debug.isDebugBuild) Debug.Log(www.text);

                // An "error:" reply is plain text and is tested before decryption.
                if (www.text.StartsWith("error:"))
                {
                    Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                    return false;
                }
                string returnData = SolvaraAES.Instance.Decrypt(www.text, IV);
                if (Debug.isDebugBuild) Debug.Log(returnData);

                SellUnitsReturnData sellreturnData = JsonConvert.DeserializeObject<SellUnitsReturnData>(returnData);

                // The gain is derived from the balance change: 500 before and CoinsLeft 800 add
                // 300 to both the selling and the total coin-gain records.
                int prevCoins = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins = sellreturnData.CoinsLeft;

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsSold += unitsToSell.Length;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsFromSellingUnits += sellreturnData.CoinsLeft - prevCoins;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsGained += sellreturnData.CoinsLeft - prevCoins;

                // Units are removed only after the server confirms the sale, so a failed reply
                // leaves the inventory as it was.
                for (int i = 0; i < unitsToSell.Length; ++i)
                {
                    // remove from inventory
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Remove(unitsToSell[i]);
                }

                // Raised after coins and inventory change; the local removal uses the passed
                // array, not SoldUnitsIds from the reply.
                if (OnSellComplete != null) OnSellComplete(sellreturnData);

                if (GameGlobals.ActivateAnalytics)
                {
                    for (int i = 0; i < unitsToSell.Length; ++i)
                    {
                        // Looked up from the sold objects, which remain readable after removal
                        // from the list.
                        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unitsToSell[i].UnitNum);
                        if (unitData.Rarity >= 4)
                        {
                            Analytics.CustomEvent("Sell: Rare Unit",
                                                  new Dictionary<string, object>() {
                                { "UnitId", unitData.Id },
                                { "UnitName", unitData.Name }
                            });
                        }
                    }
                }
            }

            return true;
        });
    }

    /// <summary>
    /// Summons units with gems or orbs; the type picks the endpoint, and the reply's units and
    /// balances replace local state.
    /// </summary>
    public void GachaUnit(GachaType gachaType, int count)
    {
        WWWForm webForm = new WWWForm();
        webForm.AddField("build", GameGlobals.Build.ToString());
        webForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string IV = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable paramData = new Hashtable(2);
        paramData["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        paramData["count"] = count;
        paramData["currencies"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies; // this is here incase they've already retrieved their items and we can't decrement their funds
        webForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(paramData), IV));
        webForm.AddField("iv", IV);

        string web = GameGlobals.WebServerAddr.ToString();
        // Only the two enum values build a URL; any other cast value logs an error and returns
        // before a request is made.
        if (gachaType == GachaType.Gem)
        {
            web += "/gachaGems.php";
        }
        else if (gachaType == GachaType.Orb)
        {
            web += "/gachaOrbs.php";
        }
        else
        {
            Debug.LogError("Invalid Gacha Type");
            return;
        }

        WWWUtility.DialogIfUnsucessfulJob(web, webForm, true, true,
        delegate(WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }
            else
            {
                if (www.text.StartsWith("error:"))
                {
                    Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                    return false;
                }
                else
                {
                    if (Debug.isDebugBuild) Debug.Log(www.text);

                    string returnData = SolvaraAES.Instance.Decrypt(www.text, IV);
                    if (Debug.isDebugBuild) Debug.Log(returnData);
                    // Units may be empty; the loops below then add nothing and only the balances
                    // change.
                    GachaReturnData data = JsonConvert.DeserializeObject<GachaReturnData>(returnData);

                    // add the new units to the units list
                    for (int i = 0; i < data.Units.Length; ++i)
                    {
                        // Reply units are appended as new entries; nothing checks for ids already
                        // present in the list.
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Add(data.Units[i]);
                    }

                    // update the currency
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems = data.GemsLeft;
                    // All three balances come back absolute, so each overwrites the local value,
                    // including currencies this summon did not spend.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs = data.OrbsLeft;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins = data.CoinsLeft;

                    // update user records
                    if (gachaType == GachaType.Gem)
                    {
                        // Spend is recomputed from the number of units actually returned: 3 units
                        // add 3 × GemGachaCost to both gem records.
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsUsedToSummonUnits += GameGlobals.GemGachaCost * data.Units.Length;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalGemsUsed += GameGlobals.GemGachaCost * data.Units.Length;
                    }
                    else if (gachaType == GachaType.Orb)
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.OrbsUsedToSummonUnits += GameGlobals.OrbGachaCost * data.Units.Length;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalOrbsUsed += GameGlobals.OrbGachaCost * data.Units.Length;
                    }

                    for (int i = 0; i < data.Units.Length; ++i)
                    {
                        // Each summoned unit counts toward the totals and into one element and one
                        // rarity bucket; Nature goes to the Grass counter, and rarities outside 1
                        // to 6 only reach the totals.
                        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(data.Units[i].UnitNum);

                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsSummoned++;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;

                        if (unitData.Elem == ElementEnum.Dark)
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.DarkUnitsSummoned++;
                        }
                        else if (unitData.Elem == ElementEnum.Light)
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LightUnitsSummoned++;
                        }
                        else if (unitData.Elem == ElementEnum.Fire)
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FireUnitsSummoned++;
                        }
                        else if (unitData.Elem == ElementEnum.Water)
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.WaterUnitsSummoned++;
                        }
                        else if (unitData.Elem == ElementEnum.Nature)
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GrassUnitsSummoned++;
                        }

                        if (unitData.Rarity == 1)
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity1UnitsSummoned++;
                        }
                        else if (unitData.Rarity == 2)
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity2UnitsSummoned++;
                        }
                        else if (unitData.Rarity == 3)
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity3UnitsSummoned++;
                        }
                        else if (unitData.Rarity == 4)
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity4UnitsSummoned++;
                        }
                        else if (unitData.Rarity == 5)
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity5UnitsSummoned++;
                        }
                        else if (unitData.Rarity == 6)
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity6UnitsSummoned++;
                        }
                    }

                    // invoke any subscribers
                    if (OnGachaComplete != null) OnGachaComplete(data);

                    if (GameGlobals.ActivateAnalytics)
                    {
                        if (gachaType == GachaType.Gem)
                        {
                            // Analytics cost uses the requested count, not the number of units
                            // returned as the records above do.
                            Analytics.CustomEvent("Purchase: Gacha Summon",
                                                  new Dictionary<string, object>() {
                                { "Cost", GameGlobals.GemGachaCost * count }, //price,
                                { "Currency", "Gem" } //currencyId
                            });
                        }
                        else if (gachaType == GachaType.Orb)
                        {
                            Analytics.CustomEvent("Purchase: Orb Summon",
                                                  new Dictionary<string, object>() {
                                { "Cost", GameGlobals.OrbGachaCost * count }, //price,
                                { "Currency", "Orb" } //currencyId
                            });
                        }
                    }
                }
            }

            return true;
        });
    }

    /// <summary>
    /// Summons one unit of unitNum by spending shards; the new unit is added, the shard count for
    /// that number is set to PiecesLeft and onComplete receives the reply.
    /// </summary>
    public void ShardSummon(int unitNum, Action<ShardSummonReturnData> onComplete)
    {
        WWWForm webForm = new WWWForm();
        webForm.AddField("build", GameGlobals.Build.ToString());
        webForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string IV = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable paramData = new Hashtable(2);
        paramData["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        paramData["unitNum"] = unitNum;
        webForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(paramData), IV));
        webForm.AddField("iv", IV);

        string web = GameGlobals.WebServerAddr.ToString() + "/shardSummon.php";

        WWWUtility.DialogIfUnsucessfulJob(web, webForm, true, true,
        delegate(WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                return false;
            }
            else
            {
                if (Debug.isDebugBuild) Debug.Log(www.text);

                string returnData = SolvaraAES.Instance.Decrypt(www.text, IV);
                if (Debug.isDebugBuild) Debug.Log(returnData);
                ShardSummonReturnData data = JsonConvert.DeserializeObject<ShardSummonReturnData>(returnData);

                // add unit to user, update shard count
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Add(data.Unit);
                // Shards is keyed by the unit number as a string; the value is replaced with the
                // server's remaining count, not decremented locally.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards[unitNum.ToString()] = data.PiecesLeft;

                // Records use the returned unit's UnitNum, while the shard key and analytics use
                // the requested unitNum.
                UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(data.Unit.UnitNum);

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsSummoned++;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;

                if (unitData.Elem == ElementEnum.Dark)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.DarkUnitsSummoned++;
                }
                else if (unitData.Elem == ElementEnum.Light)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LightUnitsSummoned++;
                }
                else if (unitData.Elem == ElementEnum.Fire)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FireUnitsSummoned++;
                }
                else if (unitData.Elem == ElementEnum.Water)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.WaterUnitsSummoned++;
                }
                else if (unitData.Elem == ElementEnum.Nature)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GrassUnitsSummoned++;
                }

                if (unitData.Rarity == 1)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity1UnitsSummoned++;
                }
                else if (unitData.Rarity == 2)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity2UnitsSummoned++;
                }
                else if (unitData.Rarity == 3)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity3UnitsSummoned++;
                }
                else if (unitData.Rarity == 4)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity4UnitsSummoned++;
                }
                else if (unitData.Rarity == 5)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity5UnitsSummoned++;
                }
                else if (unitData.Rarity == 6)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity6UnitsSummoned++;
                }

                // onComplete may be null; it runs after every record update and before the
                // analytics event.
                if (onComplete != null) onComplete(data);

                if (GameGlobals.ActivateAnalytics)
                {
                    Analytics.CustomEvent("Shard Summon",
                                          new Dictionary<string, object>() {
                        { "UnitId", unitNum },
                        { "UnitName", SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unitNum).Name }
                    });
                }
            }

            return true;
        });
    }

    /// <summary>
    /// Sets the leader on the server and only then assigns it locally; the payload is a string
    /// dictionary since both values are ids.
    /// </summary>
    public void SetLeaderUnit(UserUnitData leaderUnit)
    {
        WWWForm webForm = new WWWForm();
        webForm.AddField("build", GameGlobals.Build.ToString());
        webForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string IV = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Dictionary<string, string> paramData = new Dictionary<string, string>();
        paramData["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        paramData["unitId"] = leaderUnit.MongoId;
        webForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(paramData), IV));
        webForm.AddField("iv", IV);

        string web = GameGlobals.WebServerAddr.ToString() + "/unitsSetLeader.php";

        WWWUtility.RepeatIfUnsucessfulJob(web, webForm,
        delegate(WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }
            else
            {
                // Tests the bare prefix error, wider than the error: test used elsewhere; such a
                // reply opens the error dialog with the server text, leaves the leader unchanged,
                // and the callback still returns true.
                if (www.text.StartsWith("error"))
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www.text, "Ok", null, true, false);
                }
                else
                {
                    if (Debug.isDebugBuild) Debug.Log("SetLeaderUnit complete");

                    // The passed object itself becomes the user's leader, with no lookup in
                    // User.Units.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.LeaderUnit = leaderUnit;
                }
            }

            return true;
        });
    }

    #endregion
}
