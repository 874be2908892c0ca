/*
 * Static bridge that turns game tracking calls into notifications. Each public tracking method
 * either packs its arguments into a new TrackingResult or passes null, then invokes the matching
 * static delegate, and the handlers subscribed to that delegate do the actual work. Every delegate
 * field starts as an empty anonymous method and is wrapped by an event whose add and remove only
 * combine into that field. Subscribing through the event or through the public field therefore has
 * the same effect. Country lookup is a round trip: a handler is expected to write CountryCode
 * before the invocation returns, and the caller then reads that static.
 */
namespace MelveLor {
 /** 
     * Class used to communicate with BraroLin Android native code
     */ 
    public class BrarolinAndroidPlugin
    {

        private static string privateKeyDev = "PRIVATE_KEY_DEV_PLACEHOLDER";
        private static string publicKeyDev = "MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQCASL4wA558KIMBHZgTYuE+zLioK7ytZ5w2B+nDyHLS1E/A8EjlaoYX2/BDNRl224vVpiVrQ3AYRgS45yvjkBt7l2iTiLU1IQP+SPhV3H66Rhcza7WGnw7+oqJ3zhYsLGv3JCGroBA1HaaYEdndu8/TZZ0CfYMIcAjdpIcSjJHnfwIDAQAB";
        private static string notifyUrl = string.Empty;
        private static string appIdDev = "APP_ID_DEV_PLACEHOLDER";
        private static string privateKeyPro = "PRIVATE_KEY_PRO_PLACEHOLDER";
        private static string publicKeyPro = "MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDfngDxejjGF7x68Ek5ftuFMAqp2ziaz9kpl3s/YzIAc1BQjqnomq7PtnJ3BGXk9S3QJMsMV25RMV0Iiq+JuXWaa7gglWFTJefQo1YbLBs1qGvoZ5B+HIhwePk8M4sw7gf1iwcRKD2dP2J4bTrI8bkC66YEiZduQ0E/SXfVCzxqbwIDAQAB";
        private static string appIdPro = "APP_ID_PRO_PLACEHOLDER";
        private static int waresId = 1;

        public static bool isNet = false;
 
