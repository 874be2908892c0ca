/*
 * Forwards analytics events from BrarolinAndroidPlugin to a Java class through static
 * AndroidJavaClass calls. The private constructor subscribes one lambda per event, each passing
 * fields of the event's argument to the matching Java method. Subscriptions are made only once, in
 * the constructor, so events raised before the first gI call are not forwarded. OnCountryCode runs
 * the other way, writing the Java result back into BrarolinAndroidPlugin.CountryCode.
 */
using MelveLor;
using UnityEngine;

/// <summary>
/// Joins the SDK's Android analytics calls to the FenroRia Android library. Made once by gI before the
/// SDK is used, it subscribes to BrarolinAndroidPlugin's events and passes each on to the Java bridge.
/// </summary>
public class FenroriaAndroidHandler
{
	/// <summary>
	/// Holding the one instance keeps the subscriptions from being made twice.
	/// </summary>
	private static FenroriaAndroidHandler instance;

	/// <summary>
	/// Created along with the instance; every handler below captures this same object.
	/// </summary>
	private AndroidJavaClass bridge = new AndroidJavaClass("com.fenroria.unitybridge.FenroRiaBridge");

	public static FenroriaAndroidHandler gI()
	{
		// The first call builds the instance and subscribes; later calls return it unchanged.
		if (instance == null)
		{
			instance = new FenroriaAndroidHandler();
		}
		return instance;
	}

	private FenroriaAndroidHandler()
	{
		BrarolinAndroidPlugin.OnInit += r => bridge.CallStatic("initFenroRiaBridge", r.Game_ID, r.App_Name, r.AppId_Android, r.App_ID, r.currency, r.versionAndroid);
		BrarolinAndroidPlugin.OnStartSession += r => bridge.CallStatic("trackSessionStarts");
		BrarolinAndroidPlugin.OnEndSession += r => bridge.CallStatic("trackSessionEnds");
		BrarolinAndroidPlugin.OnLogin += r => bridge.CallStatic("trackLogin", r.userName);
		BrarolinAndroidPlugin.OnRegistration += r => bridge.CallStatic("trackRegistrationCompletes", r.userName, r.countryCode);
		BrarolinAndroidPlugin.OnStartTutorialComplete += r => bridge.CallStatic("trackTutorialStarts");
		BrarolinAndroidPlugin.OnEndTutorialComplete += r => bridge.CallStatic("trackTutorialCompletes");
		BrarolinAndroidPlugin.OnTrackEnterScreen += r => bridge.CallStatic("trackEnterScreen", r.screenName);
		BrarolinAndroidPlugin.OnPauseGame += r => bridge.CallStatic("trackPauseGame");
		BrarolinAndroidPlugin.OnLevelStart += r => bridge.CallStatic("trackLevelStarts", r.levelName, r.levelNumber);
		BrarolinAndroidPlugin.OnLevelComplete += r => bridge.CallStatic("trackLevelCompletes");
		BrarolinAndroidPlugin.OnAchievementComplete += r => bridge.CallStatic("trackAchievementCompletes", r.achievementName, r.achievementReward);
		BrarolinAndroidPlugin.Onpurchase += r => bridge.CallStatic("purchaseTracking", r.transaction_id, r.exchange_option_type, r.exchange_option_identifier, r.segregation, r.fenroria_token_value, r.quantity, r.is_free);
		// The only handler that reads a value back: CallStatic<string> returns the code, which is
		// stored on the plugin.
		BrarolinAndroidPlugin.OnCountryCode += r => BrarolinAndroidPlugin.CountryCode = bridge.CallStatic<string>("getCurrentCountryCode");
	}
}
