/*
 * Fetches the valor and coin shop catalogues from the game web server and performs shop purchases
 * (shop items, stamina, arena tickets, box space and team revives), then copies the server's reply
 * into PersistentDataController.Instance.User. Every request builds a WWWForm with the build, the
 * user's restart version and a fresh iv. Any JSON payload is encrypted with SolvaraAES under that
 * iv, and the form goes to a WWWUtility job. The job's callback checks for transport errors and
 * "error:" bodies before decrypting the reply with the same iv and deserializing it with Json.NET.
 * Start waits for persisted user data before pulling both catalogues, and Reset re-runs that
 * sequence.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Analytics;

/// <summary>
/// Awake keeps this object alive across scene loads. Its own state is only the two catalogue lists;
/// every balance and record change is written straight into the shared user object.
/// </summary>
public class ShopService : SolvaraMonoSingleton<ShopService>
{
    /// <summary>
    /// Null until the first valor catalogue reply is deserialized. Each later pull replaces the
    /// whole list, so a caller still holding the old reference keeps the old contents.
    /// </summary>
    private List<ValorShopItem> _valorShopItems;
    public List<ValorShopItem> ValorShopItems { get { return _valorShopItems; } }

    /// <summary>
    /// Filled by PullCoinsShopItems and replaced on each successful pull; Reset does not clear it.
    /// </summary>
    private List<CoinShopItem> _coinShopItems;
    public List<CoinShopItem> CoinShopItems { get { return _coinShopItems; } }

    /// <summary>
    /// True only once both catalogue pulls have succeeded. Because Reset nulls only the valor list,
    /// this reads false after a Reset until the next valor pull completes.
    /// </summary>
    public bool IsDataPulled { get { return _valorShopItems != null && _coinShopItems != null; } }

    /// <summary>
    /// Signature shared by both events: a success flag and a message, which is empty on the success
    /// paths that raise OnTransactionComplete.
    /// </summary>
    public delegate void OnTransactionCompleteDelegate(bool success, string msg);
    /// <summary>
    /// Raised only by the stamina, arena ticket and box space purchases, and only after their reply
    /// has been applied to the user's currencies. Item purchases and revives do not raise it.
    /// </summary>
    public event OnTransactionCompleteDelegate OnTransactionComplete;

    /// <summary>
    /// Raised only by ReviveTeam: with false and the server text when the reply starts with
    /// "insufficient", and with true and the still-encrypted reply text on success. Transport and
    /// "error:" failures raise nothing.
    /// </summary>
    public event OnTransactionCompleteDelegate OnReviveTeamComplete;

    /// <summary>
    /// Shape of the decrypted JSON reply to both item purchases. Any field the server omits stays
    /// null, and each consumer checks for that before use; PurchaseCoinShopItem reads only
    /// Currencies.
    /// </summary>
    public class ValorItemPurchaseReturnData
    {
        /// <summary>
        /// Units to append to the user's roster, with one record update per element.
        /// </summary>
        public UserUnitData[] NewUnits;
        public UserCurrencies Currencies;
        /// <summary>
        /// Keyed by unit number as a string. The key must parse as an int, because
        /// PurchaseValorItem passes it to int.Parse for the reward display.
        /// </summary>
        public Dictionary<string, int> Shards;
        public string DialogTitle;
        public string DialogMessage;
    }

    protected override void Awake()
    {
        base.Awake();
        // Keeps the singleton's object, and with it the pulled catalogues, across scene changes.
        DontDestroyOnLoad(this);
    }

    // Use this for initialization
    IEnumerator Start()
    {
        // Runs as a Unity coroutine. It polls once per frame until persisted data is initialised,
        // because every request reads fields of User.
        while (!PersistentDataController.Instance.IsInitialised)
        {
            yield return null;
        }

        // A second wait for a non-empty MongoId, so the catalogues are never requested before the
        // user record is established.
        while (string.IsNullOrEmpty(PersistentDataController.Instance.User.MongoId))
        {
            yield return null;
        }

        // Both pulls start in the same frame without callbacks. Their replies may arrive in either
        // order, and IsDataPulled turns true only after the later one lands.
        PullValorShopItems(null);
        PullCoinsShopItems(null);
    }

    public void Reset()
    {
        // Clearing the valor list alone is enough to make IsDataPulled false while the re-pull is
        // in flight.
        _valorShopItems = null;

        // Restarts the whole Start sequence, including both waits. If the user record is being
        // reloaded, the pulls wait for the new MongoId, and the coin list is then fetched again
        // and overwritten.
        StartCoroutine(Start());
    }

    /// <summary>
    /// Requests the coin catalogue without an encrypted payload. The reply is still encrypted under
    /// the iv sent in the form, so the callback captures that same string to decrypt it. onComplete
    /// gets false on either kind of failure, and true after _coinShopItems is replaced.
    /// </summary>
    public void PullCoinsShopItems(System.Action<bool> onComplete = null)
    {
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        // A new iv is made for each request and travels unencrypted as a form field. The callback
        // must decrypt with this exact value, so it is never regenerated later.
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        wwwForm.AddField("iv", iv);

        string url = GameGlobals.WebServerAddr + "/shopCoinsItemsList.php";
        WWWUtility.RepeatIfUnsucessfulJob(url, wwwForm, delegate (WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                if (onComplete != null) { onComplete(false); }
                return false;
            }

            // Server-side failures come back as plain text beginning "error:" and are not
            // decrypted. onComplete still gets false, but the callback returns true because a
            // response was received.
            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                if (onComplete != null) { onComplete(false); }
                return true;
            }

            if (Debug.isDebugBuild)
            {
                Debug.Log("shopCoinsItemsList.php: " + www.text);
            }

            // The body is the encrypted JSON array of catalogue entries, decrypted with the iv
            // captured above.
            var decrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild)
            {
                Debug.Log("shopCoinsItemsList.php: " + decrypted);
            }

            // The list is assigned only on this success path, so a failed pull leaves any earlier
            // list in place.
            _coinShopItems = JsonConvert.DeserializeObject<List<CoinShopItem>>(decrypted);

            if (onComplete != null) { onComplete(true); }
            return true;
        });
    }

    /// <summary>
    /// Sends the user id and item id as encrypted JSON, then replaces the local balances with the
    /// ones in the reply. item must be non-null, since ItemId and Price are read from it. It uses
    /// DialogIfUnsucessfulJob with both flags true, not the job used for catalogue pulls.
    /// </summary>
    public void PurchaseCoinShopItem(CoinShopItem item, System.Action<bool> onComplete = null)
    {
        var itemId = item.ItemId;

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        wwwForm.AddField("iv", iv);

        var data = new Dictionary<string, string>();
        data["user"] = PersistentDataController.Instance.User.MongoId;
        data["itemId"] = itemId;
        var jsonPart = JsonConvert.SerializeObject(data);
        // The JSON {"user":…,"itemId":…} is encrypted with the same iv that is sent as a plain
        // field, which pairs the payload with its iv for the server.
        wwwForm.AddField("data", SolvaraAES.Instance.Encrypt(jsonPart, iv));

        string url = GameGlobals.WebServerAddr + "/shopBuyCoinItem.php";
        WWWUtility.DialogIfUnsucessfulJob(url, wwwForm, true, true, delegate (WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                if (onComplete != null) { onComplete(false); }
                return false;
            }

            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                if (onComplete != null) { onComplete(false); }
                return true;
            }

            if (Debug.isDebugBuild)
            {
                Debug.Log("shopBuyValorItem.php: " + www.text);
            }

            var decrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild)
            {
                Debug.Log("shopBuyValorItem.php: " + decrypted);
            }

            // The coin purchase reply is parsed with the valor reply type. Only Currencies is read
            // here, so any NewUnits or Shards in it are ignored.
            var returnData = JsonConvert.DeserializeObject<ValorItemPurchaseReturnData>(decrypted);

            // Deltas are taken before the overwrite, against the old local balances. With 100
            // local gems and a reply of 80, gemsChanged is -20.
            if (returnData.Currencies != null)
            {
                var gemsChanged = returnData.Currencies.Gems - PersistentDataController.Instance.User.Currencies.Gems;
                var coinsChanged = returnData.Currencies.Coins - PersistentDataController.Instance.User.Currencies.Coins;
                var orbsChanged = returnData.Currencies.Orbs - PersistentDataController.Instance.User.Currencies.Orbs;

                // All seven currency fields are replaced with the server's values rather than
                // adjusted locally.
                PersistentDataController.Instance.User.Currencies.BoxSpace = returnData.Currencies.BoxSpace;
                PersistentDataController.Instance.User.Currencies.Coins = returnData.Currencies.Coins;
                PersistentDataController.Instance.User.Currencies.ValorPoints = returnData.Currencies.ValorPoints;
                PersistentDataController.Instance.User.Currencies.Gems = returnData.Currencies.Gems;
                PersistentDataController.Instance.User.Currencies.Orbs = returnData.Currencies.Orbs;
                PersistentDataController.Instance.User.Currencies.Stamina = returnData.Currencies.Stamina;
                PersistentDataController.Instance.User.Currencies.LastStamRegen = returnData.Currencies.LastStamRegen;

                // Deltas are added as they are, so a spend lowers a "gained" total; in the example
                // above, TotalGemsGained drops by 20. CoinsFromPurchases also receives the coin
                // delta.
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsGained += gemsChanged;
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalOrbsGained += orbsChanged;
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalCoinsGained += coinsChanged;
                PersistentDataController.Instance.User.Records.ServerUpdated.CoinsFromPurchases += coinsChanged;
            }

            // onComplete runs after the user data is updated, so its handler sees the new
            // balances. The analytics event follows it.
            if (onComplete != null) { onComplete(true); }

            if (GameGlobals.ActivateAnalytics)
            {
                // Cost is taken from the client-side item.Price, not from the reply.
                Analytics.CustomEvent("Purchase: Coins", new Dictionary<string, object>
                {
                    { "Item", itemId },
                    { "Cost", item.Price },
                    { "Currency", "Gem" },
                });
            }

            return true;
        });
    }

    /// <summary>
    /// Same request and failure handling as PullCoinsShopItems, against the valor catalogue
    /// endpoint. Success replaces _valorShopItems, the list that Reset clears.
    /// </summary>
    public void PullValorShopItems(System.Action<bool> onComplete = null)
    {
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        wwwForm.AddField("iv", iv);

        string url = GameGlobals.WebServerAddr + "/shopValorItemsList.php";
        WWWUtility.RepeatIfUnsucessfulJob(url, wwwForm, delegate (WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                if (onComplete != null) { onComplete(false); }
                return false;
            }

            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                if (onComplete != null) { onComplete(false); }
                return true;
            }

            if (Debug.isDebugBuild)
            {
                Debug.Log("shopValorItemsList.php: " + www.text);
            }

            var decrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild)
            {
                Debug.Log("shopValorItemsList.php: " + decrypted);
            }

            // IsDataPulled can only become true after this assignment, even if the coin list is
            // already present.
            _valorShopItems = JsonConvert.DeserializeObject<List<ValorShopItem>>(decrypted);

            if (onComplete != null) { onComplete(true); }
            return true;
        });
    }

    /// <summary>
    /// Sends the encrypted user and item ids, then applies the reply in a fixed order: new units,
    /// shards, currencies, then the per-season purchase count. Only after that does it call
    /// onComplete with the parsed reply. Failures call onComplete(false, null), so handlers must
    /// allow a null reply.
    /// </summary>
    public void PurchaseValorItem(ValorShopItem item, System.Action<bool, ValorItemPurchaseReturnData> onComplete = null)
    {
        var itemId = item.ItemId;

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        wwwForm.AddField("iv", iv);

        var data = new Dictionary<string, string>();
        data["user"] = PersistentDataController.Instance.User.MongoId;
        data["itemId"] = itemId;
        var jsonPart = JsonConvert.SerializeObject(data);
        wwwForm.AddField("data", SolvaraAES.Instance.Encrypt(jsonPart, iv));

        string url = GameGlobals.WebServerAddr + "/shopBuyValorItem.php";
        WWWUtility.DialogIfUnsucessfulJob(url, wwwForm, true, true, delegate (WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                if (onComplete != null) { onComplete(false, null); }
                return false;
            }

            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                if (onComplete != null) { onComplete(false, null); }
                return true;
            }

            if (Debug.isDebugBuild)
            {
                Debug.Log("shopBuyValorItem.php: " + www.text);
            }

            var decrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild)
            {
                Debug.Log("shopBuyValorItem.php: " + decrypted);
            }

            var returnData = JsonConvert.DeserializeObject<ValorItemPurchaseReturnData>(decrypted);

            // Each element counts once in TotalUnitsEverOwned. A reply with 3 units raises it by
            // 3, whatever unit numbers they carry.
            if (returnData.NewUnits != null && returnData.NewUnits.Length > 0)
            {
                for (int i = 0; i < returnData.NewUnits.Length; i++)
                {
                    PersistentDataController.Instance.User.Units.Add(returnData.NewUnits[i]);

                    PersistentDataController.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(returnData.NewUnits[i].UnitNum);
                    PersistentDataController.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;
                }
            }

            if (returnData.Shards != null && returnData.Shards.Count > 0)
            {
                foreach (var kv in returnData.Shards)
                {
                    var unitNum = kv.Key;
                    // Adds to an existing shard count or creates the entry: holding 5 shards of
                    // "12" and receiving 3 gives 8.
                    if (PersistentDataController.Instance.User.Shards.ContainsKey(unitNum))
                    {
                        PersistentDataController.Instance.User.Shards[unitNum] += kv.Value;
                    }
                    else
                    {
                        PersistentDataController.Instance.User.Shards[unitNum] = kv.Value;
                    }

                    // A one-element reward array is built for each shard entry and assigned to the
                    // panel, and AnimateIn(0) is called once for every entry in the dictionary.
                    var shardReward = new RewardData();
                    shardReward.Type = RewardData.RewardTypeEnum.Shard;
                    // int.Parse throws FormatException on a non-numeric key. That would end the
                    // callback after some shards were already added and before currencies are
                    // applied.
                    shardReward.Params = new int[] { int.Parse(unitNum) };
                    shardReward.Qty = kv.Value;
                    RewardCollectionPanel.Instance.Rewards = new RewardData[] { shardReward };
                    RewardCollectionPanel.Instance.AnimateIn(0);
                }
            }

            // Same delta-then-overwrite step as the coin purchase, but the deltas are also added
            // to the three valor-shop totals.
            if (returnData.Currencies != null)
            {
                var gemsChanged = returnData.Currencies.Gems - PersistentDataController.Instance.User.Currencies.Gems;
                var coinsChanged = returnData.Currencies.Coins - PersistentDataController.Instance.User.Currencies.Coins;
                var orbsChanged = returnData.Currencies.Orbs - PersistentDataController.Instance.User.Currencies.Orbs;

                PersistentDataController.Instance.User.Currencies.BoxSpace = returnData.Currencies.BoxSpace;
                PersistentDataController.Instance.User.Currencies.Coins = returnData.Currencies.Coins;
                PersistentDataController.Instance.User.Currencies.ValorPoints = returnData.Currencies.ValorPoints;
                PersistentDataController.Instance.User.Currencies.Gems = returnData.Currencies.Gems;
                PersistentDataController.Instance.User.Currencies.Orbs = returnData.Currencies.Orbs;
                PersistentDataController.Instance.User.Currencies.Stamina = returnData.Currencies.Stamina;
                PersistentDataController.Instance.User.Currencies.LastStamRegen = returnData.Currencies.LastStamRegen;

                PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsGained += gemsChanged;
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalOrbsGained += orbsChanged;
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalCoinsGained += coinsChanged;
                PersistentDataController.Instance.User.Records.ServerUpdated.GemsFromValorShop += gemsChanged;
                PersistentDataController.Instance.User.Records.ServerUpdated.OrbsFromValorShop += orbsChanged;
                PersistentDataController.Instance.User.Records.ServerUpdated.CoinsFromValorShop += coinsChanged;
            }

            // Purchases are counted per item within the current arena Period.
            var currentPeriod = ArenaService.Instance.Period;

            // The count continues only when the stored record is from this Period; otherwise a
            // fresh record replaces it. With a record {season 3, count 2}, Period 3 gives count 3
            // and Period 4 gives {4, 1}.
            if (PersistentDataController.Instance.User.ValorShopPurchases.ContainsKey(itemId)
                && PersistentDataController.Instance.User.ValorShopPurchases[itemId].LastPurchaseSeason == currentPeriod)
            {
                PersistentDataController.Instance.User.ValorShopPurchases[itemId].PurchaseCount += 1;
            }
            else
            {
                PersistentDataController.Instance.User.ValorShopPurchases[itemId] = new ValorShopPurchaseRecord { LastPurchaseSeason = currentPeriod, PurchaseCount = 1 };
            }

            // Called after every local update, with the parsed reply so the caller can read its
            // fields.
            if (onComplete != null) { onComplete(true, returnData); }

            if (GameGlobals.ActivateAnalytics)
            {
                Analytics.CustomEvent("Purchase: Valor Item", new Dictionary<string, object>
                {
                    { "Item", itemId },
                    { "Cost", item.Price },
                    { "Currency", "Valor Point" },
                });
            }

            return true;
        });
    }

    public void PurchaseStaminaRestore(System.Action<bool, string> onComplete = null)
    {
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        wwwForm.AddField("iv", iv);

        var data = new Dictionary<string, string>();
        data["user"] = PersistentDataController.Instance.User.MongoId;
        var jsonPart = JsonConvert.SerializeObject(data);
        wwwForm.AddField("data", SolvaraAES.Instance.Encrypt(jsonPart, iv));

        string url = GameGlobals.WebServerAddr + "/shopRestoreStam.php";
        WWWUtility.DialogIfUnsucessfulJob(url, wwwForm, true, true, delegate (WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                if (onComplete != null) { onComplete(false, www.text); }
                return false;
            }

            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                if (onComplete != null) { onComplete(false, www.text); }
                return true;
            }

            if (Debug.isDebugBuild)
            {
                Debug.Log("Restore Stam Call: " + www.text);
            }

            var decrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild)
            {
                Debug.Log("Restore Stam Call: " + decrypted);
            }

            // The reply here is a bare currencies object, not the item purchase reply type.
            var restoreCurrencies = JsonConvert.DeserializeObject<UserCurrencies>(decrypted);

            // Only BoxSpace, Coins, Gems, Orbs and Stamina are copied. Other currency fields, such
            // as ValorPoints, LastStamRegen and ArenaTickets, keep their local values.
            PersistentDataController.Instance.User.Currencies.BoxSpace = restoreCurrencies.BoxSpace;
            PersistentDataController.Instance.User.Currencies.Coins = restoreCurrencies.Coins;
            PersistentDataController.Instance.User.Currencies.Gems = restoreCurrencies.Gems;
            PersistentDataController.Instance.User.Currencies.Orbs = restoreCurrencies.Orbs;
            PersistentDataController.Instance.User.Currencies.Stamina = restoreCurrencies.Stamina;

            // Gem spending is recorded from the client constant StaminaRefillCost, not from a
            // delta computed against the reply as the item purchases do.
            PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsUsed += GameGlobals.StaminaRefillCost;
            PersistentDataController.Instance.User.Records.ServerUpdated.GemsUsedToRefreshStamina += GameGlobals.StaminaRefillCost;

            if (onComplete != null) { onComplete(true, string.Empty); }

            // Raised after onComplete, so a per-call handler runs before any event listener.
            if (OnTransactionComplete != null) { OnTransactionComplete(true, string.Empty); }

            if (GameGlobals.ActivateAnalytics)
            {
                Analytics.CustomEvent("Purchase: Stamina", new Dictionary<string, object>
                {
                    { "Cost", GameGlobals.StaminaRefillCost },
                    { "Currency", "Gem" },
                });
            }

            return true;
        });
    }

    /// <summary>
    /// Same flow as PurchaseStaminaRestore, against the arena ticket endpoint. It also raises
    /// OnTransactionComplete on success.
    /// </summary>
    public void PurchaseArenaTicketRestore(System.Action<bool, string> onComplete = null)
    {
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        wwwForm.AddField("iv", iv);

        var data = new Dictionary<string, string>();
        data["user"] = PersistentDataController.Instance.User.MongoId;
        var jsonPart = JsonConvert.SerializeObject(data);
        wwwForm.AddField("data", SolvaraAES.Instance.Encrypt(jsonPart, iv));

        string url = GameGlobals.WebServerAddr + "/shopRestoreArenaTickets.php";
        WWWUtility.DialogIfUnsucessfulJob(url, wwwForm, true, true, delegate (WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                if (onComplete != null) { onComplete(false, www.text); }
                return false;
            }

            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                if (onComplete != null) { onComplete(false, www.text); }
                return true;
            }

            if (Debug.isDebugBuild)
            {
                Debug.Log("Restore ArenaTix Call: " + www.text);
            }

            var decrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild)
            {
                Debug.Log("Restore ArenaTix Call: " + decrypted);
            }

            var restoreCurrencies = JsonConvert.DeserializeObject<UserCurrencies>(decrypted);

            PersistentDataController.Instance.User.Currencies.BoxSpace = restoreCurrencies.BoxSpace;
            PersistentDataController.Instance.User.Currencies.Coins = restoreCurrencies.Coins;
            PersistentDataController.Instance.User.Currencies.Gems = restoreCurrencies.Gems;
            PersistentDataController.Instance.User.Currencies.Orbs = restoreCurrencies.Orbs;
            PersistentDataController.Instance.User.Currencies.Stamina = restoreCurrencies.Stamina;
            // ArenaTickets is copied in addition to the five fields the other restore calls share.
            PersistentDataController.Instance.User.Currencies.ArenaTickets = restoreCurrencies.ArenaTickets;

            PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsUsed += GameGlobals.StaminaRefillCost;
            PersistentDataController.Instance.User.Records.ServerUpdated.GemsUsedToRefreshArenaTickets += GameGlobals.StaminaRefillCost;

            if (onComplete != null) { onComplete(true, string.Empty); }

            if (OnTransactionComplete != null) { OnTransactionComplete(true, string.Empty); }

            if (GameGlobals.ActivateAnalytics)
            {
                Analytics.CustomEvent("Purchase: Arena Tickets", new Dictionary<string, object>
                {
                    { "Cost", GameGlobals.ArenaStaminaRefillCost },
                    { "Currency", "Gem" },
                });
            }

            return true;
        });
    }

    /// <summary>
    /// Same flow as the restore calls: the reply's five shared currency fields replace the local
    /// ones, and BoxExpandCost is recorded as gems used for inventory expansion.
    /// </summary>
    public void PurchaseBoxSpace(System.Action<bool, string> onComplete = null)
    {
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        wwwForm.AddField("iv", iv);

        var data = new Dictionary<string, string>();
        data["user"] = PersistentDataController.Instance.User.MongoId;
        var jsonPart = JsonConvert.SerializeObject(data);
        wwwForm.AddField("data", SolvaraAES.Instance.Encrypt(jsonPart, iv));

        string url = GameGlobals.WebServerAddr + "/shopBoxSpace.php";
        WWWUtility.DialogIfUnsucessfulJob(url, wwwForm, true, true, delegate (WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                if (onComplete != null) { onComplete(false, www.text); }
                return false;
            }

            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                if (onComplete != null) { onComplete(false, www.text); }
                return true;
            }

            if (Debug.isDebugBuild)
            {
                Debug.Log("Buy Box Space php: " + www.text);
            }

            var decrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild)
            {
                Debug.Log("Buy Box Space php: " + decrypted);
            }

            var reviveCurrencies = JsonConvert.DeserializeObject<UserCurrencies>(decrypted);

            // BoxSpace is set from the server's total, not incremented locally.
            PersistentDataController.Instance.User.Currencies.BoxSpace = reviveCurrencies.BoxSpace;
            PersistentDataController.Instance.User.Currencies.Coins = reviveCurrencies.Coins;
            PersistentDataController.Instance.User.Currencies.Gems = reviveCurrencies.Gems;
            PersistentDataController.Instance.User.Currencies.Orbs = reviveCurrencies.Orbs;
            PersistentDataController.Instance.User.Currencies.Stamina = reviveCurrencies.Stamina;

            PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsUsed += GameGlobals.BoxExpandCost;
            PersistentDataController.Instance.User.Records.ServerUpdated.GemsUsedToExpandInventory += GameGlobals.BoxExpandCost;

            if (onComplete != null) { onComplete(true, string.Empty); }

            if (OnTransactionComplete != null) { OnTransactionComplete(true, string.Empty); }

            if (GameGlobals.ActivateAnalytics)
            {
                Analytics.CustomEvent("Purchase: Box Space", new Dictionary<string, object>
                {
                    { "Cost", GameGlobals.BoxExpandCost },
                    { "Currency", "Gem" },
                });
            }

            return true;
        });
    }

    /// <summary>
    /// Sends the encrypted stage context (mode, user, stage, game instance, starting team and
    /// revive count). It reports only through OnReviveTeamComplete and takes no callback.
    /// </summary>
    public void ReviveTeam(CoreGameSetup setup)
    {
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        // The Hashtable keys become the JSON field names. The 5 is only an initial capacity, and
        // six entries are added.
        Hashtable data = new Hashtable(5);
        data["mode"] = setup.GameMode.ToString();
        data["user"] = PersistentDataController.Instance.User.MongoId;
        data["stage"] = setup.StageId;
        data["gameId"] = setup.GameInstanceId;
        data["team"] = setup.Team1StartingUnits;
        data["reviveCount"] = setup.ReviveCount;
        wwwForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(data), iv));
        // The same iv encrypts the payload above and decrypts the reply below.
        wwwForm.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/stageRevive.php";
        WWWUtility.DialogIfUnsucessfulJob(url, wwwForm, true, true, delegate (WWW www)
        {
            // The raw reply is logged before any error check, so failures also appear in debug
            // builds.
            if (Debug.isDebugBuild)
            {
                Debug.Log(www.text);
            }

            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            // An "error:" reply raises no event, so listeners of OnReviveTeamComplete are not
            // notified of it.
            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                return true;
            }

            // "insufficient" replies are plain text, so they are checked before decryption;
            // listeners receive false and that text.
            if (www.text.StartsWith("insufficient"))
            {
                if (OnReviveTeamComplete != null) { OnReviveTeamComplete(false, www.text); }
                return true;
            }

            var decrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild)
            {
                Debug.Log(decrypted);
            }

            var reviveCurrencies = JsonConvert.DeserializeObject<UserCurrencies>(decrypted);

            PersistentDataController.Instance.User.Currencies.BoxSpace = reviveCurrencies.BoxSpace;
            PersistentDataController.Instance.User.Currencies.Coins = reviveCurrencies.Coins;
            PersistentDataController.Instance.User.Currencies.Gems = reviveCurrencies.Gems;
            PersistentDataController.Instance.User.Currencies.Orbs = reviveCurrencies.Orbs;
            PersistentDataController.Instance.User.Currencies.Stamina = reviveCurrencies.Stamina;

            // The gem cost is computed on the client from setup.ReviveCount as it reads when the
            // reply is handled, and is added to two spending totals.
            var gemsUsed = GameGlobals.ReviveCost(setup.ReviveCount);
            PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsUsed += gemsUsed;
            PersistentDataController.Instance.User.Records.ServerUpdated.GemsUsedToRetryStages += gemsUsed;

            // The success event passes the raw, still-encrypted reply, not the decrypted JSON.
            if (OnReviveTeamComplete != null) { OnReviveTeamComplete(true, www.text); }

            if (GameGlobals.ActivateAnalytics)
            {
                Analytics.CustomEvent("Purchase: Team Revive", new Dictionary<string, object>
                {
                    { "Cost", gemsUsed },
                    { "Currency", "Gem" },
                });
            }

            return true;
        });
    }
}