        /// <summary>
        /// One signature serves every tracking callback. The argument is null for calls that carry
        /// no data (session start and end, tutorial start and end, pause, level complete, country
        /// code request), so every handler must accept a null argument.
        /// </summary>
        public delegate void ResponseTrackingHandler(TrackingResult r);
        /// <summary>
        /// Initialising with delegate { } means the field is not null from the start, so the raise
        /// methods can call it directly even with no subscriber. Removing the last subscriber
        /// through the event leaves this empty delegate in place. Assigning null straight to the
        /// public field would make the next raise throw a NullReferenceException.
        /// </summary>
        public static ResponseTrackingHandler OnInitInvok = delegate { };
        /// <summary>
        /// The accessors only forward to the public field, so handlers added through the event and
        /// handlers combined into the field share one invocation list.
        /// </summary>
        public static event ResponseTrackingHandler OnInit {
            add { OnInitInvok += value; }
            remove { OnInitInvok -= value; }
        }
        public static ResponseTrackingHandler OnStartSessionInvok = delegate { };
        public static event ResponseTrackingHandler OnStartSession {
			add { OnStartSessionInvok += value; }
			remove { OnStartSessionInvok -= value; }
        }
        public static ResponseTrackingHandler OnEndSessionInvok = delegate { };
        public static event ResponseTrackingHandler OnEndSession {
            add { OnEndSessionInvok += value; }
            remove { OnEndSessionInvok -= value; }
        }
        public static ResponseTrackingHandler OnLoginInvok = delegate { };
        public static event ResponseTrackingHandler OnLogin {
            add { OnLoginInvok += value; }
            remove { OnLoginInvok -= value; }
        }
        public static ResponseTrackingHandler OnRegistrationInvok = delegate { };
        public static event ResponseTrackingHandler OnRegistration {
            add { OnRegistrationInvok += value; }
            remove { OnRegistrationInvok -= value; }
        }
        public static ResponseTrackingHandler OnStartTutorialCompleteInvok = delegate { };
        public static event ResponseTrackingHandler OnStartTutorialComplete {
            add { OnStartTutorialCompleteInvok += value; }
            remove { OnStartTutorialCompleteInvok -= value; }
        }
        public static ResponseTrackingHandler OnEndTutorialCompleteInvok = delegate { };
        public static event ResponseTrackingHandler OnEndTutorialComplete {
            add { OnEndTutorialCompleteInvok += value; }
            remove { OnEndTutorialCompleteInvok -= value; }
        }
        public static ResponseTrackingHandler OnTrackEnterScreenInvok = delegate { };
        public static event ResponseTrackingHandler OnTrackEnterScreen {
            add { OnTrackEnterScreenInvok += value; }
            remove { OnTrackEnterScreenInvok -= value; }
        }
        public static ResponseTrackingHandler OnPauseGameInvok = delegate { };
        public static event ResponseTrackingHandler OnPauseGame {
            add { OnPauseGameInvok += value; }
            remove { OnPauseGameInvok -= value; }
        }
        public static ResponseTrackingHandler OnLevelStartInvok = delegate { };
        public static event ResponseTrackingHandler OnLevelStart {
            add { OnLevelStartInvok += value; }
            remove { OnLevelStartInvok -= value; }
        }
        public static ResponseTrackingHandler OnLevelCompleteInvok = delegate { };
        public static event ResponseTrackingHandler OnLevelComplete {
            add { OnLevelCompleteInvok += value; }
            remove { OnLevelCompleteInvok -= value; }
        }
        public static ResponseTrackingHandler OnAchievementCompleteInvok = delegate { };
        public static event ResponseTrackingHandler OnAchievementComplete {
            add { OnAchievementCompleteInvok += value; }
            remove { OnAchievementCompleteInvok -= value; }
        }
        public static ResponseTrackingHandler OnpurchaseInvok = delegate { };
        public static event ResponseTrackingHandler Onpurchase {
            add { OnpurchaseInvok += value; }
            remove { OnpurchaseInvok -= value; }
        }
        public static ResponseTrackingHandler OnGetlWebViewClientInvok = delegate { };
        public static event ResponseTrackingHandler OnGetlWebViewClient {
            add { OnGetlWebViewClientInvok += value; }
            remove { OnGetlWebViewClientInvok -= value; }
        }
        /// <summary>
        /// This delegate has no event accessor, so handlers can only be attached by combining them
        /// into the field itself.
        /// </summary>
        public static ResponseTrackingHandler OnCloseWebViewClientInvok = delegate { };
        public static ResponseTrackingHandler OnCallIpayInterationInvok = delegate { };
        public static event ResponseTrackingHandler OnCallIpayInteration {
            add { OnCallIpayInterationInvok += value; }
            remove { OnCallIpayInterationInvok -= value; }
        }
        /// <summary>
        /// OnCountryCode handlers write this value and getCurrentCountryCode reads it back. It
        /// stays an empty string until a handler sets it.
        /// </summary>
        public static string CountryCode = string.Empty;
        public static ResponseTrackingHandler OnCountryCodeInvok = delegate { };
        public static event ResponseTrackingHandler OnCountryCode {
            add { OnCountryCodeInvok += value; }
            remove { OnCountryCodeInvok -= value; }
        }
        public static int FlagPayment;
        public static ResponseTrackingHandler OnFlagPaymentInvok = delegate { };
        public static event ResponseTrackingHandler OnFlagPayment {
            add { OnFlagPaymentInvok += value; }
            remove { OnFlagPaymentInvok -= value; }
        }
        public static ResponseTrackingHandler OnNetWorkInvok = delegate { };
        public static event ResponseTrackingHandler OnNetWork {
            add { OnNetWorkInvok += value; }
            remove { OnNetWorkInvok -= value; }
        }

        /// <summary>
        /// Fills everything but the currency from MelveLor.Instance, so that instance must exist
        /// before this call.
        /// </summary>
        public static void startFenroRiaUnityBridgeWithTracker(string currency) {
            // The values map by position: AppId_Android becomes trackingAppGuid and VersionAndroid
            // becomes version in the overload below.
            startFenroRiaUnityBridgeWithTracker(MelveLor.Instance.Game_ID, MelveLor.Instance.App_Name, MelveLor.Instance.AppId_Android,
                MelveLor.Instance.App_ID, currency, MelveLor.Instance.VersionAndroid);
        }

