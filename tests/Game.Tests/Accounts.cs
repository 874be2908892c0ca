using System;
using UnityEngine;
using Xunit;

/// <summary>Accounts for tests, made through the game's own services against the server stand-in.</summary>
public static class Accounts
{
	/// <summary>Signs up a new guest player (starter unit 1) through UserDataService.Signup and pulls its user data:
	/// afterwards PersistentDataController's User is that player. Returns its MongoId. Outside a scene it first
	/// puts the scenes' CameraAnchor in place (the request's load spinner hangs from it).</summary>
	public static string SignUpNewPlayer()
	{
		if (UnityEngine.Object.FindObjectOfType<CameraAnchor>() == null)
			EngineHost.CreateSceneObject<CameraAnchor>("CameraAnchor");
		var data = SolvaraMonoSingleton<PersistentDataController>.Instance;
		EngineHost.RunUntil(() => data.IsInitialised, 10);
		bool? signedUp = null;
		UserDataService.OnWebCallCompleteDelegate done = (success, msg) => signedUp = success;
		SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete += done;
		SolvaraMonoSingleton<UserDataService>.Instance.Signup("p" + Guid.NewGuid().ToString("N").Substring(0, 10), 1);
		EngineHost.RunUntil(() => signedUp != null, 300);
		SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete -= done;
		Assert.True(signedUp == true, "sign-up failed");

		bool pulled = false;
		SolvaraMonoSingleton<UserDataService>.Instance.PullDataFromServer(() => pulled = true);
		EngineHost.RunUntil(() => pulled, 300);
		Assert.True(pulled, "user pull failed");
		return data.User.MongoId;
	}
}
