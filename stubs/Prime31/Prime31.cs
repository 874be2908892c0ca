// Stand-in for Prime31's Android plugins (Etcetera, Google Cloud Messaging, Utils, the Facebook plugin): no device
// here, so immersive mode and local notifications are only logged, push registration fails (no device token) and
// Facebook, a sign-in service, refuses every login.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class EtceteraAndroid
	{
		public static void enableImmersiveMode(bool shouldEnable) { Debug.Log("EtceteraAndroid.enableImmersiveMode " + shouldEnable); }

		public static void scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, string smallIcon, string largeIcon, int requestCode)
		{
			Debug.Log("EtceteraAndroid.scheduleNotification " + requestCode + " in " + secondsFromNow + " s: " + title + " - " + subtitle);
		}

		public static void cancelNotification(int requestCode) { Debug.Log("EtceteraAndroid.cancelNotification " + requestCode); }
	}

	public class GoogleCloudMessagingManager
	{
		public static event Action<Dictionary<string, object>> notificationReceivedEvent;
		public static event Action<string> registrationSucceededEvent;
		public static event Action<string> registrationFailedEvent;
		public static event Action unregistrationSucceededEvent;
		public static event Action<string> unregistrationFailedEvent;

		internal static void raiseRegistrationFailed(string error)
		{
			if (registrationFailedEvent != null)
				registrationFailedEvent(error);
		}
	}

	public class GoogleCloudMessaging
	{
		/// <summary>There is no device to give a token: registration fails.</summary>
		public static void register(string gcmSenderId) { GoogleCloudMessagingManager.raiseRegistrationFailed("SERVICE_NOT_AVAILABLE"); }
	}

	public class Utils
	{
		public static void logObject(object obj)
		{
			var dictionary = obj as IDictionary;
			if (dictionary == null)
			{
				Debug.Log(obj);
				return;
			}
			foreach (DictionaryEntry entry in dictionary)
				Debug.Log(entry.Key + ": " + entry.Value);
		}
	}

	public class FacebookMeResult
	{
		public string id;
		public string name;
	}

	public class P31Error
	{
		public string message;
	}

	public class FacebookManager
	{
		public static event Action sessionOpenedEvent;
		public static event Action<P31Error> loginFailedEvent;

		internal static void raiseLoginFailed(string message)
		{
			if (loginFailedEvent != null)
				loginFailedEvent(new P31Error { message = message });
		}
	}

	/// <summary>The sign-in service refuses: no session is ever opened.</summary>
	public class FacebookAndroid
	{
		public static void init() { }
		public static bool isSessionValid() { return false; }
		public static void loginWithReadPermissions(string[] permissions) { FacebookManager.raiseLoginFailed("sign-in refused"); }
		public static void logout() { }
	}

	/// <summary>The Graph API calls: without a session each answers with an error.</summary>
	public class Facebook
	{
		public static readonly Facebook instance = new Facebook();
		public void getMe(Action<string, FacebookMeResult> completionHandler) { completionHandler("no open session", null); }
		public void postImage(byte[] image, string message, Action<string, object> completionHandler) { completionHandler("no open session", null); }
	}
}
