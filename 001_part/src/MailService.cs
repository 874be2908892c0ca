/*
 * Keeps the player's mailbox in step with the server and applies what accepted mails grant to the
 * persistent user data. Both requests send the build number and restart version in plain and the
 * user id inside a JSON table encrypted with a fresh IV; the reply is decrypted with that same IV.
 * Each reply callback returns false on a transport error and true once the reply has been handled,
 * and a reply starting with "error:" raises the matching event with false. RequestMailData swaps
 * in the server's list, AddMail appends locally, and AcceptMail merges units, shards and currency
 * totals into the user, builds the reward list and then drops the accepted mails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Singleton service for the player's mailbox. The mails are the user's own list (User.Mail), which
/// a mail pull replaces; accepting mails claims their rewards on the server and applies the reply
/// the way mission claims do.
/// </summary>
public class MailService : SolvaraMonoSingleton<MailService>
{
    /// <summary>
    /// rewards is null for mailbox changes and for failed accepts. For a successful accept it holds
    /// one entry per unit number granted and one per currency that went up.
    /// </summary>
    public delegate void OnMailCompleteHandler(bool success, List<RewardData> rewards);

    /// <summary>
    /// Both events are raised from reply callbacks, so subscribers must be attached before the
    /// request is sent; a transport error raises neither event.
    /// </summary>
    public event OnMailCompleteHandler OnMailboxChangeComplete;
    public event OnMailCompleteHandler OnMailAcceptComplete;

    /// <summary>
    /// Reply of an accept. Currencies are totals after the claim, Shards are amounts to add by unit
    /// number, and any field may be null.
    /// </summary>
    public class AcceptMailReturnData
    {
        /// <summary>
        /// Each unit is appended to the user's units and reported as a unit reward.
        /// </summary>
        public UserUnitData[] NewUnits;
        public UserCurrencies Currencies;
        /// <summary>
        /// Keys are unit numbers as strings; AcceptMail parses each with int.Parse for the reward's
        /// parameter, so a non-numeric key throws there.
        /// </summary>
        public Dictionary<string, int> Shards;
    }

    /// <summary>
    /// Read through to the user on every access, so Add and Remove change the user's own list, and
    /// after a pull this returns the new list.
    /// </summary>
    public List<MailData> MailList { get { return SolvaraMonoSingleton<PersistentDataController>.Instance.User.Mail; } }

    protected override void Awake()
    {
        base.Awake();
        // Replies of requests sent from one scene may arrive in the next.
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Replaces the mailbox with the server's. OnMailboxChangeComplete tells the outcome.
    /// </summary>
    public void RequestMailData()
    {
        WWWForm form = new WWWForm();
        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        // The callback closes over this IV to decrypt the reply, so each request keeps its own.
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable table = new Hashtable();
        table["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(table), iv));
        form.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/mailGetList.php";

        // Returning false hands a transport failure back to the job utility; returning true ends
        // the job whether the reply was good or an error.
        WWWUtility.RepeatIfUnsucessfulJob(url, form, delegate (WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            // The server answered but refused; subscribers get false with null rewards.
            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                if (OnMailboxChangeComplete != null)
                    OnMailboxChangeComplete(false, null);
                return true;
            }

            string decrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild)
                Debug.Log("mailGetList.php: " + decrypted);

            // The whole list is replaced, so local mails absent from the reply are gone.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Mail = JsonConvert.DeserializeObject<List<MailData>>(decrypted);

            if (OnMailboxChangeComplete != null)
                OnMailboxChangeComplete(true, null);
            return true;
        });
    }

    /// <summary>
    /// Adds a mail the server sent with another reply.
    /// </summary>
    public void AddMail(MailData mail)
    {
        // No server call and no duplicate check: the same mail added twice appears twice.
        MailList.Add(mail);

        if (OnMailboxChangeComplete != null)
            OnMailboxChangeComplete(true, null);
    }

    /// <summary>
    /// Claims the mails' rewards and removes the mails. A mail without a reward is just deleted.
    /// </summary>
    public void AcceptMail(MailData[] mails)
    {
        // The server is given only the ids; the mails themselves are used later to choose reward
        // types and to remove them from the list.
        string[] mailIds = new string[mails.Length];
        for (int i = 0; i < mails.Length; ++i)
        {
            mailIds[i] = mails[i].MongoId;
        }

        WWWForm form = new WWWForm();
        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable table = new Hashtable();
        table["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        table["mailIds"] = mailIds;
        form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(table), iv));
        form.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/mailAccept.php";

        WWWUtility.DialogIfUnsucessfulJob(url, form, true, true, delegate (WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                if (OnMailAcceptComplete != null)
                    OnMailAcceptComplete(false, null);
                return true;
            }

            string decrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild)
                Debug.Log("mailAccept.php: " + decrypted);

            // Any null section of the reply is skipped, so a mail with no reward only leads to the
            // removal below.
            AcceptMailReturnData data = JsonConvert.DeserializeObject<AcceptMailReturnData>(decrypted);
            UserData user = SolvaraMonoSingleton<PersistentDataController>.Instance.User;
            List<RewardData> rewardsData = new List<RewardData>();

            // Copies of the same unit number are grouped into one entry whose Qty counts them.
            if (data.NewUnits != null)
            {
                for (int i = 0; i < data.NewUnits.Length; ++i)
                {
                    user.Units.Add(data.NewUnits[i]);
                    user.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(data.NewUnits[i].UnitNum);
                    user.Records.ServerUpdated.TotalUnitsEverOwned++;

                    // Shard and currency entries are appended after this loop, so at this point
                    // every entry's Params[0] is a unit number. For new units numbered 5, 5 and 9
                    // the list ends as unit 5 with Qty 2 and unit 9 with Qty 1.
                    RewardData r = rewardsData.Find(x => x.Params[0] == data.NewUnits[i].UnitNum);
                    if (r != null)
                    {
                        r.Qty++;
                    }
                    else
                    {
                        // The entry takes the reward type (unit or summon) of the mail that granted it.
                        MailData granting = Array.Find(mails, x => x.Reward != null && x.Reward.Type != RewardData.RewardTypeEnum.Shard && x.Reward.Params != null && x.Reward.Params[0] == data.NewUnits[i].UnitNum);
                        r = new RewardData();
                        // With no matching non-shard mail the entry falls back to a plain unit
                        // reward.
                        r.Type = granting != null ? granting.Reward.Type : RewardData.RewardTypeEnum.Unit;
                        // Params[1] is the attribute of the first copy only; later copies of that
                        // unit number just raise Qty.
                        r.Params = new int[] { data.NewUnits[i].UnitNum, (int)data.NewUnits[i].AttrType };
                        r.Qty = 1;
                        rewardsData.Add(r);
                    }
                }
            }

            if (data.Shards != null)
            {
                foreach (KeyValuePair<string, int> shard in data.Shards)
                {
                    // Shards are added to any count already held, unlike currencies, which are
                    // replaced.
                    if (user.Shards.ContainsKey(shard.Key))
                        user.Shards[shard.Key] += shard.Value;
                    else
                        user.Shards[shard.Key] = shard.Value;

                    RewardData r = new RewardData();
                    r.Type = RewardData.RewardTypeEnum.Shard;
                    r.Params = new int[] { int.Parse(shard.Key) };
                    r.Qty = shard.Value;
                    rewardsData.Add(r);
                }
            }

            // Totals replace the local values; only increases are shown as rewards.
            if (data.Currencies != null)
            {
                // The differences must be taken before the overwrite below, or every one would be
                // zero. With 100 coins locally and 350 from the server, coinDiff is 250 and a 250
                // coin reward is listed.
                int coinDiff = data.Currencies.Coins - user.Currencies.Coins;
                int gemDiff = data.Currencies.Gems - user.Currencies.Gems;
                int orbDiff = data.Currencies.Orbs - user.Currencies.Orbs;
                int arenaTicketDiff = data.Currencies.ArenaTickets - user.Currencies.ArenaTickets;

                AddCurrencyReward(rewardsData, RewardData.RewardTypeEnum.Coin, coinDiff);
                AddCurrencyReward(rewardsData, RewardData.RewardTypeEnum.Gem, gemDiff);
                AddCurrencyReward(rewardsData, RewardData.RewardTypeEnum.Orb, orbDiff);
                // Stamina, box space and valor points appear as rewards but are not added to the
                // gain records below.
                AddCurrencyReward(rewardsData, RewardData.RewardTypeEnum.Stamina, data.Currencies.Stamina - user.Currencies.Stamina);
                AddCurrencyReward(rewardsData, RewardData.RewardTypeEnum.BoxSpace, data.Currencies.BoxSpace - user.Currencies.BoxSpace);
                AddCurrencyReward(rewardsData, RewardData.RewardTypeEnum.ArenaTicket, arenaTicketDiff);
                AddCurrencyReward(rewardsData, RewardData.RewardTypeEnum.ValorPoint, data.Currencies.ValorPoints - user.Currencies.ValorPoints);

                // The refresh timestamps come from the server as well, so local regeneration
                // restarts from its values.
                user.Currencies.Coins = data.Currencies.Coins;
                user.Currencies.Gems = data.Currencies.Gems;
                user.Currencies.Orbs = data.Currencies.Orbs;
                user.Currencies.Stamina = data.Currencies.Stamina;
                user.Currencies.LastStamRegen = data.Currencies.LastStamRegen;
                user.Currencies.BoxSpace = data.Currencies.BoxSpace;
                user.Currencies.ArenaTickets = data.Currencies.ArenaTickets;
                user.Currencies.LastArenaTicketsRefresh = data.Currencies.LastArenaTicketsRefresh;
                user.Currencies.ValorPoints = data.Currencies.ValorPoints;

                // The difference is added even when it is negative, so a server total below the
                // local one lowers these records.
                user.Records.ServerUpdated.TotalCoinsGained += coinDiff;
                user.Records.ServerUpdated.CoinsFromMail += coinDiff;
                user.Records.ServerUpdated.TotalGemsGained += gemDiff;
                user.Records.ServerUpdated.GemsFromMail += gemDiff;
                user.Records.ServerUpdated.TotalOrbsGained += orbDiff;
                user.Records.ServerUpdated.OrbsFromMail += orbDiff;
                user.Records.ServerUpdated.TotalArenaTicketsGained += arenaTicketDiff;
                user.Records.ServerUpdated.ArenaTicketsFromMail += arenaTicketDiff;
            }

            // Removal happens only after every grant is applied; a mail no longer in the list is
            // ignored by Remove.
            for (int i = 0; i < mails.Length; ++i)
            {
                MailList.Remove(mails[i]);
            }

            if (OnMailAcceptComplete != null)
                OnMailAcceptComplete(true, rewardsData);
            return true;
        });
    }

    /// <summary>
    /// Adds an entry with no Params for a currency that went up; a drop or no change adds nothing.
    /// </summary>
    void AddCurrencyReward(List<RewardData> rewardsData, RewardData.RewardTypeEnum type, int diff)
    {
        if (diff <= 0)
            return;

        RewardData r = new RewardData();
        r.Type = type;
        r.Qty = diff;
        rewardsData.Add(r);
    }
}
