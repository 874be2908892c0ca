/*
 * Static bindings to native tracking functions for game sessions, logins, registrations,
 * tutorials, screens, levels, achievements and purchases. Every call passes plain strings, numbers
 * and flags to the native side, and one call returns a country code string.
 */
using System.Runtime.InteropServices;

namespace MelveLor
{
	public class HookPlugin
	{
		/// <summary>
		/// In Unity, "__Internal" resolves these functions from natively linked code, as on iOS,
		/// rather than from a separate library. This call takes the game and tracking identifiers,
		/// the currency, a debug flag and a version string.
		/// </summary>
		[DllImport("__Internal")]
		public static extern void initFenroRiaHookBridge(string game_id, string track_guid, string track_id,string track_name, string currency, bool is_debug, string version);
		[DllImport("__Internal")]
		public static extern void trackLogin (string username);
		[DllImport("__Internal")]
		public static extern void trackRegistrationCompletes(string username, string country_code);
		[DllImport("__Internal")]
		public static extern void trackSessionStarts ();
		[DllImport("__Internal")]
		public static extern void trackTutorialStarts();
		[DllImport("__Internal")]
		public static extern void trackTutorialCompletes ();
		[DllImport("__Internal")]
		public static extern void trackEnterScreen(string screen_name);
		[DllImport("__Internal")]
		public static extern void trackPauseGame ();
		[DllImport("__Internal")]
		public static extern void trackLevelStarts (string level_name, int level_number);
		[DllImport("__Internal")]
		public static extern void trackLevelCompletes ();
		[DllImport("__Internal")]
		public static extern void trackAchievementCompletes (string achievement_name, string achievement_reward);
		[DllImport("__Internal")]
		public static extern void trackSessionEnds ();
		/// <summary>
		/// Parameter names match the purchase properties of TrackingResult, which can supply these
		/// values. The token value is a double and the quantity is an int.
		/// </summary>
		[DllImport("__Internal")]
		public static extern void purchaseTracking (string transaction_id,string exchange_option_type, string exchange_option_identifier, string segregation, double fenroria_token_value, int quantity, bool is_free);
		/// <summary>
		/// The native string return is marshaled into a managed string.
		/// </summary>
		[DllImport("__Internal")]
		public static extern string getCurrentCountryCode ();
	}
}
