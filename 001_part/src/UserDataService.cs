/*
 * Sends the player's account, stage, friend and reward requests to the web server and folds each
 * reply into the shared user record that PersistentDataController holds. The requests share one
 * pattern. A WWWForm carries build and restarts fields. A JSON payload is encrypted with an iv
 * string from SolvaraAES, and that iv is sent beside it. The form goes through WWWUtility, and the
 * reply callback then tells a transport error from an error reply and from an encrypted body,
 * which it decrypts with that same iv. Results reach callers through the events declared here or
 * through per-call callbacks. Reset clears the pull times and, once persistent data and the server
 * clock are ready, starts a full user-data pull.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using MelveLor;

/// <summary>
/// Derives from SolvaraMonoSingleton&lt;UserDataService&gt;, the same base through which this class
/// reaches PersistentDataController, GeneralService and the other services via Instance. Public
/// request methods return as soon as the form is handed to WWWUtility, and their results arrive
/// later inside the reply callback. Callers must therefore listen to the events or pass a callback
/// rather than read state right after the call.
/// </summary>
public class UserDataService : SolvaraMonoSingleton<UserDataService> {
    #region Data Definition
    /// <summary>
    /// Shape of the decrypted reply from both start-game calls, filled by JsonConvert. Both calls
    /// overwrite the local Stamina and LastStamRegen with StaminaLeft and LastStamRegen, but only
    /// the single-player path adds OrbsEarned and reads Strangers. The remaining fields are not
    /// read here; they reach the caller untouched through onComplete or OnStartCoOpGameComplete.
    /// </summary>
    public class StartGameReturnData {
        public int WorldId;
        public int ChapterId;
        public StageData StageData;
        public int StaminaLeft;
        public int LastStamRegen;
        public int RandomSeed;
        public int OrbsEarned;
        public string GameInstanceId;
        public FriendData[] Strangers;
    }
    /// <summary>
    /// Decrypted stageComplete reply. Stamina and regen time replace the local values, and every
    /// entry of UnitsCaptured is appended to User.Units. So this array, not the client's own
    /// capture list, decides which unit records the user gains.
    /// </summary>
    public class EndGameReturnData {
        public int StaminaLeft;
        public int LastStamRegen;
        public UserUnitData[] UnitsCaptured;
    }
    /// <summary>
    /// Decrypted reply of the referral claim. Units are appended to User.Units and each Currencies
    /// amount is added to the matching local total. A null Units or Currencies is skipped, so the
    /// reply may leave out either one.
    /// </summary>
    public class PromoCodeReturnData {
        public UserUnitData[] Units;
        public UserCurrencies Currencies;
        public string Text;
        public string MongoId;
    }
    /// <summary>
    /// Decrypted reply of the invite call. Mail, when present, is handed to MailService. Each
    /// NewInvites key is stored with its value in User.FbFriendInviteTimestamp and is also
    /// collected into the name list passed to OnFacebookInviteComplete.
    /// </summary>
    public class FacebookInviteReturnData {
        public MailData Mail;
        public Dictionary<string, int> NewInvites;
    }
    /// <summary>
    /// Decrypted reply of the orb send. CurrentOrbs replaces the local orb total outright instead
    /// of being added to it. SentTime replaces the friend's LastOrbSendTime, which SendFriendOrb
    /// had set ahead of the request.
    /// </summary>
    public class SendFriendOrbReturnData {
        public int CurrentOrbs;
        public int SentTime;
    }
    /// <summary>
    /// Decrypted reply of the chapter reset. GemsLeft overwrites the local gem count. The
    /// dictionary replaces User.LimitedDurationChapterStartTime as a whole, so any local entry the
    /// reply lacks is dropped.
    /// </summary>
    public class ResetChapterReturnObject {
        public int GemsLeft;
        public Dictionary<string, int> LimitedDurationChapterStartTime;
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Parameterless notification used by the data-change events below; handlers read the new state
    /// from PersistentDataController themselves.
    /// </summary>
    public delegate void OnDataChangeDelegate();
    /// <summary>
    /// Raised only at the end of a successful PullDataFromServer. By then the pulled record has
    /// been saved when it has an id and the pull time has been set. It runs before that call's own
    /// callback.
    /// </summary>
    public event OnDataChangeDelegate OnUserDataPulled;
    /// <summary>
    /// Raised by CompleteGame in three cases: when it skips a submission that has no game instance
    /// id, after an error reply, and after a successful reply. A transport error on that request
    /// raises nothing.
    /// </summary>
    public event OnDataChangeDelegate OnSubmitGameResultComplete;
    public event OnDataChangeDelegate OnFriendListRefresh;
    /// <summary>
    /// Raised after the friend lists change: a refreshed list, or a request that was sent, accepted
    /// or removed. GetFriendsLinkedToFacebook also raises it when that reply cannot be decrypted.
    /// </summary>
    public event OnDataChangeDelegate OnFriendDataChanged;

    /// <summary>
    /// Success flag plus the decoded reward; returnData is null whenever success is false.
    /// </summary>
    public delegate void OnUsePromoCodeCompleteDelegate(bool success, PromoCodeReturnData returnData);
    /// <summary>
    /// Raised only by EnterReferralCode. An error reply gives false with null; a success gives true
    /// with the decoded reward, after the reward has been applied to the local user. Transport
    /// errors raise nothing.
    /// </summary>
    public event OnUsePromoCodeCompleteDelegate OnUsePromoCodeComplete;

    /// <summary>
    /// Carries the friend the orb was sent to, so one handler can tell several pending sends apart.
    /// </summary>
    public delegate void OnSendFriendOrbCompleteDelegate(FriendData friend, bool success, SendFriendOrbReturnData returnData);
    /// <summary>
    /// Raised by SendFriendOrb on every outcome, transport errors included. On any failure the
    /// friend's LastOrbSendTime has already been put back before handlers run.
    /// </summary>
    public event OnSendFriendOrbCompleteDelegate OnSendFriendOrbComplete;

    /// <summary>
    /// Success flag plus a message. On success the message is the reply text or the restored id; on
    /// failure it is the server's reply text or a fixed message.
    /// </summary>
    public delegate void OnWebCallCompleteDelegate(bool success, string msg);
    /// <summary>
    /// Raised by both Signup and SignupCN, since both post to the same account-creation endpoint; a
    /// successful signup passes the new MongoId as msg.
    /// </summary>
    public event OnWebCallCompleteDelegate OnSignupComplete;
    /// <summary>
    /// Raised only after a non-error reply, with the decrypted reply text; error replies open a
    /// dialog instead and raise nothing.
    /// </summary>
    public event OnWebCallCompleteDelegate OnRestoreUsingFacebookComplete;
    /// <summary>
    /// Raised by LinkFacebookAccount for both success and error replies, with the raw reply text,
    /// just before its onComplete callback.
    /// </summary>
    public event OnWebCallCompleteDelegate OnFacebookLinkComplete;

    public delegate void OnFacebookInviteCompleteDelegate(bool success, string[] names);
    /// <summary>
    /// Raised by FBInviteFriends. names holds the NewInvites keys on success and is null on
    /// failure.
    /// </summary>
    public event OnFacebookInviteCompleteDelegate OnFacebookInviteComplete;

    public delegate void OnStartGameCompleteDelegate(bool success, StartGameReturnData returnData);
    /// <summary>
    /// Co-op start results come only through this event, while StartSinglePlayerGame reports
    /// through its onComplete argument instead. returnData is null on an error reply, and transport
    /// errors raise nothing.
    /// </summary>
    public event OnStartGameCompleteDelegate OnStartCoOpGameComplete;
    #endregion

    /// <summary>
    /// -1 means no successful pull since startup or since the last Reset. Otherwise it holds
    /// realtimeSinceStartup truncated to whole seconds: a pull finishing at 12.9 s stores 12. A
    /// pull finishing at 0.4 s stores 0, which still counts as pulled because the test is &gt;= 0.
    /// </summary>
    int _userDataPullTimeSinceStartup = -1;
    public bool IsUserDataPulled { get { return _userDataPullTimeSinceStartup >= 0; } }
    public int UserDataLastPulledTimeSinceStartup { get { return _userDataPullTimeSinceStartup; } }

    /// <summary>
    /// Null until GetCoOpRankingList first succeeds. Each success assigns a new list, so callers
    /// holding the previous list keep its old contents. Reset does not clear it.
    /// </summary>
    List<CoOpRankedUserData> _coOpRankingList;
    public List<CoOpRankedUserData> CoOpRankingList { get { return _coOpRankingList; } }

    /// <summary>
    /// Uses the same -1 / whole-seconds scheme as the user pull time and is set by
    /// UpdateFriendList. It is written after OnFriendDataChanged and onComplete run, so during the
    /// first refresh those handlers still see IsFriendDataPulled as false.
    /// </summary>
    int _friendDataPullTimeSinceStartup = -1;
    public bool IsFriendDataPulled { get { return _friendDataPullTimeSinceStartup >= 0; } }
    public int FriendDataLastPulledTimeSinceStartup { get { return _friendDataPullTimeSinceStartup; } }

    /// <summary>
    /// DontDestroyOnLoad keeps this object, its event subscribers and its cached ranking list alive
    /// when PullDataFromServer loads PreLoadScene after an invalid-user reply. base.Awake runs
    /// first so the base class's own setup happens before the object is marked.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        UnityEngine.Object.DontDestroyOnLoad(this);        
    }

    /// <summary>
    /// Polls once per frame, first until persistent data is initialised and then until the server
    /// clock is loaded, with no timeout. The order matters because PullDataFromServer reads
    /// User.RestartVersion and User.MongoId at once, so it cannot run before the persistent user
    /// record exists.
    /// </summary>
    IEnumerator WaitForTimeAndPullData() {
        while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised) yield return null;
        while (!SolvaraMonoSingleton<GeneralService>.Instance.IsServerClockLoaded) yield return null;

        PullDataFromServer();
    }

    /// <summary>
    /// Marks both user and friend data as not pulled, then schedules a fresh user pull for when its
    /// preconditions hold. The friend list is not pulled again here, and the current User object
    /// and ranking list stay in place until something replaces them. Each call starts its own
    /// coroutine, so two quick calls lead to two pulls.
    /// </summary>
    public void Reset() {
        _userDataPullTimeSinceStartup = -1;
        _friendDataPullTimeSinceStartup = -1;

        StartCoroutine(WaitForTimeAndPullData());
    }

    /// <summary>
    /// Fetches the full user record and replaces the local one. callback runs only after a reply
    /// has been decrypted, parsed, applied and stored. Error replies, undecryptable replies and
    /// transport errors never invoke it.
    /// </summary>
    public void PullDataFromServer(Action callback = null) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("android", "1");
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        // The same iv string encrypts the request and later decrypts the reply, which is why the
        // reply lambda captures it. A reply can only be read with the iv of the request that
        // produced it.
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        www.AddField("iv", iv);

        // The request names the user by MongoId and adds the value and vector produced by
        // Utility.MyPassword, all inside the encrypted data field.
        var hashtable = new Dictionary<string, string>();
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        var vector = string.Empty;
        // MyPassword fills vector through its out parameter, so passwordIv has to be assigned
        // after this call, not before it.
        hashtable["password"] = Utility.MyPassword(out vector);
        hashtable["passwordIv"] = vector;
        var serializeData = JsonConvert.SerializeObject(hashtable);
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));

        string url = GameGlobals.WebServerAddr + "/dataUser.php";

        // Reply handler for RepeatIfUnsucessfulJob. It returns false only when the transport
        // reported an error, and true once the reply, even an error reply, has been dealt with.
        // What the job does with false is decided by WWWUtility.
        WWWUtility.RepeatIfUnsucessfulJob(url, www, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                // Server-side failures arrive as body text starting with error:, so that prefix is
                // checked before any decryption is attempted.
                if (www2.text.StartsWith("error:")) {                        
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                    // An invalid-user reply wipes local identity. The user is replaced by a blank
                    // UserData, and that blank record is saved; saving before the replacement
                    // would store the old record instead. Then every PlayerPrefs key is deleted
                    // and PreLoadScene is loaded. No event or callback follows.
                    if(www2.text.Contains("invalid user")) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User = new UserData();
                        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
                        PlayerPrefs.DeleteAll();
                        SceneManager.LoadScene("PreLoadScene");
                    }

                    return true;
                }

                if (Debug.isDebugBuild)
                    Debug.Log("dataUser.php");

                string decodedString = string.Empty;
                // A reply that is neither an error nor decryptable with this request's iv is
                // logged and dropped. State, event and callback are left untouched, and true is
                // returned.
                try {
                    decodedString = SolvaraAES.Instance.Decrypt(www2.text, iv);
                }catch {
                    Debug.LogWarning(www2.text);
                    return true;
                }

                if (Debug.isDebugBuild)
                    Debug.Log("dataUser.php: " + decodedString);

                // The whole User object is replaced, not merged. Code holding the previous
                // UserData instance keeps reading the old one, while every step below reads the
                // new object through Instance.User.
                var userData = JsonConvert.DeserializeObject<UserData>(decodedString);
                SolvaraMonoSingleton<PersistentDataController>.Instance.User = userData;

                // When the pulled preferred language differs from the language of the loaded pack,
                // a new pack is requested from DynamicAssetsManager before the rest of the record
                // is processed.
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage) {
                    SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PullLanguagePack(false);
                }
                    
                // UnitsOwnedBefore is sorted in place with its element type's default ordering
                // each time a new record arrives.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsOwnedBefore.Sort();

                // Rebuilds the Lock flags from the LockedUnits id list with a nested search that
                // costs LockedUnits × Units comparisons. With LockedUnits [a, c] and units a, b,
                // c, units a and c get Lock = true, and b keeps whatever Lock the JSON gave it. An
                // id with no matching unit is ignored, and the break stops at the first matching
                // unit.
                for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.LockedUnits.Count; i++) {
                    for (int j = 0; j < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count; j++) {
                        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[j].MongoId == SolvaraMonoSingleton<PersistentDataController>.Instance.User.LockedUnits[i]) {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[j].Lock = true;
                            break;
                        }
                    }
                }

                // The record is written to local storage only when it carries a non-empty MongoId;
                // otherwise it stays in memory only.
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId != null && 
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId.Length > 0) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
                }

                // Set before the event and callback so their handlers already see IsUserDataPulled
                // as true.
                _userDataPullTimeSinceStartup = (int)Time.realtimeSinceStartup;

                if (OnUserDataPulled != null) OnUserDataPulled();

                if (callback != null)
                    callback();

                return true;
            }
        });
    }

    /// <summary>
    /// Links an fbId to the current MongoId; only fbId and user are sent, and name is not. On a
    /// non-error reply FacebookId is set locally, then OnFacebookLinkComplete and onComplete both
    /// get the raw, undecrypted reply text. A transport error notifies neither.
    /// </summary>
    public void LinkFacebookAccount(string fbId, string name, Action<bool, string> onComplete = null) {
        Debug.Log("Facebook Login for id:" + fbId);
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        www.AddField("iv", iv);
        var s = new Dictionary<string, string>();
        s["fbId"] = fbId;
        s["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        var serializeData = JsonConvert.SerializeObject(s);
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        string url = GameGlobals.WebServerAddr + "/accountFbLink.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (Debug.isDebugBuild)
                    Debug.Log("accountFbLink.php: " + www2.text);
                // Any reply not starting with error: counts as success, and this reply is never
                // decrypted.
                if (!www2.text.StartsWith("error:")) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.FacebookId = fbId;

                    if (OnFacebookLinkComplete != null)
                        OnFacebookLinkComplete(true, www2.text);

                    if (onComplete != null)
                        onComplete(true, www2.text);

                    return true;
                }

                // Error replies reach both listeners with false and the full text, error: prefix
                // included.
                if (OnFacebookLinkComplete != null)
                    OnFacebookLinkComplete(false, www2.text);

                if (onComplete != null)
                    onComplete(false, www2.text);

                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                return true;
            }
        });        
    }

    /// <summary>
    /// Looks up an account by fbId alone. No MongoId is sent, so the call does not depend on the
    /// local user having one, and fbName is not sent either.
    /// </summary>
    public void RestoreUsingFacebook(string fbId, string fbName) {
        Debug.Log("Facebook Login for id:" + fbId);

        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        www.AddField("iv", iv);
        var hashtable = new Dictionary<string, string>();
        hashtable["fbId"] = fbId;
        var serializeData = JsonConvert.SerializeObject(hashtable);
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        string url = GameGlobals.WebServerAddr + "/accountFbRestore.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (!www2.text.StartsWith("error:")) {
                    var text = SolvaraAES.Instance.Decrypt(www2.text, iv);
                    if (Debug.isDebugBuild)
                        Debug.Log("accountFbRestore.php: " + text);                        
                    // Only a decrypted reply of exactly 24 characters replaces MongoId. Any other
                    // length leaves the id unchanged, yet OnRestoreUsingFacebookComplete is still
                    // raised with true and that text, so listeners have to look at the text
                    // themselves.
                    if (text.Length == 24) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId = text;
                    }

                    if (OnRestoreUsingFacebookComplete != null)
                        OnRestoreUsingFacebookComplete(true, text);

                    return true;
                }

                // Error replies open the shared DialogPanel with the raw text, prefix included,
                // and raise no event, so listeners hear only about non-error replies.
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www2.text, "Ok", null, true, false);
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                return true;
            }
        });                
    }

    /// <summary>
    /// Restores an account by user name and password. Non-error replies follow the same
    /// 24-character rule as the fbId restore and still pass true to onComplete for any other
    /// length. Error replies open a dialog and pass false to onComplete.
    /// </summary>
    public void RestoreUsingPassword(string userName, string password, Action<bool, string> onComplete) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        www.AddField("iv", iv);
        var hashtable = new Dictionary<string, string>();
        hashtable["userName"] = userName;
        hashtable["password"] = password;
        var serializeData = JsonConvert.SerializeObject(hashtable);

        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        string url = GameGlobals.WebServerAddr + "/accountPasswordRestore.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (Debug.isDebugBuild)
                    Debug.Log("accountPasswordRestore.php: " + www2.text);
                if (!www2.text.StartsWith("error:")) {
                    var text = SolvaraAES.Instance.Decrypt(www2.text, iv);

                    if (Debug.isDebugBuild)
                        Debug.Log("accountPasswordRestore.php: " + text);
                    if (text.Length == 24) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId = text;
                    }

                    if (onComplete != null)
                        onComplete(true, text);

                    return true;
                }

                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                // The dialog strips the error: prefix, so a reply of error: no such user shows as
                // no such user, while onComplete below still receives the unstripped text.
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www2.text.Replace("error: ", string.Empty), "Ok", null, true, false);

                if (onComplete != null)
                    onComplete(false, www2.text);

                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                return true;
            }
        });
    }

    /// <summary>
    /// Links a FenroRia id. The id is serialised as a number here, while RestoreUsingFenroRia sends it
    /// as a string.
    /// </summary>
    public void LinkFenroRiaAccount(int fenroriaId, Action<bool, string> onComplete = null) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        www.AddField("iv", iv);
        var hashtable = new Hashtable(2);
        hashtable["fenroRiaId"] = fenroriaId;
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        var serializeData = JsonConvert.SerializeObject(hashtable);
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        string url = GameGlobals.WebServerAddr + "/accountFenroRiaLink.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (Debug.isDebugBuild)
                    Debug.Log("accountFenroRiaLink.php: " + www2.text);
                if (!www2.text.StartsWith("error:")) {
                    // FenroRiaId is set locally only on success, so a failed link leaves the
                    // previous id in place.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.FenroRiaId = fenroriaId;

                    if (onComplete != null)
                        onComplete(true, www2.text);

                    return true;
                }

                // A failed link only calls onComplete with false and the raw text; unlike the
                // restore methods, no dialog is opened and no event exists for it.
                if (onComplete != null)
                    onComplete(false, www2.text);

                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                return true;
            }
        });
    }

    /// <summary>
    /// Looks up an account by FenroRia id, using the same 24-character MongoId rule as the other
    /// restores.
    /// </summary>
    public void RestoreUsingFenroRia(int fenroRiaId, Action<bool, string> onComplete = null) {
        Debug.Log("FenroRia Login for id:" + fenroRiaId);

        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        www.AddField("iv", iv);
        var hashtable = new Dictionary<string, string>();
        hashtable["fenroRiaId"] = fenroRiaId.ToString();
        var serializeData = JsonConvert.SerializeObject(hashtable);
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        string url = GameGlobals.WebServerAddr + "/accountFenroRiaRestore.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (!www2.text.StartsWith("error:")) {
                    var text = SolvaraAES.Instance.Decrypt(www2.text, iv);

                    if (Debug.isDebugBuild)
                        Debug.Log("accountFenroRiaRestore.php: " + text);

                    if (text.Length == 24) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId = text;
                    }

                    if (onComplete != null)
                        onComplete(true, text);

                    return true;
                }

                // This dialog shows the reply text with its error: prefix still in place, unlike
                // RestoreUsingPassword, which removes it.
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www2.text, "Ok", null, true, false);

                if (onComplete != null)
                    onComplete(false, www2.text);

                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                return true;
            }
        });
    }

    /// <summary>
    /// Creates an account. fbId "0" and fenroRiaId 0 are sent as they are when no platform is linked.
    /// The outcome goes to OnSignupComplete, except on transport errors, which raise no event here.
    /// </summary>
    public void Signup(string name, int initialUnitNum, string fbId = "0", int fenroRiaId = 0, string email = null, string password = null) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var hashtable = new Hashtable(4) {
            {"name", name},
            {"unit", initialUnitNum},
            {"fbId", fbId},
            {"fenroRiaId", fenroRiaId}
        };
        // email and password are sent only as a pair; if either is null, both are left out of the
        // payload.
        if (email != null && password != null) {
            hashtable.Add("email", email);
            hashtable.Add("password", password);
        }
        hashtable.Add("preferredLanguage", SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage);
        var serializeData = JsonConvert.SerializeObject(hashtable);

        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/accountNew.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                // Error replies are checked first, then duplicate-name replies, and only then is
                // the body decrypted. A duplicate reply reaches listeners as a fixed message
                // rather than the server text, while error replies pass their text without the
                // prefix.
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                    if (OnSignupComplete != null)
                        OnSignupComplete(false, www2.text.Replace("error: ", string.Empty));

                    return true;
                }
                if (www2.text.StartsWith("duplicate")) {
                    Debug.LogWarning("Duplicate Username During Acct Creation Response:[" + www2.text + "]!");

                    if (OnSignupComplete != null)
                        OnSignupComplete(false, "Sorry, that name is already in use!");

                    return true;
                }

                var text = SolvaraAES.Instance.Decrypt(www2.text, iv);

                // A decrypted reply of 24 characters becomes the new MongoId and is reported with
                // true. Any other length is only logged, and OnSignupComplete is not raised for it
                // at all.
                if (text.Length == 24) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId = text;

                    if (OnSignupComplete != null)
                        OnSignupComplete(true, text);

                    return true;
                }

                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + text + "]!");
                return true;
            }
        });
    }

    /// <summary>
    /// Posts to the same accountNew endpoint as Signup with name and unit. It adds platform,
    /// platform user id, user name and session key unless platform is Test, in which case those
    /// four are left out. The reply is handled exactly as in Signup and reported through
    /// OnSignupComplete.
    /// </summary>
    public void SignupCN(string name, int initialUnitNum, CNPlatformTypes platform, string platformUserId, string platformUsername, string platformSessionKey) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        // The capacity of 4 is only an initial size hint; the table grows as the platform fields
        // and the language are added.
        var hashtable = new Hashtable(4) {
            {"name", name},
            {"unit", initialUnitNum},
        };

        if(platform != CNPlatformTypes.Test) {
            // The platform is sent as its enum name through ToString, not as its numeric value.
            hashtable["platform"] = platform.ToString();
            hashtable["platformUserId"] = platformUserId;
            hashtable["platformUsername"] = platformUsername;
            hashtable["platformSessionKey"] = platformSessionKey;
        }

        hashtable.Add("preferredLanguage", SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage);
        var serializeData = JsonConvert.SerializeObject(hashtable);

        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/accountNew.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                    if (OnSignupComplete != null)
                        OnSignupComplete(false, www2.text.Replace("error: ", string.Empty));

                    return true;
                }
                if (www2.text.StartsWith("duplicate")) {
                    Debug.LogWarning("Duplicate Username During Acct Creation Response:[" + www2.text + "]!");

                    if (OnSignupComplete != null)
                        OnSignupComplete(false, "Sorry, that name is already in use!");

                    return true;
                }

                var text = SolvaraAES.Instance.Decrypt(www2.text, iv);

                if (text.Length == 24) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId = text;

                    if (OnSignupComplete != null)
                        OnSignupComplete(true, text);

                    return true;
                }

                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + text + "]!");
                return true;
            }
        });
    }

    /// <summary>
    /// Asks the server to delete the account of the current MongoId. onComplete gets true only when
    /// the reply text starts with true; an error reply or any other text gives false, and a
    /// transport error leads to no call. Nothing local is cleared here.
    /// </summary>
    public void DeleteAccount(Action<bool> onComplete) {
        var www = new WWWForm();
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        www.AddField("iv", iv);
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var serializeData = JsonConvert.SerializeObject(new Hashtable(1) {
            {"user", SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId}
        });
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        string url = GameGlobals.WebServerAddr + "/accountDelete.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                    if (onComplete != null)
                        onComplete(false);

                    return true;
                }
                if (www2.text.StartsWith("true")) {
                    if (onComplete != null)
                        onComplete(true);
                } else {
                    if (onComplete != null)
                        onComplete(false);
                }

                return true;
            }
        });
    }

    /// <summary>
    /// Requests a password reminder for a user name and email in the user's preferred language.
    /// onComplete gets the raw reply on success, or the reply without its error: prefix on failure;
    /// this reply is never decrypted.
    /// </summary>
    public void ForgetPassword(string userName, string email, Action<bool, string> onComplete) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var serializeData = JsonConvert.SerializeObject(new Hashtable(4) {
            {"userName", userName},
            {"email", email},
            {"lang", SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage}
        });

        Debug.Log(serializeData);

        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/accountPasswordForget.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (Debug.isDebugBuild)
                    Debug.Log("accountPasswordForget.php: " + www2.text);
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                    if (onComplete != null)
                        onComplete(false, www2.text.Replace("error: ", string.Empty));

                    return true;
                }
                if (onComplete != null)
                    onComplete(true, www2.text);

                return true;
            }
        });
    }

    /// <summary>
    /// Starts a single-player stage. The reply's stamina, regen time, orbs earned and strangers
    /// update the local user, and only then does onComplete(true, data) run. Transport errors and
    /// error replies both call onComplete(false, null); in the transport case this happens before
    /// false is returned.
    /// </summary>
    public void StartSinglePlayerGame(WorldData world, ChapterData chapter, StageData stage, FriendData friend, Action<bool, StartGameReturnData> onComplete) {
        var www = new WWWForm();
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        www.AddField("iv", iv);
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("android", "1");
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var hashtable = new Hashtable(7);
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        // The team sent is the TeamData entry at ActiveTeamIndex, so that index has to be valid or
        // the request is never built.
        int activeTeamIndex = SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex;
        hashtable["team"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData[activeTeamIndex];
        // Friend id and leader unit are added only when a friend was chosen; without one, neither
        // key appears in the payload.
        if (friend != null) {
            hashtable["friendId"] = friend.MongoId;
            hashtable["friendUnit"] = friend.LeaderUnit;
        }
        // World and chapter ids are sent as strings, while stage.Id goes as it is.
        hashtable["world"] = world.Id.ToString();
        hashtable["chapter"] = chapter.Id.ToString();
        hashtable["stage"] = stage.Id;
        var password = string.Empty;
        hashtable["password"] = Utility.MyPassword(out password);
        hashtable["passwordIv"] = password;
        var encodedData = SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashtable), iv);
        www.AddField("data", encodedData);
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/stageStartSinglePlayer.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, false, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");

                if (onComplete != null)
                    onComplete(false, null);

                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                    if (onComplete != null)
                        onComplete(false, null);

                    return true;
                } else {
                    if (Debug.isDebugBuild)
                        Debug.Log(www2.text);

                    var decodedString = SolvaraAES.Instance.Decrypt(www2.text, iv);
                    StartGameReturnData returnData = JsonConvert.DeserializeObject<StartGameReturnData>(decodedString);

                    // Stamina and regen time are overwritten with the server's values, while orbs
                    // are added to the local total.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina = returnData.StaminaLeft;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastStamRegen = returnData.LastStamRegen;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs += returnData.OrbsEarned;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.StagesAttempted++;
                    if (world.Type == WorldTypeEnum.Story) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AdvStagesAttempted++;
                    } else if (world.Type == WorldTypeEnum.Event) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.EventStagesAttempted++;
                    }
                    // A non-empty Strangers list replaces the cached strangers and counts as a
                    // stranger use. Only when it is empty and a friend was chosen is that friend's
                    // LastUsedTime stamped with the server time and FriendsUsed counted. A reply
                    // with strangers while a friend was chosen counts only the stranger branch.
                    if (returnData.Strangers.Length > 0) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Strangers.Clear();
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Strangers.AddRange(returnData.Strangers);
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.StrangersUsed++;
                    } else if (friend != null) {
                        friend.LastUsedTime = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FriendsUsed++;
                    }
                        
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.SPModeAttempted++;
                    // Stamina spent is recorded from the local stage data, not from the reply.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalStaminaUsed += stage.StaminaReq;

                    //Apply effect of new time limited duration
                    if(chapter.IsLimitedTime) {
                        bool isLimitedTimeChapterAvailable, doesExceedTimeLimit;
                        int secondsToNextReset;

                        // ProcessTimeLimitedEvent reports through out parameters, and only
                        // isLimitedTimeChapterAvailable is used. When it is false, the current
                        // server timestamp is stored under world id and chapter id joined by a
                        // dash, so world 3, chapter 2 is stored under 3-2.
                        StageDataUtility.ProcessTimeLimitedEvent(world, chapter, out isLimitedTimeChapterAvailable, out doesExceedTimeLimit, out secondsToNextReset);

                        if(!isLimitedTimeChapterAvailable) {
                            var chapterLockId = world.Id + "-" + chapter.Id;

                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.LimitedDurationChapterStartTime[chapterLockId] = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
                        }
                    }

                    // onComplete runs after all local state has been updated and before the
                    // analytics calls.
                    if (onComplete != null)
                        onComplete(true, returnData);

                    if (GameGlobals.ActivateAnalytics) {
                        // isFarming is true when the stage is already in StagesCleared, which
                        // means this start replays a stage cleared before.
                        var isFarming = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(stage.Id);
                        UnityEngine.Analytics.Analytics.CustomEvent("Single Player: Start Game", new Dictionary<string, object> {
                            { "Type", "Adventure" },
                            { "Stage", stage.Id },
                            { "isFarming", isFarming },
                        });
                        // The level number is the third dash-separated part of stage.Id, so 1-4-7
                        // gives 7. An id with fewer than three parts or a non-numeric third part
                        // throws here, after onComplete has already run.
                        BraroLinAnalytics.levelStartTracking
                            (world.Name + "_" + chapter.Name + "_" + stage.Name,
                                int.Parse(stage.Id.Split('-')[2]));
                    }

                    return true;
                }
            }
        });
    }

    /// <summary>
    /// Starts a co-op stage for the given team and player uids. Results go only to
    /// OnStartCoOpGameComplete. Unlike the single-player start, no orbs are added, strangers are
    /// not read and friend use is not recorded.
    /// </summary>
    public void StartCoOpGame(WorldData world, ChapterData chapter, StageData stage, UserUnitData[] team, string[] playersUid) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("android", "1");
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        var hashtable = new Hashtable(6);
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        hashtable["team"] = team;
        hashtable["world"] = world.Id.ToString();
        hashtable["chapter"] = chapter.Id.ToString();
        hashtable["stage"] = stage.Id;
        // playersUid is sent whole, and its Length is later reported to analytics as the player
        // count.
        hashtable["playersUid"] = playersUid;
        var password = string.Empty;
        hashtable["password"] = Utility.MyPassword(out password);
        hashtable["passwordIv"] = password;
        var encodedData = SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashtable), iv);
        www.AddField("data", encodedData);
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/stageStartCoop.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                    if (OnStartCoOpGameComplete != null)
                        OnStartCoOpGameComplete(false, null);

                    return true;
                } else {
                    if (Debug.isDebugBuild)
                        Debug.Log(www2.text);

                    var decodedString = SolvaraAES.Instance.Decrypt(www2.text, iv);
                    if (Debug.isDebugBuild)
                        Debug.Log(decodedString);
                    StartGameReturnData returnData = JsonConvert.DeserializeObject<StartGameReturnData>(decodedString);

                    // Only stamina and regen time are taken from the reply on this path.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina = returnData.StaminaLeft;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastStamRegen = returnData.LastStamRegen;

                    //Apply effect of new time limited duration
                    if(chapter.IsLimitedTime) {
                        bool isLimitedTimeChapterAvailable, doesExceedTimeLimit;
                        int secondsToNextReset;

                        StageDataUtility.ProcessTimeLimitedEvent(world, chapter, out isLimitedTimeChapterAvailable, out doesExceedTimeLimit, out secondsToNextReset);

                        if(!isLimitedTimeChapterAvailable) {
                            var chapterLockId = world.Id + "-" + chapter.Id;

                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.LimitedDurationChapterStartTime[chapterLockId] = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
                        }
                    }

                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.StagesAttempted++;
                    if (world.Type == WorldTypeEnum.Story) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AdvStagesAttempted++;
                    }else if(world.Type == WorldTypeEnum.Event) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.EventStagesAttempted++;
                    }
                    // The attempt is counted under CoopModeAttempted instead of SPModeAttempted.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoopModeAttempted++;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalStaminaUsed += stage.StaminaReq;

                    if (OnStartCoOpGameComplete != null)
                        OnStartCoOpGameComplete(true, returnData);
                        
                    if (GameGlobals.ActivateAnalytics) {
                        var isFarming = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(stage.Id);
                        UnityEngine.Analytics.Analytics.CustomEvent("CoOp: Start Game", new Dictionary<string, object> {
                            { "Type", "Adventure" },
                            { "Stage", stage.Id },
                            { "isFarming", isFarming },
                            { "Number of Players", playersUid.Length }
                        });
                        BraroLinAnalytics.levelStartTracking
                            (world.Name + "_" + chapter.Name + "_" + stage.Name,
                                int.Parse(stage.Id.Split('-')[2]));
                    }

                    return true;
                }
            }
        });
    }

    /// <summary>
    /// Submits a finished stage. With no GameInstanceId nothing is sent, but
    /// OnSubmitGameResultComplete is still raised, so listeners get the completion signal either
    /// way. Otherwise the payload carries mode, team, earnings, client records and changed
    /// missions. A successful reply then applies earnings and counters locally before saving.
    /// </summary>
    public void CompleteGame(CoreGameSetup setup, CoreGameEarnings gameEarnings) {

        if (setup.GameInstanceId == null) {
            Debug.LogWarning("Trying to submit game wth invalid game instance id. Skipped submission.");

            if (OnSubmitGameResultComplete != null)
                OnSubmitGameResultComplete();
            return;
        }

        // hasPreReq is worked out from the stage requirements and difficulty before sending. It
        // goes to the server and also decides later whether the stage is recorded as cleared
        // locally.
        var hasPreReq = StageDataUtility.IsRequirementCleared(setup.StageData.Requirements, setup.Difficulty);

        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        var hashtable = new Hashtable(10);
        hashtable["mode"] = setup.GameMode.ToString();
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        hashtable["hasPreReq"] = hasPreReq;
        hashtable["stage"] = setup.StageId;
        hashtable["gameId"] = setup.GameInstanceId;
        hashtable["team"] = setup.Team1StartingUnits;
        // Check and Check2 are sent as 1 or 0 rather than as JSON booleans.
        hashtable["check"] = (setup.Check) ? 1 : 0;
        hashtable["check2"] = (setup.Check2) ? 1 : 0;
        hashtable["earnings"] = gameEarnings;        
        hashtable["clientRecords"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated;
        //Updated missions list
        List<UpdatedMission> updatedMissionList = new List<UpdatedMission>(4);
        // Only missions flagged IsUpdatedOnClient are packed, as id and current value. Each flag
        // is cleared while packing, before the server has replied, and no reply path below sets it
        // again.
        for(int i=0; i<SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions.Count; i++) {
            MissionData mission = SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions[i];
            if (mission.IsUpdatedOnClient) {
                UpdatedMission updatedMission = new UpdatedMission();
                updatedMission.Id = mission.Id;
                updatedMission.CurValue = mission.CurValue;
                mission.IsUpdatedOnClient = false;

                updatedMissionList.Add(updatedMission);
            }
        }
        hashtable["updatedDailyMissions"] = updatedMissionList.ToArray();

        List<UpdatedMission> updatedEventMissionList = new List<UpdatedMission>(4);
        // EventMissions may be null, and the null test sits in the loop condition. A null list
        // therefore sends an empty array, as does a list with no flagged missions.
        for(int i=0; SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions != null && i<SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Count; i++) {
            MissionData mission = SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions[i];

            if(mission.IsUpdatedOnClient) {
                UpdatedMission updatedMission = new UpdatedMission();
                updatedMission.Id = mission.Id;
                updatedMission.CurValue = mission.CurValue;
                mission.IsUpdatedOnClient = false;

                updatedEventMissionList.Add(updatedMission);
            }
        }
        hashtable["updatedEventMissions"] = updatedEventMissionList.ToArray();

        var encodedData = SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashtable), iv);
        www.AddField("data", encodedData);
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/stageComplete.php";
        // Transport errors return false without raising the completion event; only error replies
        // and successes raise it.
        WWWUtility.DialogIfUnsucessfulJob(url, www, false, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    // An error reply discards the pending SaveGame and saves synchronously before
                    // notifying, so the stored copy no longer holds the finished game.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = null;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                    if (OnSubmitGameResultComplete != null)
                        OnSubmitGameResultComplete();
                    return true;
                } else {
                    if (Debug.isDebugBuild)
                        Debug.Log(www2.text);
                    var decodedString = SolvaraAES.Instance.Decrypt(www2.text, iv);
                    if (Debug.isDebugBuild)
                        Debug.Log(decodedString);
                    EndGameReturnData returnData = JsonConvert.DeserializeObject<EndGameReturnData>(decodedString);

                    // server data is changed after responding from server as client data might have changed after sending to server
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina = returnData.StaminaLeft;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastStamRegen = returnData.LastStamRegen;
                    // Units come from the reply's UnitsCaptured, while the currencies, exp and
                    // gain counters below are added from the client's own gameEarnings.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.AddRange(returnData.UnitsCaptured);
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins += gameEarnings.CoinsEarned;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems += gameEarnings.GemsEarned;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs += gameEarnings.OrbsEarned;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.Exp += gameEarnings.PlayerExpEarned;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsGained += gameEarnings.CoinsEarned;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsFromStages += gameEarnings.CoinsEarned;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalOrbsGained += gameEarnings.OrbsEarned;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.OrbsFromStages += gameEarnings.OrbsEarned;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalGemsGained += gameEarnings.GemsEarned;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsFromStages += gameEarnings.GemsEarned;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalEventTokensGained += gameEarnings.EventTokensEarned;
                    // For each captured unit, the two total counters rise by one and the element
                    // tally matching its UnitData rises. Nature counts as GrassUnitsCaptured, and
                    // any other element counts nowhere. Units with IsToastWhenCapture above zero
                    // are broadcast to chat. Two captured Fire units add 2 each to
                    // TotalUnitsCaptured, TotalUnitsEverOwned and FireUnitsCaptured.
                    for (int i = 0; i < gameEarnings.CapturedUnits.Count; i++) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsCaptured++;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;
                        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(gameEarnings.CapturedUnits[i].UnitNum);
                        if (unitData.Elem == ElementEnum.Dark) {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.DarkUnitsCaptured++;
                        }else if(unitData.Elem == ElementEnum.Light) {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LightUnitsCaptured++;
                        }else if(unitData.Elem == ElementEnum.Fire) {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FireUnitsCaptured++;
                        }else if(unitData.Elem == ElementEnum.Water) {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.WaterUnitsCaptured++;
                        }else if(unitData.Elem == ElementEnum.Nature) {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GrassUnitsCaptured++;
                        }

                        if(unitData.IsToastWhenCapture > 0)
                            SolvaraMonoSingleton<ChatService>.Instance.UnitBroadcast(gameEarnings.CapturedUnits[i], UserUnitChatBroadcastType.Capture);
                    }
                    // UniqueUnitsOwned is set to the current size of UnitsOwnedBefore, which this
                    // method does not change.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UniqueUnitsOwned = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsOwnedBefore.Count;

                    // isFarming starts true and turns false only for a first clear with
                    // prerequisites met. Without prerequisites the stage is not added to
                    // StagesCleared and isFarming stays true, yet the cleared counters below still
                    // rise.
                    var isFarming = true;
                    if (hasPreReq) {
                        // isFirstClear is read before the clear time is written. After the write,
                        // StagesCleared.Count includes this stage, so UniqueStagesCleared moves
                        // from, say, 5 to 6.
                        var isFirstClear = !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(setup.StageId);
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared[setup.StageId] = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
                        if (isFirstClear) {
                            isFarming = false;
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UniqueStagesCleared =
                                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.Count;
                        }
                    }
                    // StagesCleared and the world-type and mode counters rise on every successful
                    // reply, whatever hasPreReq was. Only Story, Coop and Arena modes have a mode
                    // counter.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.StagesCleared++;
                    if(setup.WorldType == WorldTypeEnum.Story) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AdvStagesCleared++;
                    }else if(setup.WorldType == WorldTypeEnum.Event) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.EventStagesCleared++;
                    }
                    if (setup.GameMode == GameModeEnum.Story) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.SPModeCleared++;
                    } else if (setup.GameMode == GameModeEnum.Coop) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoopModeCleared++;
                    }else if(setup.GameMode == GameModeEnum.Arena) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.ArenaStagesWon++;
                    }

                    // The event is raised before SaveGame is cleared and the async save starts, so
                    // handlers still see the pending SaveGame.
                    if (OnSubmitGameResultComplete != null)
						OnSubmitGameResultComplete();

                    //Assuming all previous communication is successful, clear playerprefs data
                    SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = null;

                    // The success path saves asynchronously, while the error path above saves
                    // synchronously.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalDataAsync();

                    if (GameGlobals.ActivateAnalytics) {
                        if (setup.GameMode == GameModeEnum.Story) {
                            UnityEngine.Analytics.Analytics.CustomEvent("Single Player: Complete Game", new Dictionary<string, object> {
                                { "Stage", setup.StageId },
                                { "Is Farming", isFarming },
                            });
                        } else if (setup.GameMode == GameModeEnum.Coop) {
                            UnityEngine.Analytics.Analytics.CustomEvent("CoOp: Complete Game", new Dictionary<string, object> {
                                { "Stage", setup.StageId },
                                { "Is Farming", isFarming },
                            });
                        }

                        BraroLinAnalytics.levelCompleteTracking();
                    }

                    return true;
                }
            }
        });
    }

    /// <summary>
    /// Reports an abandoned stage and, with no GameInstanceId, returns at once without raising
    /// anything. The stage goes under stageId and client records under records, unlike
    /// CompleteGame's stage and clientRecords. No reply changes local state; a success only sends
    /// analytics events.
    /// </summary>
    public void IncompleteGame(CoreGameSetup setup, CoreGameEarnings gameEarnings) {
        if (setup.GameInstanceId == null) {
            Debug.LogWarning("Trying to submit game wth invalid game instance id. Skipped submission.");
            return;
        }

        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        var hashtable = new Hashtable(7);
        hashtable["mode"] = setup.GameMode.ToString();
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        hashtable["stageId"] = setup.StageId;
        hashtable["gameId"] = setup.GameInstanceId;
        hashtable["team"] = setup.Team1StartingUnits;
        hashtable["earnings"] = gameEarnings;
        hashtable["records"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated;
        var encodedData = SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashtable), iv);
        www.AddField("data", encodedData);
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/stageQuit.php";
        WWWUtility.RepeatIfUnsucessfulJob(url, www, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");
                    return true;
                } else {
                    // isFarming here means the stage was already cleared before this attempt.
                    var isFarming = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(setup.StageId);
                    if (setup.GameMode == GameModeEnum.Story) {
                        UnityEngine.Analytics.Analytics.CustomEvent("Single Player: Incomplete Game", new Dictionary<string, object> {
                            { "Stage", setup.StageId },
                            { "Is Farming", isFarming },
                        });
                    } else if (setup.GameMode == GameModeEnum.Coop) {
                        UnityEngine.Analytics.Analytics.CustomEvent("CoOp: Incomplete Game", new Dictionary<string, object> {
                            { "Stage", setup.StageId },
                            { "Is Farming", isFarming },
                        });
                    }

                    return true;
                }
            }
        });
    }

    /// <summary>
    /// Replaces User.Friends with the decrypted list, then raises OnFriendDataChanged, calls
    /// onComplete(true) and last of all stamps the pull time. Error replies and transport errors
    /// never call onComplete, so failure cannot be learned through it.
    /// </summary>
    public void UpdateFriendList(Action<bool> onComplete = null) {
        if (Debug.isDebugBuild)
            Debug.Log("friendGetList.php");

        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        var hashtable = new Hashtable();
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        www.AddField("iv", iv);
        www.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashtable), iv));
        string url = GameGlobals.WebServerAddr + "/friendGetList.php";

        WWWUtility.RepeatIfUnsucessfulJob(url, www, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");
                    return true;
                }

                if (Debug.isDebugBuild)
                    Debug.Log("friendGetList.php: " + www2.text);

                var decodedString = SolvaraAES.Instance.Decrypt(www2.text, iv);

                if (Debug.isDebugBuild)
                    Debug.Log("friendGetList: " + decodedString);
                                    
                // The whole UserFriends object is swapped. FriendData instances that callers got
                // earlier no longer belong to these lists, which matters because the list-editing
                // methods below remove entries by the instance or Equals match they are given.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends = JsonConvert.DeserializeObject<UserFriends>(decodedString);

                if (OnFriendDataChanged != null)
                    OnFriendDataChanged();

                if (onComplete != null)
                    onComplete(true);

                _friendDataPullTimeSinceStartup = (int)Time.realtimeSinceStartup;

                return true;
            }
        });
    }

    /// <summary>
    /// Looks up another user by name and passes the result to onComplete. Any reply starting with
    /// error, with or without a colon, opens a dialog with the raw text and skips onComplete.
    /// </summary>
    public void GetUserDetails(string name, Action<FriendData> onComplete) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        var s = new Dictionary<string, string>();
        s["userName"] = name;
        var serializeData = JsonConvert.SerializeObject(s);
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/userSearchAsFriendData.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error")) {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www2.text, "Ok", null, true, false);
                    return true;
                }

                var decodedString = SolvaraAES.Instance.Decrypt(www2.text, iv);

                if (Debug.isDebugBuild)
                    Debug.Log("userSearch.php: " + decodedString);
                FriendData resultFriend = JsonConvert.DeserializeObject<FriendData>(decodedString);

                if (onComplete != null)
                    onComplete(resultFriend);

                return true;
            }
        });
    }

    /// <summary>
    /// Sends the local user's Name, not the MongoId, together with the friend's name. The returned
    /// FriendData is appended to PendingOtherApproval, and OnFriendDataChanged is not raised, so
    /// only onComplete signals the change. Error replies open a dialog and skip onComplete.
    /// </summary>
    public void FriendSearchAndAdd(string name, Action onComplete) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        var s = new Dictionary<string, string>();
        s["userName"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name;
        s["friendName"] = name;
        var serializeData = JsonConvert.SerializeObject(s);
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/friendSearchAndAdd.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error")) {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www2.text, "Ok", null, true, false);
                    return true;
                } else {
                    var decodedString = SolvaraAES.Instance.Decrypt(www2.text, iv);

                    if (Debug.isDebugBuild)
                        Debug.Log("friendSearchAndAdd.php: " + decodedString);
                    FriendData resultFriend = JsonConvert.DeserializeObject<FriendData>(decodedString);

                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Add(resultFriend);

                    if (onComplete != null)									
						onComplete();
                    
                    return true;
                }
            }
        });
    }

    /// <summary>
    /// The friend is added to PendingOtherApproval before the request is sent. An error reply
    /// removes it again and passes false with the reply text. A transport error leaves it in place
    /// and calls nothing. A success raises OnFriendDataChanged, then calls onComplete(true, null).
    /// </summary>
    public void CreateFriendRequest(FriendData friendData, Action<bool, string> onComplete = null) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Add(friendData);

        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        var s = new Dictionary<string, string>();
        s["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        s["friendId"] = friendData.MongoId;
        var serializeData = JsonConvert.SerializeObject(s);
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/friendRequest.php";
        if (Debug.isDebugBuild)
            Debug.Log("friendRequest.php");
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    // List.Remove takes out the first entry equal to friendData under default
                    // equality. That is the instance added above unless FriendData defines its own
                    // Equals.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Remove(friendData);

                    if (onComplete != null)
                        onComplete(false, www2.text);
                    
                    return true;
                }

                if (Debug.isDebugBuild)
                    Debug.Log(www2.text);

                if (OnFriendDataChanged != null)
                    OnFriendDataChanged();

                if (onComplete != null)
                    onComplete(true, null);

                return true;
            }
        });
    }

    /// <summary>
    /// Accepts a pending request. On success friendData leaves PendingSelfApproval and joins
    /// Active, then OnFriendDataChanged runs. An error reply only opens a dialog and leaves the
    /// lists as they were.
    /// </summary>
    public void AcceptFriendRequest(FriendData friendData) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        var s = new Dictionary<string, string>();
        s["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        s["friendId"] = friendData.MongoId;
        var serializeData = JsonConvert.SerializeObject(s);
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/friendAccept.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            // This debug log runs before the error check, so it also fires for transport errors.
            if (Debug.isDebugBuild)
                Debug.Log("Accepting Friend Request: " + friendData.MongoId + ", " + www2.text);                        
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www2.text, "Ok", null, true, false);

                    return true;
                }

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Remove(friendData);
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Add(friendData);

                if (OnFriendDataChanged != null)
                    OnFriendDataChanged();

                return true;
            }
        });
    }

    /// <summary>
    /// Ends a friendship or a request in either direction. On success friendData is removed from
    /// Active, PendingSelfApproval and PendingOtherApproval alike, and OnFriendDataChanged is
    /// raised; an error reply only opens a dialog.
    /// </summary>
    public void RemoveFriendRelation(FriendData friendData) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        var s = new Dictionary<string, string>();
        s["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        s["friendId"] = friendData.MongoId;
        var serializeData = JsonConvert.SerializeObject(s);
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/friendRemove.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www2.text, "Ok", null, true, false);

                    return true;
                }

                if (Debug.isDebugBuild)
                    Debug.Log("Removing Friend Relation: " + friendData.MongoId + ", " + www2.text);                        
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Remove(friendData);
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Remove(friendData);
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Remove(friendData);

                if (OnFriendDataChanged != null)
                    OnFriendDataChanged();

                return true;
            }
        });
    }

    /// <summary>
    /// Sends one friend orb and reports every outcome through OnSendFriendOrbComplete. The local
    /// orb total and a sent counter change only on success.
    /// </summary>
    public void SendFriendOrb(FriendData friendData) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        var s = new Dictionary<string, string>();
        s["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        s["friend"] = friendData.MongoId;
        var serializeData = JsonConvert.SerializeObject(s);
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        www.AddField("iv", iv);

        // The friend's LastOrbSendTime is set to the current server time before the request goes
        // out, and the old value is kept in a local backup. Any failure restores the backup before
        // OnSendFriendOrbComplete(false) runs; a success replaces it with the server's SentTime.
        var friendLastOrbSendTimeBackup = friendData.LastOrbSendTime;
        friendData.LastOrbSendTime = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;

        string url = GameGlobals.WebServerAddr + "/friendSendOrbs.php";

        WWWUtility.RepeatIfUnsucessfulJob(url, www, (www2) => {
            if (www2.error != null) {
                friendData.LastOrbSendTime = friendLastOrbSendTimeBackup;

                if (OnSendFriendOrbComplete != null)
                    OnSendFriendOrbComplete(friendData, false, null);

                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");

                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    friendData.LastOrbSendTime = friendLastOrbSendTimeBackup;

                    if (OnSendFriendOrbComplete != null)
                        OnSendFriendOrbComplete(friendData, false, null);

                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                    return true;
                }

                if (Debug.isDebugBuild)
                    Debug.Log("Sent friend orb: " + friendData.MongoId + ", " + www2.text);                        

                var decodedString = SolvaraAES.Instance.Decrypt(www2.text, iv);
                SendFriendOrbReturnData returnData = JsonConvert.DeserializeObject<SendFriendOrbReturnData>(decodedString);

                friendData.LastOrbSendTime = returnData.SentTime;

                // The reply's CurrentOrbs replaces the local orb total rather than adding to it.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs = returnData.CurrentOrbs;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FriendOrbsTotalTimeSent++;

                if (OnSendFriendOrbComplete != null)
                    OnSendFriendOrbComplete(friendData, true, returnData);

				// The mission count in the bottom bar is refreshed only while
				// AdventureMap.Reference is set.
				if(AdventureMap.Reference != null) {
					MainMenuBtmBar.Instance.AdditionalUI.UpdateMissionCount();
				}

                return true;
            }
        });
    }

    /// <summary>
    /// Claims a referral code and applies the reward locally, reporting through
    /// OnUsePromoCodeComplete. A successful claim also sets ReferralClaimed and, after the event
    /// has run, asks MailService for mail.
    /// </summary>
    public void EnterReferralCode(string code) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        var hashtable = new Hashtable();
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        hashtable["code"] = code;
        if (Debug.isDebugBuild)
            Debug.Log("ReferralCodeSent: " + code);

        www.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashtable), iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/accountClaimReferral.php";

        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.Log("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                    if (OnUsePromoCodeComplete != null)
                        OnUsePromoCodeComplete(false, null);

                    return true;
                }

                if (Debug.isDebugBuild)
                    Debug.Log("accountClaimReferral.php: " + www2.text);

                var decodedString = SolvaraAES.Instance.Decrypt(www2.text, iv);
                if (Debug.isDebugBuild)
                    Debug.Log("accountClaimReferral.php: " + decodedString);

                PromoCodeReturnData returnData = JsonConvert.DeserializeObject<PromoCodeReturnData>(decodedString);

                if (returnData.Units != null && returnData.Units.Length > 0) {
                    for (int i = 0; i < returnData.Units.Length; i++) {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Add(returnData.Units[i]);
                    }
                }
                // Each currency amount is added to its total, so a reward of 0 leaves that total
                // unchanged. BoxSpace and Stamina rise the same way as coins, gems and orbs.
                if (returnData.Currencies != null) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace += returnData.Currencies.BoxSpace;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins += returnData.Currencies.Coins;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems += returnData.Currencies.Gems;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs += returnData.Currencies.Orbs;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina += returnData.Currencies.Stamina;
                }

                // ReferralClaimed is set after the reward is applied and before listeners are
                // told, so handlers already see it as true.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.ReferralClaimed = true;

                if (OnUsePromoCodeComplete != null)
                    OnUsePromoCodeComplete(true, returnData);

                SolvaraMonoSingleton<MailService>.Instance.RequestMailData();

                return true;
            }
        });
    }

    /// <summary>
    /// Sends the invited names and records the invites the server accepted. For NewInvites {A: 100,
    /// B: 200}, two entries are stored in FbFriendInviteTimestamp, TotalFriendsInvited rises by 2
    /// and the event gets A and B in dictionary order. Error replies are only logged and raise no
    /// event.
    /// </summary>
    public void FBInviteFriends(string[] names) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        var hashtable = new Hashtable();
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        hashtable["names"] = names;
        if (Debug.isDebugBuild)
            Debug.Log("FBInviteFriends: " + names);

        www.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashtable), iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/facebookInvite.php";

        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                    return true;
                }

                if (Debug.isDebugBuild)
                    Debug.Log("facebookInvite.php: " + www2.text);

                var decodedString = string.Empty;
                try {
                    decodedString = SolvaraAES.Instance.Decrypt(www2.text, iv);
                }catch {
                    Debug.LogWarning("facebookInvite.php: " + www2.text);

                    if(OnFacebookInviteComplete != null)
                        OnFacebookInviteComplete(false, null);

                }

                FacebookInviteReturnData returnData = null;

                try {
                    returnData = JsonConvert.DeserializeObject<FacebookInviteReturnData>(decodedString);
                }catch {
                    if(OnFacebookInviteComplete != null)
                        OnFacebookInviteComplete(false, null);                        
                }

                if (returnData != null) {
                    if (returnData.Mail != null) {
                        SolvaraMonoSingleton<MailService>.Instance.AddMail(returnData.Mail);
                    }
                    // The list is sized from NewInvites when it is present; a null NewInvites
                    // still reports success, with an empty array.
                    List<string> namelist = new List<string>(returnData.NewInvites != null ? returnData.NewInvites.Count : 0);
                    if (returnData.NewInvites != null) {
                        foreach (var pair in returnData.NewInvites) {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.FbFriendInviteTimestamp[pair.Key] = pair.Value;
                            namelist.Add(pair.Key);
                        }
                    }

                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalFriendsInvited += namelist.Count;
                    if (OnFacebookInviteComplete != null)
                        OnFacebookInviteComplete(true, namelist.ToArray());
                } else {
                    if (OnFacebookInviteComplete != null)
                        OnFacebookInviteComplete(false, null);
                }
                return true;
            }
        });
    }

    /// <summary>
    /// Sends the given fbIds and passes the matching FriendData array to onComplete. Error replies
    /// and transport errors skip onComplete.
    /// </summary>
    public void GetFriendsLinkedToFacebook(string[] appFriendsFbIds, Action<FriendData[]> onComplete) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        var hashtable = new Hashtable();
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        hashtable["fbIds"] = appFriendsFbIds;

        www.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashtable), iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/friendSearchFbList.php";

        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");
                    return true;
                }

                if (Debug.isDebugBuild)
                    Debug.Log("friendSearchFbList.php: " + www2.text);

                var decodedString = string.Empty;
                try {
                    decodedString = SolvaraAES.Instance.Decrypt(www2.text, iv);
                }catch {
                    Debug.LogWarning("friendSearchFbList.php: " + www2.text);

                    if(OnFriendDataChanged != null)
                        OnFriendDataChanged();
                }

                if (onComplete != null)
                    onComplete(JsonConvert.DeserializeObject<FriendData[]>(decodedString));

                return true;
            }
        });
    }

    /// <summary>
    /// Claims the calendar reward for the year and month of datetimeNow. On success the last
    /// collection time becomes datetimeNow as a Unix timestamp and the monthly count becomes the
    /// integer the server returns. The record is then saved, mail is requested and OnComplete runs.
    /// </summary>
    public void CollectCalendarReward(string calendarId, DateTime datetimeNow, Action OnComplete){
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        var hashtable = new Hashtable();
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        hashtable["year"] = datetimeNow.Year;
        hashtable["month"] = datetimeNow.Month;
        hashtable["calendarId"] = calendarId;

        www.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashtable), iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/calendarClaim.php";
        if (Debug.isDebugBuild)
            Debug.Log("calendarClaim.php");
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, false, (www2) => {
            if (Debug.isDebugBuild)
                Debug.Log("calendarClaim.php: " + www2.text);
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");
                    return true;
                }

                var decodedString = string.Empty;
                // All the steps sit in one try. If decryption fails, nothing changes. If the reply
                // is not an integer, the collection timestamp has already been written when
                // Int32.Parse throws, and the save, mail request and OnComplete are skipped.
                try {                    
                    decodedString = SolvaraAES.Instance.Decrypt(www2.text, iv);
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.LastCalendarCollectionTimestamp = Utility.DateTimeToUnixTimestamp(datetimeNow);

                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth = Int32.Parse(decodedString);

                    SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

                    SolvaraMonoSingleton<MailService>.Instance.RequestMailData();

                    if(OnComplete != null)
                        OnComplete();                    
                }catch {
                    Debug.LogWarning("calendarClaim.php: " + www2.text);
                }
                return true;
            }
        });
    }

    /// <summary>
    /// Sends the count of new-player gifts that the local record says were collected. On success
    /// the passed timestamp and the count returned by the server are stored. The same
    /// partial-update order as in CollectCalendarReward applies when the reply is not an integer.
    /// </summary>
    public void CollectNewBattlerGift(int timestamp, Action OnComplete) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        var hashtable = new Hashtable();
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        hashtable["giftsCollected"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfNewBattlerGiftsCollected;

        www.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashtable), iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/newBattlerGiftClaim.php";
        if (Debug.isDebugBuild)
            Debug.Log("newBattlerGiftClaim.php");
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, false, (www2) => {
            if (Debug.isDebugBuild)
                Debug.Log("newBattlerGiftClaim.php: " + www2.text);
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");
                    return true;
                }

                var decodedString = string.Empty;
                try {                    
                    decodedString = SolvaraAES.Instance.Decrypt(www2.text, iv);
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.LastGiftCollectionTimestamp = timestamp;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfNewBattlerGiftsCollected = Int32.Parse(decodedString);
                    SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

                    SolvaraMonoSingleton<MailService>.Instance.RequestMailData();

                    if(OnComplete != null)
                        OnComplete();                    
                }catch {
                    Debug.LogWarning("newBattlerGiftClaim.php: " + www2.text);
                }
                return true;
            }
        });
    }

    /// <summary>
    /// Reports a duel result together with the whole setup object. The attempt and win counters
    /// rise locally before sending, whatever the reply, and the reply handler returns true for
    /// every reply, transport errors included.
    /// </summary>
    public void CompleteDuel(CoreGameSetup setup, bool isWin, bool isOpponentDc = false) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable hashtable = new Hashtable();
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        // The win and opponent-disconnect flags are sent as 1 or 0.
        hashtable["wasMatchWon"] = (isWin) ? 1 : 0;
        hashtable["wasOpponentDc"] = (isOpponentDc) ? 1 : 0;
        hashtable["setup"] = setup;
        hashtable["mode"] = setup.GameMode.ToString();

        if (Debug.isDebugBuild) {
            Debug.Log(JsonConvert.SerializeObject(hashtable));
        }

        www.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashtable), iv));
        www.AddField("iv", iv);

        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LiveDuelAttempted++;
        if (isWin) {
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LiveDuelStagesWon++;
        }

        string url = GameGlobals.WebServerAddr + "/stageCompleteDuel.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, false, false, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return true;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");
                    return true;
                }
                if (Debug.isDebugBuild) {
                    Debug.Log("submit duel match " + www2.text);
                }

                // Analytics are sent only for Duel mode, although the mode is sent to the server
                // for every setup.
                if(setup.GameMode == GameModeEnum.Duel && GameGlobals.ActivateAnalytics) {
                    UnityEngine.Analytics.Analytics.CustomEvent("Live Duel: Complete Game", new Dictionary<string, object>{
                        {"Win?", isWin}
                    });
                }

                return true;
            }
        });
    }

    /// <summary>
    /// Blocks or unblocks another user by name for chat, with isBlock sent as 1 or 0. No local
    /// state changes and no result reaches the caller.
    /// </summary>
    public void ChatBlockUser(string userName, bool isBlock) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable hashtable = new Hashtable();
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        hashtable["userToBlock"] = userName;
        hashtable["isBlock"] = (isBlock) ? 1 : 0;

        if (Debug.isDebugBuild) {
            Debug.Log(JsonConvert.SerializeObject(hashtable));
        }
        www.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashtable), iv));
        www.AddField("iv", iv);

        string url = GameGlobals.WebServerAddr + "/chatBlockUser.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return true;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");
                    return true;
                }
                if (Debug.isDebugBuild)
                    Debug.Log("chatBlockUser.php: " + www2.text);

                return true;
            }
        });
    }

    /// <summary>
    /// Asks the server to reset a limited-duration chapter. Transport errors and error replies are
    /// followed by onComplete(false). On success the gems and the full chapter start-time
    /// dictionary are replaced from the reply before onComplete(true). A reply that deserializes to
    /// null calls neither.
    /// </summary>
    public void ResetChapterLimitedDuration(int worldId, int chapterId, Action<bool> onComplete) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable hashtable = new Hashtable();
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        hashtable["worldId"] = worldId;
        hashtable["chapterId"] = chapterId;
        
        www.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashtable), iv));
        www.AddField("iv", iv);

        string url = GameGlobals.WebServerAddr + "/resetChapterLimitedDuration.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");

                if(onComplete != null)
                    onComplete(false);

                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                    if(onComplete != null)
                        onComplete(false);

                    return true;
                }

                if (Debug.isDebugBuild)
                    Debug.Log("resetChapterLimitedDuration.php: " + www2.text);

                var decodedString = SolvaraAES.Instance.Decrypt(www2.text, iv);
                ResetChapterReturnObject returnObject;

                returnObject = JsonConvert.DeserializeObject<ResetChapterReturnObject>(decodedString);

                if(returnObject != null) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems = returnObject.GemsLeft;
                    // Replacing the dictionary drops local keys, such as those the start-game
                    // calls write under worldId-chapterId, unless the server returns them.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.LimitedDurationChapterStartTime = returnObject.LimitedDurationChapterStartTime;

                    if(onComplete != null)
                        onComplete(true);
                }

                return true;
            }
        });
    }

    /// <summary>
    /// Renames the user. Success requires the decrypted reply to equal the requested name exactly;
    /// a mismatch is logged and onComplete is not called. Error and duplicate replies reach
    /// onComplete as fixed messages.
    /// </summary>
    public void RenameUsername(string name, Action<bool, string> onComplete) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var serializeData = JsonConvert.SerializeObject(new Hashtable(4) {
            {"name", name},
            {"user", SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId}
        });

        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/accountRename.php";
        WWWUtility.DialogIfUnsucessfulJob(url, www, true, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");

                    if (onComplete != null)
                        onComplete(false, "Something went wrong on our server.\nPlease contact customer support!");

                    return true;
                }
                if (www2.text.StartsWith("duplicate")) {
                    Debug.LogWarning("Duplicate Username During Acct Creation Response:[" + www2.text + "]!");

                    if (onComplete != null)
                        onComplete(false, "Sorry, that name is already in use!");

                    return true;
                }

                var text = SolvaraAES.Instance.Decrypt(www2.text, iv);

                if (text.Equals(name)) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name = name;

                    // TotalNameChanges is read before the increment below, so the first rename
                    // sends no purchase event and later renames do.
                    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.TotalNameChanges > 0 && GameGlobals.ActivateAnalytics) {
                        UnityEngine.Analytics.Analytics.CustomEvent("Purchase: Username Change", new Dictionary<string, object> {
                            { "Cost", (SolvaraMonoSingleton<PersistentDataController>.Instance.User.TotalNameChanges > 0) ? 100 : 0 },
                            { "Currency", "Gem" },
                        });
                    }

                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.TotalNameChanges++;

                    if (onComplete != null)
                        onComplete(true, text);

                    return true;
                }

                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + text + "]!");
                return true;
            }
        });
    }

    /// <summary>
    /// Tells the server to stop asking for a review; nothing local changes and no result is passed
    /// back.
    /// </summary>
    public void StopAskForReview() {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var serializeData = JsonConvert.SerializeObject(new Hashtable(1) {
            {"user", SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId}
        });

        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/stopAskForReview.php";
        WWWUtility.RepeatIfUnsucessfulJob(url, www, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");
                    return true;
                }

                return true;
            }
        });
    }

    /// <summary>
    /// Records type locally first and returns at once if it is already listed, so each type is sent
    /// at most once per local record. The local entry is added before sending, and no reply removes
    /// it.
    /// </summary>
    public void Rainbow(int type) {
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Rainbow.Contains(type)) return;
        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Rainbow.Add(type);

        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var serializeData = JsonConvert.SerializeObject(new Hashtable(4) {
            {"user", SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId},
            {"type", type}
        });

        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        www.AddField("data", SolvaraAES.Instance.Encrypt(serializeData, iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/rainbow.php";
        WWWUtility.RepeatIfUnsucessfulJob(url, www, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");
                    return true;
                }

                return true;
            }
        });
    }

    /// <summary>
    /// Fetches the co-op ranking list and replaces the cached CoOpRankingList. onComplete gets true
    /// on success and false on an error reply.
    /// </summary>
    public void GetCoOpRankingList(Action<bool> onComplete) {
        var www = new WWWForm();
        www.AddField("build", GameGlobals.Build.ToString());
        www.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable hashtable = new Hashtable(7);
        hashtable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        www.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(hashtable), iv));
        www.AddField("iv", iv);
        string url = GameGlobals.WebServerAddr + "/coOpRankingListGet.php";
        // A transport error returns false and calls no onComplete, and the cached list stays as it
        // was.
        WWWUtility.DialogIfUnsucessfulJob(url, www, false, true, (www2) => {
            if (www2.error != null) {
                Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.error + "]!");
                return false;
            } else {
                if (www2.text.StartsWith("error:")) {
                    Debug.LogError("WWW call to [" + www2.url + "] resulted in error [" + www2.text + "]!");
                    if (onComplete != null)
                        onComplete(false);
                    return true;
                } else {
                    if (Debug.isDebugBuild)
                        Debug.Log(www2.text);
                    var decodedString = SolvaraAES.Instance.Decrypt(www2.text, iv);
                    if (Debug.isDebugBuild)
                        Debug.Log(decodedString);
                    // The cached list is assigned only after a successful decrypt and parse.
                    _coOpRankingList = JsonConvert.DeserializeObject<List<CoOpRankedUserData>>(decodedString);

                    if(onComplete != null)
                        onComplete(true);
                    return true;
                }
            }
        });    
    }
}