        public static void startFenroRiaUnityBridgeWithTracker(string gameID, string appName, string trackingAppGuid,
            string appID, string currency, string version) {
            // Only these six fields are set on the result before the OnInit handlers receive it.
            TrackingResult responseRegister = new TrackingResult();
            responseRegister.Game_ID = gameID;
            responseRegister.App_Name = appName;
            responseRegister.AppId_Android = trackingAppGuid;
            responseRegister.App_ID = appID;
            responseRegister.currency = currency;
            responseRegister.versionAndroid = version;
            // Delegate invocation is synchronous and in subscription order. If one handler throws,
            // the later handlers do not run and the exception reaches the caller of this method.
            // The same holds for every raise in this class.
            OnInitInvok(responseRegister);
        }

        public static void startSessionTracking() {
            // A session start carries no payload, so handlers receive null here.
            OnStartSessionInvok(null);
        }
            
        public static void endSessionTracking() {
            OnEndSessionInvok(null);
        }

        /// <summary>
        /// The username is passed through unchecked, so a null or empty name reaches the handlers
        /// as given.
        /// </summary>
        public static void loginTracking(string username) {
            TrackingResult response = new TrackingResult();
            response.userName = username;
            OnLoginInvok(response);
        }

        /// <summary>
        /// Both values are forwarded unchecked. This countryCode goes only into the payload and
        /// does not update the static CountryCode field.
        /// </summary>
        public static void registrationTracking(string username, string countryCode) {
            TrackingResult response = new TrackingResult();
            response.userName = username;
            response.countryCode = countryCode;
            OnRegistrationInvok(response);
        }

        public static void startTutorialCompleteTracking() {
            OnStartTutorialCompleteInvok(null);
        }

        public static void endTutorialCompleteTracking() {
            OnEndTutorialCompleteInvok(null);
        }

        /// <summary>
        /// Only screenName is set, and it is not checked for null or empty.
        /// </summary>
        public static void trackEnterScreen(string screenName) {
            TrackingResult response = new TrackingResult();
            response.screenName = screenName;
            OnTrackEnterScreenInvok(response);
        }

        public static void pauseGameTracking() {
            OnPauseGameInvok(null);
        }

        /// <summary>
        /// The level number is not range checked, so zero or negative values pass through
        /// unchanged.
        /// </summary>
        public static void levelStartTracking(string levelName, int levelNumber) {
            TrackingResult response = new TrackingResult();
            response.levelName = levelName;
            response.levelNumber = levelNumber;
            OnLevelStartInvok(response);
        }

        /// <summary>
        /// Sends null, so nothing in this payload identifies which level started through
        /// levelStartTracking has finished.
        /// </summary>
        public static void levelCompleteTracking() {
            OnLevelCompleteInvok(null);
        }

        /// <summary>
        /// The reward is carried as a string, exactly as the caller formats it.
        /// </summary>
        public static void achievementCompleteTracking(string achievementName, string achievementReward) {
            TrackingResult response = new TrackingResult();
            response.achievementName = achievementName;
            response.achievementReward = achievementReward;
            OnAchievementCompleteInvok(response);
        }

        /// <summary>
        /// Values reach the handlers unchanged. fenroria_token_value and quantity are not checked
        /// for sign or range, and is_free does not alter them.
        /// </summary>
        public static void purchaseTracking(string transaction_id,
                                            string exchange_option_type,
                                            string exchange_option_identifier,
                                            double fenroria_token_value,
                                            int quantity,
                                            bool is_free,
                                            string segregation) {
            // Each argument is copied one to one into the field of the same name. For example,
            // purchaseTracking("t1", "item", "gem", 12.5, 3, false, "s") yields quantity 3 and
            // fenroria_token_value 12.5.
            TrackingResult response = new TrackingResult();
            response.transaction_id = transaction_id;
            response.exchange_option_type = exchange_option_type;
            response.exchange_option_identifier = exchange_option_identifier;
            response.fenroria_token_value = fenroria_token_value;
            response.quantity = quantity;
            response.is_free = is_free;
            response.segregation = segregation;
            OnpurchaseInvok(response);
        }

        /// <summary>
        /// Works only if some OnCountryCode handler assigns CountryCode synchronously during the
        /// invocation. With no such handler, the method returns whatever was stored before, which
        /// is an empty string on first use.
        /// </summary>
        public static string getCurrentCountryCode(){
            string temp = string.Empty;
            // A handler that sets CountryCode only later, for example from an asynchronous
            // callback, leaves this call returning the previous value.
            OnCountryCodeInvok(null);
            temp = CountryCode;
            return temp;
        }
	}
}
