/*
 * Loads a configuration object from a binary Unity resource and forwards gameplay analytics events
 * to native plugins. GTGameID.LoadSetting reads a TextAsset from Resources, rebuilds a GTGameID
 * from its bytes with BinaryFormatter, and falls back to an empty instance when the asset is
 * missing or empty. BraroLinAnalytics is a set of static wrappers. Each one reads
 * MelveLor.Instance.TYPE_DEVICE at call time and calls the matching method on HookPlugin or
 * BrarolinAndroidPlugin. The only state this code writes is MelveLor.isInitSecretStartTracker, set
 * by StartFenroRiaTracker. None of the other wrappers read that flag, so they do not enforce any
 * call order.
 */
using UnityEngine;
using System.IO;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace MelveLor
{
	/// <summary>
	/// BinaryFormatter needs this attribute to rebuild the type from the resource bytes in
	/// LoadSetting.
	/// </summary>
	[Serializable]
	public class GTGameID
	{
		/// <summary>
		/// BinaryFormatter matches stored data to these fields by name and type. Renaming or
		/// retyping a field can make bytes written with the earlier layout fail to deserialize.
		/// </summary>
		[SerializeField]
		public string GameID;
		[SerializeField]
		public string clientKey;
		[SerializeField]
		public string secretKey;
		[SerializeField]
		public string return_url;
		[SerializeField]
		public string cancel_url;
		[SerializeField]
		public string private_info;
		/// <summary>
		/// LoadSetting returns an instance made by this constructor when the asset is missing or
		/// empty, so callers then see every string field as null.
		/// </summary>
		public GTGameID ()
		{
		}

		/// <summary>
		/// Has three kinds of result: a default instance when the asset is absent, empty or raises
		/// FileNotFoundException; the deserialized object on success; and null when the bytes fail
		/// with a SerializationException.
		/// </summary>
		public static GTGameID LoadSetting ()
		{
			GTGameID game_id = null;
			// The path is relative to a Resources folder and has no file extension. The as-cast
			// also gives null when an asset exists at that path but is not a TextAsset, and that
			// case takes the same default-instance return.
			TextAsset config_data = Resources.Load ("BraroLin/MelveLorSetting") as TextAsset;
			if (config_data == null) {
				return new GTGameID ();
			}
			try {
				// An asset with zero bytes returns an empty instance here, so the formatter never
				// reads an empty stream.
				if (config_data.bytes.Length == 0) {
					return new GTGameID ();
				}
				// The stream only wraps the asset's byte array in memory. The inner finally closes
				// it whether deserialization succeeds or fails.
				Stream data = new MemoryStream (config_data.bytes);
				try {
					BinaryFormatter bf = new BinaryFormatter ();
					// If the stored root object is not a GTGameID, this cast throws
					// InvalidCastException. Neither handler below catches that exception, so it
					// propagates out of LoadSetting.
					game_id = (GTGameID)bf.Deserialize (data);
				} catch (SerializationException serial_ex) {
					// game_id is still null here, so this path returns null rather than a default
					// instance, and callers must check for null.
					Out.LogError (serial_ex.Message);
				} finally {
					data.Close ();
				}
			} catch (FileNotFoundException e) {
				// Only a FileNotFoundException raised inside the outer block is turned into a
				// default instance. Other exception types pass through to the caller.
				Out.Log ("Load Brarolin Setting: " + e.Message);
				game_id = new GTGameID ();
			}
			return game_id;
		}
	}

    /// <summary>
    /// Forwards analytics events to the native plugin chosen by MelveLor.Instance.TYPE_DEVICE: 1
    /// selects HookPlugin, 0 selects BrarolinAndroidPlugin. Any other value makes every call a
    /// silent no-op apart from the first log line. Plugin exceptions are caught and logged, so a
    /// tracking failure never reaches game code.
    /// </summary>
    public class BraroLinAnalytics
    {
        /// <summary>
        /// Start fenroria tracker.
        /// </summary>
        /// <param name="currency">Currency: Ex: USD, GPT, EUR ...</param>
        public static void StartFenroRiaTracker(string currency)
        {
            // The log line is written before the device check, so it appears even when TYPE_DEVICE
            // matches neither branch and nothing else happens.
            Out.Log("StartFenroRiaTracker - currency: " + currency);
            // The iOS bridge takes the full app identity from MelveLor.Instance, while the Android
            // bridge takes only the currency, so those instance fields must be populated before
            // calling this on iOS.
            if (MelveLor.Instance.TYPE_DEVICE == 1)
            {
                try 
                {
                    // The constant true is passed as the sixth argument on every call. The
                    // currency parameter is the only caller-supplied value in this call.
                    HookPlugin.initFenroRiaHookBridge(MelveLor.Instance.Game_ID, MelveLor.Instance.AppId_iOS, MelveLor.Instance.App_ID, MelveLor.Instance.App_Name, currency, true, MelveLor.Instance.VersionIOS);
                }
                catch (Exception) 
                {
                    // Inside this branch TYPE_DEVICE is 1, so the ternary always yields "IOS"; the
                    // matching line in the Android branch always yields "Android". The caught
                    // exception's message is discarded, so only the method name and platform reach
                    // the log.
                    Out.Log("fail - StartFenroRiaTracker: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                    
                }
            }
            else if (MelveLor.Instance.TYPE_DEVICE == 0)
            {
                try 
                {
                    BrarolinAndroidPlugin.startFenroRiaUnityBridgeWithTracker(currency);
                }
                catch (Exception) 
                {
                    Out.Log("fail - StartFenroRiaTracker: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                   
                }                
            }
            // The flag is set after either branch, whether or not the plugin call threw, and also
            // when TYPE_DEVICE matched neither value.
            MelveLor.isInitSecretStartTracker = true;
        }

        /// <summary>
        /// Implement login tracking
        /// </summary>
        /// <param name="username">Username.</param>
        public static void loginTracking(string username)
        {
            Out.Log("loginTracking: " + username);
            // TYPE_DEVICE is read again on every call rather than cached, so changing it on
            // MelveLor.Instance reroutes all later events.
            if (MelveLor.Instance.TYPE_DEVICE == 1)
            {
                try 
                {
                    HookPlugin.trackLogin(username);
                }
                catch (Exception) 
                {
                    Out.Log("fail - loginTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                    
                }
            }
            else if (MelveLor.Instance.TYPE_DEVICE == 0)
            {
                try 
                {
                    BrarolinAndroidPlugin.loginTracking(username);
                }
                catch (Exception) 
                {
                    Out.Log("fail - loginTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                   
                }
            }
        }

        /// <summary>
        /// Implement register tracking.
        /// </summary>
        /// <param name="username">Username.</param>
        /// <param name="countryCode">Country code.</param>
        public static void registrationTracking(string username, string countryCode)
        {
            // Both username and countryCode go to the log as given, before any plugin is called.
            Out.Log("registrationTracking" + username + " - " + countryCode);
            if (MelveLor.Instance.TYPE_DEVICE == 1)
            {
                try 
                {
                    HookPlugin.trackRegistrationCompletes(username, countryCode);
                }
                catch (Exception) 
                {
                    Out.Log("fail - registrationTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                    
                }
            }
            else if (MelveLor.Instance.TYPE_DEVICE == 0)
            {
                try 
                {
                    BrarolinAndroidPlugin.registrationTracking(username, countryCode);
                }
                catch (Exception) 
                {
                    Out.Log("fail - registrationTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                   
                }
            }
        }

        /// <summary>
        /// Start tutorial complete tracking.
        /// </summary>
        public static void startTutorialCompleteTracking()
        {
            Out.Log("startTutorialCompleteTracking");
            if (MelveLor.Instance.TYPE_DEVICE == 1)
            {
                try 
                {
                    // The iOS method called here is trackTutorialStarts, while the Android side
                    // uses startTutorialCompleteTracking. Each platform's plugin decides how this
                    // call relates to endTutorialCompleteTracking, since this class keeps no
                    // tutorial state.
                    HookPlugin.trackTutorialStarts();
                }
                catch (Exception) 
                {
                    Out.Log("fail - startTutorialCompleteTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                    
                }
            }
            else if (MelveLor.Instance.TYPE_DEVICE == 0)
            {
                try 
                {
                    BrarolinAndroidPlugin.startTutorialCompleteTracking();
                }
                catch (Exception) 
                {
                    Out.Log("fail - startTutorialCompleteTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                   
                }
            }
        }

        /// <summary>
        /// End tutorial complete tracking.
        /// </summary>
        public static void endTutorialCompleteTracking()
        {
            Out.Log("endTutorialCompleteTracking");
            if (MelveLor.Instance.TYPE_DEVICE == 1)
            {
                try 
                {
                    HookPlugin.trackTutorialCompletes();
                }
                catch (Exception) 
                {
                    Out.Log("fail - endTutorialCompleteTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                    
                }
            }
            else if (MelveLor.Instance.TYPE_DEVICE == 0)
            {
                try 
                {
                    BrarolinAndroidPlugin.endTutorialCompleteTracking();
                }
                catch (Exception) 
                {
                    Out.Log("fail - endTutorialCompleteTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                   
                }
            }
        }

        /// <summary>
        /// Reports a pause event with no arguments. It follows the same platform switch and
        /// exception handling as the other wrappers.
        /// </summary>
        public static void pauseGameTracking()
        {
            Out.Log("pauseGameTracking");
            if (MelveLor.Instance.TYPE_DEVICE == 1)
            {
                try 
                {
                    HookPlugin.trackPauseGame();
                }
                catch (Exception) 
                {
                    Out.Log("fail - pauseGameTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                    
                }
            }
            else if (MelveLor.Instance.TYPE_DEVICE == 0)
            {
                try 
                {
                    BrarolinAndroidPlugin.pauseGameTracking();
                }
                catch (Exception) 
                {
                    Out.Log("fail - pauseGameTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                   
                }
            }
        }

        public static void levelStartTracking(string levelName, int levelNumber)
        {
            // Only the method name is logged; levelName and levelNumber reach the plugin unchanged
            // but do not appear in the log.
            Out.Log("levelStartTracking");
            if (MelveLor.Instance.TYPE_DEVICE == 1)
            {
                try
                {
                    HookPlugin.trackLevelStarts(levelName, levelNumber);
                }
                catch (Exception)
                {
                    Out.Log("fail - levelStartTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));
                }
            }
            else if (MelveLor.Instance.TYPE_DEVICE == 0)
            {
                try
                {
                    BrarolinAndroidPlugin.levelStartTracking(levelName, levelNumber);
                }
                catch (Exception)
                {
                    Out.Log("fail - levelStartTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));
                }
            }
        }

        /// <summary>
        /// No level name or number is passed, so this call does not tell the plugin which level was
        /// completed.
        /// </summary>
        public static void levelCompleteTracking()
        {
            Out.Log("levelCompleteTracking");
            if (MelveLor.Instance.TYPE_DEVICE == 1)
            {
                try 
                {
                    HookPlugin.trackLevelCompletes();
                }
                catch (Exception) 
                {
                    Out.Log("fail - levelCompleteTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                    
                }
            }
            else if (MelveLor.Instance.TYPE_DEVICE == 0)
            {
                try 
                {
                    BrarolinAndroidPlugin.levelCompleteTracking();
                }
                catch (Exception) 
                {
                    Out.Log("fail - levelCompleteTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                   
                }
            }
        }

        /// <summary>
        /// Achievements tracking.
        /// </summary>
        /// <param name="achievementName">Achievement name.</param>
        /// <param name="achievementReward">Achievement reward.</param>
        public static void achievementCompleteTracking(string achievementName, string achievementReward)
        {
            // The achievement name and reward are both strings and are not logged, only forwarded.
            Out.Log("achievementCompleteTracking");
            if (MelveLor.Instance.TYPE_DEVICE == 1)
            {
                try 
                {
                    HookPlugin.trackAchievementCompletes(achievementName, achievementReward);
                }
                catch (Exception) 
                {
                    Out.Log("fail - achievementCompleteTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                    
                }
            }
            else if (MelveLor.Instance.TYPE_DEVICE == 0)
            {
                try 
                {
                    BrarolinAndroidPlugin.achievementCompleteTracking(achievementName, achievementReward);
                }
                catch (Exception) 
                {
                    Out.Log("fail - achievementCompleteTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                   
                }
            }
        }

        /// <summary>
        /// Implement session tracking.
        /// </summary>
        public static void startSessionTracking()
        {
            // Nothing here prevents repeated start calls or an end call without a start; each call
            // is forwarded independently.
            Out.Log("startSessionTracking");
            if (MelveLor.Instance.TYPE_DEVICE == 1)
            {
                try 
                {
                    HookPlugin.trackSessionStarts();
                }
                catch (Exception) 
                {
                    Out.Log("fail - startSessionTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                    
                }
            }
            else if (MelveLor.Instance.TYPE_DEVICE == 0)
            {
                try 
                {
                    BrarolinAndroidPlugin.startSessionTracking();
                }
                catch (Exception) 
                {
                    Out.Log("fail - startSessionTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                   
                }
            }
        }

        public static void endSessionTracking()
        {
            // Ends a session on the selected plugin. It does not check whether
            // startSessionTracking ran first.
            Out.Log("endSessionTracking");
            if (MelveLor.Instance.TYPE_DEVICE == 1)
            {
                try 
                {
                    HookPlugin.trackSessionEnds();
                }
                catch (Exception) 
                {
                    Out.Log("fail - endSessionTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                    
                }
            }
            else if (MelveLor.Instance.TYPE_DEVICE == 0)
            {
                try 
                {
                    BrarolinAndroidPlugin.endSessionTracking();
                }
                catch (Exception) 
                {
                    Out.Log("fail - endSessionTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                   
                }
            }
        }

        /// <summary>
        /// fenroria_token_value and quantity are passed through unchanged; no validation or
        /// conversion happens on this side.
        /// </summary>
        public static void purchaseTracking(string transaction_id, string exchange_option_type, string exchange_option_identifier, double fenroria_token_value, int quantity, bool is_free, string segregation)
        {
            // On both platforms the same values are sent, but in a different argument order, shown
            // in the two calls below.
            Out.Log("purchaseTracking");
            if (MelveLor.Instance.TYPE_DEVICE == 1)
            {
                try 
                {
                    // The iOS bridge takes segregation as its fourth argument, before the token
                    // value, quantity and is_free. Keep this order if the signature changes.
                    HookPlugin.purchaseTracking(transaction_id, exchange_option_type, exchange_option_identifier, segregation, fenroria_token_value, quantity, is_free);
                }
                catch (Exception) 
                {
                    Out.Log("fail - purchaseTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                    
                }
            }
            else if (MelveLor.Instance.TYPE_DEVICE == 0)
            {
                try 
                {
                    // The Android bridge takes segregation last, matching the order of this
                    // method's own parameters.
                    BrarolinAndroidPlugin.purchaseTracking(transaction_id, exchange_option_type, exchange_option_identifier, fenroria_token_value, quantity, is_free, segregation);
                }
                catch (Exception) 
                {
                    Out.Log("fail - purchaseTracking: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                   
                }
            }
        }

        public static void trackEnterScreen(string screenName)
        {
            // The screen name is forwarded but not logged.
            Out.Log("trackEnterScreen");
            if (MelveLor.Instance.TYPE_DEVICE == 1)
            {
                try 
                {
                    HookPlugin.trackEnterScreen(screenName);
                }
                catch (Exception) 
                {
                    Out.Log("fail - trackEnterScreen: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                    
                }
            }
            else if (MelveLor.Instance.TYPE_DEVICE == 0)
            {
                try 
                {
                    BrarolinAndroidPlugin.trackEnterScreen(screenName);
                }
                catch (Exception) 
                {
                    Out.Log("fail - trackEnterScreen: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                   
                }
            }
        }
        /// <summary>
        /// Unlike the other wrappers, this one returns a value from the plugin.
        /// </summary>
        public static string getCurrentCountryCode()
        {
            Out.Log("getCurrentCountryCode");
            // The method returns this empty string when TYPE_DEVICE matches neither branch or when
            // the plugin call throws.
            string countryCode = string.Empty;
            if (MelveLor.Instance.TYPE_DEVICE == 1)
            {
                try 
                {
                    // Whatever the plugin returns, including any null, is passed back to the
                    // caller unchanged.
                    countryCode = HookPlugin.getCurrentCountryCode();                    
                }
                catch (Exception) 
                {
                    Out.Log("fail - getCurrentCountryCode: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                    
                }
            }
            else if (MelveLor.Instance.TYPE_DEVICE == 0)
            {
                try 
                {
                    countryCode = BrarolinAndroidPlugin.getCurrentCountryCode();
                }
                catch (Exception) 
                {
                    Out.Log("fail - getCurrentCountryCode: " + ((MelveLor.Instance.TYPE_DEVICE != 1) ? "Android" : "IOS"));                   
                }
            }
            // A caller cannot tell a failed lookup from an unsupported device, since both give
            // string.Empty.
            return countryCode;
        }
    }

}
