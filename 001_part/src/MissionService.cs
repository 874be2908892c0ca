/*
 * Sorts the player's mission lists and claims daily, event and lifetime missions from the game's
 * web server, then applies the server's reply to the user data held by PersistentDataController.
 * Each claim method collects the mission ids and encrypts a small JSON payload with a fresh IV. It
 * posts the payload, and the reply callback decrypts the response with that same IV. The callback
 * adds new units and shards, overwrites currencies with the server's totals, turns positive
 * differences into reward entries, marks the missions claimed and merges refreshed mission records
 * into the matching user list. Subscribers to OnMissionListUpdateComplete are then told the
 * outcome and given the reward list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Analytics;


/// <summary>
/// Holds no data of its own apart from the event below; every list, counter and currency it reads
/// or writes belongs to the User object reached through PersistentDataController.
/// </summary>
public class MissionService : SolvaraMonoSingleton<MissionService>
{
    /// <summary>
    /// Signature for OnMissionListUpdateComplete: a success flag, the rewards gained, and an
    /// optional label that only the lifetime claim fills in, with the first mission's title and
    /// description.
    /// </summary>
    public delegate void OnCompleteHandler(bool success, List<RewardData> rewards, string missionName = null);

    /// <summary>
    /// Raised inside each claim callback after the user data has been updated; subscribers get true
    /// with the rewards list, or, only from the lifetime claim's catch block, false with a null
    /// list.
    /// </summary>
    public event OnCompleteHandler OnMissionListUpdateComplete;


	// Use this for initialization
	void Start ()
	{
        // Keeps this GameObject, and so this service and its event subscriptions, alive across
        // scene loads.
        DontDestroyOnLoad(gameObject);
	}

    /// <summary>
    /// Reorders the daily, lifetime and event lists in place using the same three-key ordering; no
    /// claim method here calls it, so a caller who wants the order refreshed after a claim has to
    /// invoke it.
    /// </summary>
    public void SortMissions()
    {
        SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions.Sort(
            (MissionData x, MissionData y) =>
            {
                //sort claimed missions at the bottom
                int comp = x.Claimed.CompareTo(y.Claimed);
                if(comp != 0)
                {
                    return comp;
                }
                //sort high to low priority in groups
                comp = y.SortPriority.CompareTo(x.SortPriority);
                if(comp != 0)
                {
                    return comp;
                }
                //sort complete missions higher in groups
                comp = y.IsComplete.CompareTo(x.IsComplete);
                
                return comp;
            }
            );

        // Same comparison as the daily list, applied to lifetime missions.
        SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions.Sort(
            (MissionData x, MissionData y) =>
            {
                //sort claimed missions at the bottom
                int comp = x.Claimed.CompareTo(y.Claimed);
                if (comp != 0)
                {
                    return comp;
                }
                //sort high to low priority in groups
                comp = y.SortPriority.CompareTo(x.SortPriority);
                if (comp != 0)
                {
                    return comp;
                }
                //sort complete missions higher in groups
                comp = y.IsComplete.CompareTo(x.IsComplete);

                return comp;
            }
            );


        // Same ordering for event missions; the lambda is typed on EventMissionData, which exposes
        // the same Claimed, SortPriority and IsComplete members.
        SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Sort(
            (EventMissionData x, EventMissionData y) =>
            {
                //sort claimed missions at the bottom
                int comp = x.Claimed.CompareTo(y.Claimed);
                if (comp != 0)
                {
                    return comp;
                }
                //sort high to low priority in groups
                comp = y.SortPriority.CompareTo(x.SortPriority);
                if (comp != 0)
                {
                    return comp;
                }
                //sort complete missions higher in groups
                comp = y.IsComplete.CompareTo(x.IsComplete);

                return comp;
            }
            );
    }

	/// <summary>
	/// Claims the given daily missions in one request. Whenever the reply contains new units, the
	/// unit reward type is copied from missions[0], so the array must not be empty. OnComplete, if
	/// given, runs after the event with true and the rewards; neither is invoked on the error
	/// returns in the callback.
	/// </summary>
	public void ClaimDailyMissionRewards(MissionData[] missions, Action<bool, RewardData[]> OnComplete = null) {
        // Only the ids go to the server; the mission objects stay captured by the closure and are
        // updated when the reply arrives.
        int[] missionIds = new int[missions.Length];
        for (int i = 0; i < missions.Length; ++i) {
            missionIds[i] = missions[i].Id;
        }


        WWWForm claimMissionForm = new WWWForm();
        SolvaraAES AES = SolvaraAES.Instance;
        // A new IV is generated for each request. The same string is sent in the "iv" field and
        // reused below to decrypt the reply, so the request and its response share one IV.
        string iv = AES.GenerateEncryptionVectorString();

        claimMissionForm.AddField("build", GameGlobals.Build.ToString());
        claimMissionForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        // The Hashtable serializes to a JSON object with "user" and "missionIds" keys, which is
        // then encrypted; build and restarts go as plain form fields beside it.
        Hashtable table = new Hashtable();
        table["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        table["missionIds"] = missionIds;
        claimMissionForm.AddField("data", AES.Encrypt(JsonConvert.SerializeObject(table), iv));
        claimMissionForm.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/missionClaimDaily.php";

        // The delegate runs when the request finishes. It returns false when the transport reports
        // an error or the body starts with "error:", and true once the reply has been applied.
        WWWUtility.DialogIfUnsucessfulJob(url, claimMissionForm, true, true, delegate (WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            // A body starting with "error:" is treated as a failure and is never passed to
            // Decrypt, so this check has to come before decryption.
            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                return false;
            }

            // The raw and the decrypted bodies are both logged, but only in debug builds.
            if (Debug.isDebugBuild)
            {
                Debug.Log("missionClaimDaily.php: " + www.text);
            }

            string returnJson = SolvaraAES.Instance.Decrypt(www.text, iv);

            if (Debug.isDebugBuild)
            {
                Debug.Log("missionClaimDaily.php: " + returnJson);
            }

            // Each section below is guarded by a null check on its own field, so the reply may
            // omit any of NewUnits, Shards, Currencies or NewMissions, and the remaining sections
            // still apply.
            ClaimMissionReturnData data = JsonConvert.DeserializeObject<ClaimMissionReturnData>(returnJson);

            // Collects what the player is shown as gained: unit grants first, then shards, then
            // positive currency changes, in that order.
            List<RewardData> rewardsData = new List<RewardData>();

            if (data.NewUnits != null && data.NewUnits.Length > 0)
            {
                // Each new unit is added to the user's collection and counted in the lifetime
                // records before it is folded into the reward list.
                for (int i = 0; i < data.NewUnits.Length; ++i)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Add(data.NewUnits[i]);
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(data.NewUnits[i].UnitNum);
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;

                    // Copies of the same unit number merge into one entry. For example, two copies
                    // of unit 12 give a single reward with Params[0] = 12 and Qty = 2, and the
                    // attribute type of the first copy is kept. Only unit entries exist in the
                    // list at this point, because shards and currencies are appended later.
                    bool found = false;
                    for (int j = 0; j < rewardsData.Count; ++j)
                    {
                        if (rewardsData[j].Params[0] == data.NewUnits[i].UnitNum)
                        {
                            rewardsData[j].Qty++;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        RewardData r = new RewardData();
                        // The reward type comes from the first claimed mission, not from the unit
                        // itself, so every unit entry in this reply shares that mission's reward
                        // type.
                        r.Type = missions[0].Reward.Type;
						r.Params = new int[]{data.NewUnits[i].UnitNum, (int)data.NewUnits[i].AttrType};
                        r.Qty = 1;
                        rewardsData.Add(r);
                    }
                }
            }

            // Shard counts are keyed by the unit number as a string. An existing count is
            // increased by the granted amount, and a missing key is created with that amount.
            if (data.Shards != null && data.Shards.Count > 0)
            {
                foreach (KeyValuePair<string, int> shard in data.Shards)
                {
                    string unitNum = shard.Key;
                    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards.ContainsKey(unitNum))
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards[unitNum] += shard.Value;
                    }
                    else
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards[unitNum] = shard.Value;
                    }

                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.Shard;
                    // int.Parse turns the key back into a number for Params; a key that is not
                    // numeric makes it throw a FormatException here.
                    r.Params = new int[] { int.Parse(unitNum) };
                    r.Qty = shard.Value;
                    rewardsData.Add(r);
                }
            }

            // The reply's currencies are the user's new totals, not increments. All seven diffs
            // are taken up front, before any local value is overwritten, because overwriting first
            // would make every diff zero.
            if (data.Currencies != null) {
                int gemDiff = data.Currencies.Gems - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems;
                int coinDiff = data.Currencies.Coins - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins;
                int orbDiff = data.Currencies.Orbs - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs;
                int boxSpaceDiff = data.Currencies.BoxSpace - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace;
                int staminaDiff = data.Currencies.Stamina - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina;
                int vpDiff = data.Currencies.ValorPoints - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints;
                int arenaTicketDiff = data.Currencies.ArenaTickets - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ArenaTickets;

				// Example: with local BoxSpace 40 and server BoxSpace 50, boxSpaceDiff is 10 and a
				// BoxSpace reward of 10 is added; a server value equal to or below the local one
				// still overwrites it but produces no reward.
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace = data.Currencies.BoxSpace;
                if(boxSpaceDiff > 0) {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.BoxSpace;
                    r.Qty = boxSpaceDiff;
                    rewardsData.Add(r);
                }
				

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins = data.Currencies.Coins;
                if(coinDiff > 0) {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.Coin;
                    r.Qty = coinDiff;
                    rewardsData.Add(r);
                }

				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems = data.Currencies.Gems;
                if(gemDiff > 0) {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.Gem;
                    r.Qty = gemDiff;
                    rewardsData.Add(r);
                }

				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs = data.Currencies.Orbs;
                if(orbDiff > 0) {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.Orb;
                    r.Qty = orbDiff;
                    rewardsData.Add(r);
                }

				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina = data.Currencies.Stamina;
				// LastStamRegen is taken from the server together with Stamina, so both stay
				// consistent with the server's copy.
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastStamRegen = data.Currencies.LastStamRegen;
                if(staminaDiff > 0) {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.Stamina;
                    r.Qty = staminaDiff;
                    rewardsData.Add(r);
                }

				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ArenaTickets = data.Currencies.ArenaTickets;
				// The arena ticket refresh timestamp is likewise replaced along with the ticket
				// count.
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastArenaTicketsRefresh = data.Currencies.LastArenaTicketsRefresh;
				if(arenaTicketDiff > 0) {
					RewardData r = new RewardData();
					r.Type = RewardData.RewardTypeEnum.ArenaTicket;
					r.Qty = arenaTicketDiff;
					rewardsData.Add(r);
				}

				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints = data.Currencies.ValorPoints;
				if(vpDiff > 0) {
					RewardData r = new RewardData();
					r.Type = RewardData.RewardTypeEnum.ValorPoint;
					r.Qty = vpDiff;
					rewardsData.Add(r);
				}
	            
	            // Records add the raw diffs, negative ones included, and only for gems, orbs and
	            // coins; e.g. gems going from 100 to 130 adds 30 to both TotalGemsGained and
	            // GemsFromMissions.
	            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalGemsGained += gemDiff;
	            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsFromMissions += gemDiff;
	            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalOrbsGained += orbDiff;
	            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.OrbsFromMissions += orbDiff;
	            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsGained += coinDiff;
	            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsFromMissions += coinDiff;
            }

            // Runs only after a reply was decrypted and parsed, because the error paths return
            // before this point, so missions are never marked claimed for a failed request.
            for (int i = 0; i < missions.Length; ++i)
            {
                // ViewAd missions always bump MissionAdsViewed but are marked claimed and counted
                // only when CurValue equals TargetValue; otherwise their Claimed flag is left as
                // it was.
                if (missions[i].Type == MissionType.ViewAd) {
                    SolvaraMonoSingleton<PersistentDataController>.Reference.User.Records.ServerUpdated.MissionAdsViewed++;
					if (missions[i].CurValue == missions[i].TargetValue)
					{
						missions[i].Claimed = true;
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.DailyMissionsClaimed += 1;
					}
                } else {
                    missions[i].Claimed = true;
					// Contains uses the list's equality check on the mission object: a mission
					// found in DailyMissions counts as a daily claim, and anything else as an
					// achievement.
					if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions.Contains(missions[i]))
					{
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.DailyMissionsClaimed += 1;
					}
					else
					{
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AchievementsClaimed++;
					}
                }
            }

            // Each returned mission replaces every DailyMissions entry with the same Id, or is
            // appended when no Id matches; the inner loop has no break, so duplicate ids are all
            // overwritten.
            if (data.NewMissions != null && data.NewMissions.Length > 0) {
                for (int i = 0; i < data.NewMissions.Length; ++i) {
                    bool found = false;
                    for (int j = 0; j < SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions.Count; ++j)
                    {
                        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions[j].Id.Equals(data.NewMissions[i].Id))
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions[j] = data.NewMissions[i];
                            found = true;
                        }
                    }

                    if (!found)
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions.Add(data.NewMissions[i]);
                    }
                }
            }

            // The event fires first, then the caller's callback; both get the same rewards, the
            // callback as a new array made by ToArray.
            if (OnMissionListUpdateComplete != null)
            {
                OnMissionListUpdateComplete(true, rewardsData);
            }
            if (OnComplete != null) {
                OnComplete(true, rewardsData.ToArray());
            }
            return true;
        });
	}

	/// <summary>
	/// Event counterpart of the daily claim. The same request shape is posted to
	/// missionClaimEvent.php and the reward handling is the same, but refreshed missions arrive in
	/// UpdateMissions and merge into EventMissions. There is no per-call callback, so results reach
	/// callers only through OnMissionListUpdateComplete.
	/// </summary>
	public void ClaimEventMissionRewards(EventMissionData[] missions)
    {
        int[] missionIds = new int[missions.Length];
        for (int i = 0; i < missions.Length; ++i)
        {
            missionIds[i] = missions[i].Id;
        }


        WWWForm claimMissionForm = new WWWForm();
        SolvaraAES AES = SolvaraAES.Instance;
        string iv = AES.GenerateEncryptionVectorString();

        claimMissionForm.AddField("build", GameGlobals.Build.ToString());
        claimMissionForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        Hashtable table = new Hashtable();
        table["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        table["missionIds"] = missionIds;
        claimMissionForm.AddField("data", AES.Encrypt(JsonConvert.SerializeObject(table), iv));
        claimMissionForm.AddField("iv", iv);
        // Only the endpoint differs from the daily request; the payload keys are the same.
        string url = GameGlobals.WebServerAddr + "/missionClaimEvent.php";

        WWWUtility.DialogIfUnsucessfulJob(url, claimMissionForm, true, true, delegate (WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            // As in the daily claim, an "error:" body returns false before any decryption or state
            // change.
            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                return false;
            }

            if (Debug.isDebugBuild)
            {
                Debug.Log("missionClaimEvent.php: " + www.text);
            }

            string returnJson = SolvaraAES.Instance.Decrypt(www.text, iv);

            if (Debug.isDebugBuild)
            {
                Debug.Log("missionClaimEvent.php: " + returnJson);
            }

            // Parsed into ClaimEventMissionReturnData, whose refreshed missions are
            // EventMissionData rather than MissionData.
            ClaimEventMissionReturnData data = JsonConvert.DeserializeObject<ClaimEventMissionReturnData>(returnJson);

                        List<RewardData> rewardsData = new List<RewardData>();

            if (data.NewUnits != null && data.NewUnits.Length > 0)
            {
                for (int i = 0; i < data.NewUnits.Length; ++i)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Add(data.NewUnits[i]);
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(data.NewUnits[i].UnitNum);
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;

                    bool found = false;
                    for (int j = 0; j < rewardsData.Count; ++j)
                    {
                        if (rewardsData[j].Params[0] == data.NewUnits[i].UnitNum)
                        {
                            rewardsData[j].Qty++;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        RewardData r = new RewardData();
                        // As in the daily claim, unit rewards take their type from missions[0], so
                        // the array must hold at least one mission when units are granted.
                        r.Type = missions[0].Reward.Type;
                        r.Params = new int[] { data.NewUnits[i].UnitNum, (int)data.NewUnits[i].AttrType };
                        r.Qty = 1;
                        rewardsData.Add(r);
                    }
                }
            }

            // Shards merge into the user's counts exactly as in the daily claim.
            if (data.Shards != null && data.Shards.Count > 0)
            {
                foreach (KeyValuePair<string, int> shard in data.Shards)
                {
                    string unitNum = shard.Key;
                    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards.ContainsKey(unitNum))
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards[unitNum] += shard.Value;
                    }
                    else
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards[unitNum] = shard.Value;
                    }

                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.Shard;
                    r.Params = new int[] { int.Parse(unitNum) };
                    r.Qty = shard.Value;
                    rewardsData.Add(r);
                }
            }

            // Currency handling matches the daily claim: diffs are computed first, local totals
            // are overwritten, and only positive diffs become rewards.
            if (data.Currencies != null)
            {
                int gemDiff = data.Currencies.Gems - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems;
                int coinDiff = data.Currencies.Coins - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins;
                int orbDiff = data.Currencies.Orbs - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs;
                int boxSpaceDiff = data.Currencies.BoxSpace - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace;
                int staminaDiff = data.Currencies.Stamina - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina;
                int vpDiff = data.Currencies.ValorPoints - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints;
                int arenaTicketDiff = data.Currencies.ArenaTickets - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ArenaTickets;

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace = data.Currencies.BoxSpace;
                if (boxSpaceDiff > 0)
                {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.BoxSpace;
                    r.Qty = boxSpaceDiff;
                    rewardsData.Add(r);
                }

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins = data.Currencies.Coins;
                if (coinDiff > 0)
                {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.Coin;
                    r.Qty = coinDiff;
                    rewardsData.Add(r);
                }

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems = data.Currencies.Gems;
                if (gemDiff > 0)
                {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.Gem;
                    r.Qty = gemDiff;
                    rewardsData.Add(r);
                }

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs = data.Currencies.Orbs;
                if (orbDiff > 0)
                {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.Orb;
                    r.Qty = orbDiff;
                    rewardsData.Add(r);
                }

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina = data.Currencies.Stamina;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastStamRegen = data.Currencies.LastStamRegen;
                if (staminaDiff > 0)
                {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.Stamina;
                    r.Qty = staminaDiff;
                    rewardsData.Add(r);
                }

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ArenaTickets = data.Currencies.ArenaTickets;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastArenaTicketsRefresh = data.Currencies.LastArenaTicketsRefresh;
                if (arenaTicketDiff > 0)
                {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.ArenaTicket;
                    r.Qty = arenaTicketDiff;
                    rewardsData.Add(r);
                }

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints = data.Currencies.ValorPoints;
                if (vpDiff > 0)
                {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.ValorPoint;
                    r.Qty = vpDiff;
                    rewardsData.Add(r);
                }

                // The gem, orb and coin records are fed from the same *FromMissions counters as
                // daily claims.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalGemsGained += gemDiff;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsFromMissions += gemDiff;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalOrbsGained += orbDiff;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.OrbsFromMissions += orbDiff;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsGained += coinDiff;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsFromMissions += coinDiff;
            }

            // Unlike the daily claim, there is no ViewAd special case here: every mission passed
            // in is marked claimed.
            for (int i = 0; i < missions.Length; ++i)
            {
                missions[i].Claimed = true;
                // Event missions are looked up in DailyMissions, and whichever counter that lookup
                // selects is incremented.
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions.Contains(missions[i]))
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.DailyMissionsClaimed++;
                }
                else
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AchievementsClaimed++;
                }
            }

            // Same replace-by-Id-or-append merge as the daily path, but applied to EventMissions.
            if (data.UpdateMissions != null && data.UpdateMissions.Length > 0)
            {
                for (int i = 0; i < data.UpdateMissions.Length; ++i)
                {
                    bool found = false;
                    for (int j = 0; j < SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Count; ++j)
                    {
                        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions[j].Id.Equals(data.UpdateMissions[i].Id))
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions[j] = data.UpdateMissions[i];
                            found = true;
                        }
                    }

                    if (!found)
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Add(data.UpdateMissions[i]);
                    }
                }
            }

            // The event gets true and the rewards, with no label argument.
            if (OnMissionListUpdateComplete != null)
            {
                OnMissionListUpdateComplete(true, rewardsData);
            }
            return true;
        });
    }



    /// <summary>
    /// Lifetime claim: the ids are sent under "achieveIds" to achievementClaim.php. Everything
    /// after decryption runs inside a try, so any exception from decryption, parsing or updating is
    /// reported through the event with success false.
    /// </summary>
    public void ClaimLifetimeMissionRewards(MissionData[] missions) {
        int[] missionIds = new int[missions.Length];
        for (int i = 0; i < missions.Length; ++i) {
            missionIds[i] = missions[i].Id;
        }


        WWWForm claimMissionForm = new WWWForm();
        SolvaraAES AES = SolvaraAES.Instance;
        string iv = AES.GenerateEncryptionVectorString();

        claimMissionForm.AddField("build", GameGlobals.Build.ToString());
        claimMissionForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        Hashtable table = new Hashtable();
        table["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        table["achieveIds"] = missionIds;
        claimMissionForm.AddField("data", AES.Encrypt(JsonConvert.SerializeObject(table), iv));
        claimMissionForm.AddField("iv", iv);
        // This is the only claim endpoint that uses the "achieveIds" key instead of "missionIds".
        string url = GameGlobals.WebServerAddr + "/achievementClaim.php";

        WWWUtility.DialogIfUnsucessfulJob(url, claimMissionForm, true, true, delegate (WWW www)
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

			// The try covers decryption, parsing and all user-data updates; no update is rolled
			// back, so an exception part way through leaves the earlier changes in place.
			try {
            if (Debug.isDebugBuild)
            {
                Debug.Log("achievementsClaim.php: " + www.text);
            }

                    string returnJson = SolvaraAES.Instance.Decrypt(www.text, iv);

            if (Debug.isDebugBuild)
            {
                        Debug.Log("achievementsClaim.php: " + returnJson);
            }

                    // Lifetime replies reuse ClaimMissionReturnData, so the refreshed records
                    // arrive in NewMissions.
                    ClaimMissionReturnData data = JsonConvert.DeserializeObject<ClaimMissionReturnData>(returnJson);

			List<RewardData> rewardsData = new List<RewardData>();

			// The unit, shard and currency steps match the daily claim, including taking the unit
			// reward type from missions[0].
			if (data.NewUnits != null && data.NewUnits.Length > 0)
			{
				for (int i = 0; i < data.NewUnits.Length; ++i)
				{
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Add(data.NewUnits[i]);
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(data.NewUnits[i].UnitNum);
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;

					bool found = false;
					for (int j=0; j<rewardsData.Count; ++j)
					{
						if (rewardsData[j].Params[0] == data.NewUnits[i].UnitNum)
						{
							rewardsData[j].Qty ++;
							found = true;
							break;
						}
					}

					if (!found)
					{
						RewardData r = new RewardData();
						r.Type = missions[0].Reward.Type;
						r.Params = new int[] { data.NewUnits[i].UnitNum, (int)data.NewUnits[i].AttrType };
						r.Qty = 1;
						rewardsData.Add(r);
					}
				}
			}

			if (data.Shards != null && data.Shards.Count > 0)
			{
				foreach (KeyValuePair<string,int> shard in data.Shards)
				{
					string unitNum = shard.Key;
					if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards.ContainsKey(unitNum))
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards[unitNum] += shard.Value;
                    } else {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards[unitNum] = shard.Value;
                    }

					RewardData r = new RewardData();
					r.Type = RewardData.RewardTypeEnum.Shard;
					r.Params = new int[] { int.Parse(unitNum) };
					r.Qty = shard.Value;
					rewardsData.Add(r);
				}
			}

			// Diffs are taken before each overwrite, exactly as in the daily claim.
			if (data.Currencies != null) {
                int gemDiff = data.Currencies.Gems - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems;
                int coinDiff = data.Currencies.Coins - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins;
                int orbDiff = data.Currencies.Orbs - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs;
                int boxSpaceDiff = data.Currencies.BoxSpace - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace;
                int staminaDiff = data.Currencies.Stamina - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina;
				int vpDiff = data.Currencies.ValorPoints - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints;
                int arenaTicketDiff = data.Currencies.ArenaTickets - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ArenaTickets;

				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace = data.Currencies.BoxSpace;
                if(boxSpaceDiff > 0) {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.BoxSpace;
                    r.Qty = boxSpaceDiff;
                    rewardsData.Add(r);
                }

				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins = data.Currencies.Coins;
                if(coinDiff > 0) {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.Coin;
                    r.Qty = coinDiff;
                    rewardsData.Add(r);
                }

				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems = data.Currencies.Gems;
                if(gemDiff > 0) {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.Gem;
                    r.Qty = gemDiff;
                    rewardsData.Add(r);
                }

				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs = data.Currencies.Orbs;
                if(orbDiff > 0) {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.Orb;
                    r.Qty = orbDiff;
                    rewardsData.Add(r);
                }

				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina = data.Currencies.Stamina;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastStamRegen = data.Currencies.LastStamRegen;
                if(staminaDiff > 0) {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.Stamina;
                    r.Qty = staminaDiff;
                    rewardsData.Add(r);
                }

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ArenaTickets = data.Currencies.ArenaTickets;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastArenaTicketsRefresh = data.Currencies.LastArenaTicketsRefresh;
                if(arenaTicketDiff > 0) {
                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.ArenaTicket;
                    r.Qty = arenaTicketDiff;
                    rewardsData.Add(r);
                }

				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints = data.Currencies.ValorPoints;
				if(vpDiff > 0) {
					RewardData r = new RewardData();
					r.Type = RewardData.RewardTypeEnum.ValorPoint;
					r.Qty = vpDiff;
					rewardsData.Add(r);
				}
                
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalGemsGained += gemDiff;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsFromMissions += gemDiff;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalOrbsGained += orbDiff;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.OrbsFromMissions += orbDiff;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsGained += coinDiff;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsFromMissions += coinDiff;
            }

            // Every mission passed in is marked claimed, and the DailyMissions lookup decides
            // which counter it adds to.
            for (int i = 0; i < missions.Length; ++i)
			{
				missions[i].Claimed = true;
				if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions.Contains(missions[i]))
				{
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.DailyMissionsClaimed ++;
				}
				else
				{
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AchievementsClaimed ++;
				}
			}
					    
            // The replace-by-Id-or-append merge targets LifetimeMissions here.
            if (data.NewMissions != null && data.NewMissions.Length > 0) {
				for (int i = 0; i < data.NewMissions.Length; ++i) {
					bool found = false;
					for(int j=0;j<SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions.Count; ++j) {
						if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions[j].Id.Equals(data.NewMissions[i].Id)) {
							SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions[j] = data.NewMissions[i];
							found = true;
						}
					}

					if(!found) {
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions.Add(data.NewMissions[i]);
					}
				}
			}

            if (OnMissionListUpdateComplete != null)
            {
                // The third argument is the first mission's title and description joined by ": ",
                // so at least one mission must have been passed in.
                OnMissionListUpdateComplete(true, rewardsData, missions[0].Title + ": " + missions[0].Description);
            }
        }
        catch
        {
				// Logs the raw, still-encrypted response body that failed to process.
				Debug.LogError(www.text);
				// Sends an "Error" custom event with the failure type and the first mission's id,
				// but only when analytics are enabled in GameGlobals.
				if (GameGlobals.ActivateAnalytics)
				{
					Analytics.CustomEvent("Error", new Dictionary<string, object> {
						{ "Type","Claiming Mission" },
						{ "ID", missions[0].Id}
					});
				}
				if (OnMissionListUpdateComplete != null)
				{
					// Listeners get false and a null rewards list here, so handlers must check the
					// flag before using the list.
					OnMissionListUpdateComplete(false, null);
				}
				// Returns true, the same value as a successful claim, so this failure is signalled
				// only through the event.
				return true;
		}

			return true;
		});
    }

	/// <summary>
	/// Reply shape that carries the daily, lifetime and event lists together in one object.
	/// </summary>
	public class RequestMissionReturnData {
        public MissionData[] DailyMissions;
        public MissionData[] LifetimeMissions;
        public EventMissionData[] EventMissions;
    }

	/// <summary>
	/// Reply shape for daily and lifetime claims; Json.NET fills the fields by name, and any field
	/// the reply omits stays null, which is what the callbacks check for.
	/// </summary>
	public class ClaimMissionReturnData {
		public UserUnitData[] NewUnits;
		public UserCurrencies Currencies;
		public Dictionary<string, int> Shards;
		public MissionData[] NewMissions;
	}
    /// <summary>
    /// Same as ClaimMissionReturnData, except the refreshed missions are EventMissionData held
    /// under UpdateMissions.
    /// </summary>
    public class ClaimEventMissionReturnData
    {
        public UserUnitData[] NewUnits;
        public UserCurrencies Currencies;
        public Dictionary<string, int> Shards;
        public EventMissionData[] UpdateMissions;
    }
}
