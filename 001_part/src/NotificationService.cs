/*
 * A persistent singleton that registers the device for push notifications through Google Cloud
 * Messaging. It does this only in the RestOfWorld region, and only once persistent data and the
 * server clock are ready. On success it marks registration complete, then waits for user data. If
 * the new token differs from the stored one, it sends both to the server and logs a device-type
 * analytics event either way. The request carries encrypted JSON under a fresh IV. The local token
 * is saved only after a readable server reply.
 */
using System.Collections;
using System.Collections.Generic;

using Newtonsoft.Json;

using Prime31;

using UnityEngine;
using UnityEngine.Analytics;

public class NotificationService : SolvaraMonoSingleton<NotificationService> {

    /// <summary>
    /// Set only by a successful registration and never reset, even on unregistration.
    /// </summary>
    private bool _isRegistrationComplete;

    public NotificationService() {
    }

    public bool IsRegistrationComplete
    { get {
        return _isRegistrationComplete;
    }}

    protected override void Awake() {
        base.Awake();
        // Keeps this object and its event subscriptions alive across scene loads.
        DontDestroyOnLoad(this);
    }

	private IEnumerator Start () {
		// Polls once per frame until both prerequisites are ready.
		while (!PersistentDataController.Instance.IsInitialised) {
			yield return null;
		}
		while (!GeneralService.Instance.IsServerClockLoaded) {
			yield return null;
		}

	    // Outside this region no handlers are attached and no registration happens.
	    if (GameGlobals.Region == ReleaseRegion.RestOfWorld) {
	        GoogleCloudMessagingManager.notificationReceivedEvent += notificationReceivedEvent;
	        GoogleCloudMessagingManager.registrationSucceededEvent += registrationSucceededEvent;
	        GoogleCloudMessagingManager.unregistrationFailedEvent += unregistrationFailedEvent;
	        GoogleCloudMessagingManager.registrationFailedEvent += registrationFailedEvent;
	        GoogleCloudMessagingManager.unregistrationSucceededEvent += unregistrationSucceededEvent;
	        GoogleCloudMessaging.register(GameGlobals.AndroidProjectNumber);
	    }
	}
	
	void notificationReceivedEvent( Dictionary<string,object> dict )
	{
        Debug.Log("notificationReceivedEvent");
		Utils.logObject( dict );
	}
	
	void registrationSucceededEvent( string registrationId )
	{
        Debug.Log("registrationSucceededEvent: " + registrationId);
	    _isRegistrationComplete = true;

        // Device type is fixed to Android because only this registration path leads here.
        StartCoroutine(CheckDeviceTokenAndUpdate(registrationId, DeviceTypeEnum.Android));
    }
	
	void unregistrationFailedEvent( string error )
	{
        Debug.Log("unregistrationFailedEvent: " + error);
    }

	void registrationFailedEvent( string error )
	{
        Debug.Log("registrationFailedEvent: " + error);
    }
	
	void unregistrationSucceededEvent()
	{
        Debug.Log("UnregistrationSucceededEvent");
	}

    private IEnumerator CheckDeviceTokenAndUpdate(string deviceToken, DeviceTypeEnum deviceType) {
        // The comparison and server payload read user data, so they must wait for it.
        while (!UserDataService.Instance.IsUserDataPulled) {
            yield return null;
        }
        // A null stored token differs from any real token, so the first registration is always
        // sent.
        if (string.Compare(PersistentDataController.Instance.UserPref.DeviceToken, deviceToken) != 0) { //If the tokens are different
            updateServerNotification(deviceToken, PersistentDataController.Instance.UserPref.DeviceToken, deviceType);
        }

        Analytics.CustomEvent("Device Type", new Dictionary<string, object> {
            { "Device", "Android" }
        });
    }

    private void updateServerNotification(string deviceToken, string oldDeviceToken, DeviceTypeEnum deviceType) {
	    // The stored token stays unchanged, so a later registration compares and sends again.
	    if (PersistentDataController.Instance.User.MongoId == null) { // Occurs when no user is there to update the token
            return;
        }

        WWWForm form = new WWWForm();
        form.AddField("build", GameGlobals.Build.ToString());
        // The same IV encrypts the request and decrypts the reply, so the callback captures it.
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        form.AddField("iv", iv);

        string dataString = JsonConvert.SerializeObject(new Dictionary<string, string> {
            { "user", PersistentDataController.Instance.User.MongoId },
            { "deviceToken", deviceToken },
            { "oldDeviceToken", oldDeviceToken },
            { "deviceType",  ((int)deviceType).ToString() }
        });

        form.AddField("data", SolvaraAES.Instance.Encrypt(dataString, iv));
        var url = GameGlobals.WebServerAddr + "/notificationRegistration.php";
        WWWUtility.RepeatIfUnsucessfulJob(url, form, (www) => {
            if (www.error != null) {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                // Only transport errors return false; every other outcome returns true.
                return false;
            }
            if (www.text.StartsWith("error:")) {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                // The local token is left as before.
                return true; // Retrying to register notifications is not required
            }
            if (Debug.isDebugBuild) {
                Debug.Log("notificationRegistration.php: " + www.text);
            }
            string response = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild) {
                Debug.Log("notificationRegistration.php: " + response);
            }
            // Saved only after a reply, so a skipped update is retried on the next registration.
            PersistentDataController.Instance.UserPref.DeviceToken = deviceToken;
            return true;
        });
    }
}
