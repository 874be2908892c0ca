/*
 * Drives the MelveLor SDK end to end. Each test calls an SDK method and blocks on the matching
 * event through Await, which subscribes, makes the call, then steps engine frames until the
 * handler has stored a result. Accounts come from RegisterAndLogIn, which registers a fresh name
 * and leaves the session logged in, so later calls in the same test act for that user. The state
 * shared between calls is the singleton behind Sdk, whose session carries over from one call to
 * the next. The last test goes through the demo canvas and the SDK's login screen instead, tapping
 * and clicking as a player would.
 */
using System;
using System.IO;
using System.Linq;
using MelveLor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The SDK's jobs through MelveLor, its login screen and the demo canvas, against the account server stand-in.</summary>
public class SdkTests : GameTest
{
	/// <summary>
	/// Every access goes through the same MelveLor.Instance, so session state set by one call is
	/// seen by the next.
	/// </summary>
	static MelveLor.MelveLor Sdk { get { return MelveLor.MelveLor.Instance; } }

	/// <summary>
	/// Builds an 11-character name from "u" and the first ten hex digits of a hyphen-free GUID,
	/// e.g. "u" + "3f09c1a7d2", so repeated runs are very unlikely to hit a taken name.
	/// </summary>
	static string NewName() { return "u" + Guid.NewGuid().ToString("N").Substring(0, 10); }

	/// <summary>Runs frames until the event handed to subscribe fires, and returns its result.</summary>
	static T Await<T>(Action<MelveLor.MelveLor.ResponseResultHandler> subscribe, Action call) where T : class, IResult
	{
		T got = null;
		// The handler casts to T, so the event must report a result of that type; it stays
		// subscribed after this wait returns.
		subscribe(r => got = (T)r);
		// Subscribing before the call means a reply raised during the call itself, or on the first
		// frame, is not missed.
		call();
		// Up to 120 frames; the bool from RunUntil is not used because the NotNull check below
		// ends the test on a timeout.
		EngineHost.RunUntil(() => got != null, 120);
		Assert.NotNull(got);
		return got;
	}

	string RegisterAndLogIn()
	{
		string name = NewName();
		// Only OnRegister is awaited; the tests rely on Register also leaving the new user logged
		// in.
		var registered = Await<Result>(h => Sdk.OnRegister += h, () => Sdk.Register(name, "secret", name + "@mail.test", "Nick", "US", "", Gender.Male, ""));
		Assert.True(registered.Succeeded, registered.Message);
		return name;
	}

	[Fact]
	public void RegisterLogOutAndLogInAgain()
	{
		string name = RegisterAndLogIn();
		Assert.True(Sdk.UserSession.HasLoggedIn);
		Await<Result>(h => Sdk.OnLogOut += h, () => Sdk.LogOut());
		Assert.False(Sdk.UserSession.HasLoggedIn);

		// A wrong password must fail before the right one succeeds, so the password is checked and
		// not only the name.
		Assert.False(Await<Result>(h => Sdk.OnLogin += h, () => Sdk.Login(name, "wrong")).Succeeded);
		Assert.True(Await<Result>(h => Sdk.OnLogin += h, () => Sdk.Login(name, "secret")).Succeeded);
		Assert.Equal(name, Sdk.UserSession.CurrentUser.UserName);
	}

	[Fact]
	public void RegisterRefusesATakenName()
	{
		string name = RegisterAndLogIn();
		// Reusing the name with every other field changed is still refused, so the refusal comes
		// from the name.
		var again = Await<Result>(h => Sdk.OnRegister += h, () => Sdk.Register(name, "other", "", "", "", "", Gender.Female, ""));
		Assert.False(again.Succeeded);
	}

	[Fact]
	public void EditProfileChangesTheSessionUser()
	{
		RegisterAndLogIn();
		var edited = Await<Result>(h => Sdk.OnEditProfile += h, () => Sdk.EditProfile("new@mail.test", "Ally", Gender.Female));
		Assert.True(edited.Succeeded);
		Assert.Equal("Ally", Sdk.UserSession.CurrentUser.NickName);
		Assert.Equal("new@mail.test", Sdk.UserSession.CurrentUser.Email);
	}

	[Fact]
	public void ProgressIsSavedThenGotAndRead()
	{
		RegisterAndLogIn();
		string file = Path.Combine(DataPath, "save.bin");
		File.WriteAllText(file, "file body");
		Assert.True(Await<Result>(h => Sdk.OnSaveProgress += h, () => Sdk.SaveProgressFile(file, "meta1", "level=3")).Succeeded);

		// GetProgress returns the data and meta strings given to SaveProgressFile; ReadProgress
		// then writes the saved file body to the path it is given.
		var got = Await<GetProgressResult>(h => Sdk.OnGetProgress += h, () => Sdk.GetProgress(true));
		Assert.Equal("level=3", got.Data);
		Assert.Equal("meta1", got.Meta);

		string copy = Path.Combine(DataPath, "copy.bin");
		var read = Await<ReadProgressResult>(h => Sdk.OnReadProgress += h, () => Sdk.ReadProgress(copy));
		Assert.True(read.Succeeded);
		Assert.Equal("file body", File.ReadAllText(copy));
	}

	[Fact]
	public void CallsNeedALogin()
	{
		// With no login in this test, the call reports failure rather than data.
		Assert.False(Await<Result>(h => Sdk.OnGetProgress += h, () => Sdk.GetProgress(true)).Succeeded);
	}

	[Fact]
	public void GameStatsAreUpdated()
	{
		RegisterAndLogIn();
		var stats = new GameStats();
		stats.Add(new GameStat { Public = true, Title = "score", Value = "42" });
		Assert.True(Await<Result>(h => Sdk.OnUpdateGameStats += h, () => Sdk.UpdateGameStats(stats)).Succeeded);
	}

	[Fact]
	public void UnfulfilledExchangeIsFulfilledOnce()
	{
		RegisterAndLogIn();
		// A newly registered account must already list an unfulfilled exchange for the rest of the
		// test to run.
		var list = Await<GetUnFullFilledExchangesResult>(h => Sdk.OnGetUnFullFilledExchanges += h, () => Sdk.GetUnFullFilledExchanges(""));
		Assert.NotEmpty(list.Exchanges);
		// TransactionId is turned to text because FullFillExchange takes the id as a string.
		string id = list.Exchanges[0].TransactionId.ToString();

		Assert.True(Await<Result>(h => Sdk.OnFullFillExchange += h, () => Sdk.FullFillExchange(id)).Succeeded);
		// Fulfilling the same id again fails, and the list shrinks by exactly one, e.g. 3 entries
		// before and 2 after.
		Assert.False(Await<Result>(h => Sdk.OnFullFillExchange += h, () => Sdk.FullFillExchange(id)).Succeeded);
		var after = Await<GetUnFullFilledExchangesResult>(h => Sdk.OnGetUnFullFilledExchanges += h, () => Sdk.GetUnFullFilledExchanges(""));
		Assert.Equal(list.Exchanges.Count - 1, after.Exchanges.Count);
	}

	/// <summary>
	/// Presses and releases at the same point with a frame after each, so the canvas handles the
	/// press before it sees the release.
	/// </summary>
	static void Tap(int x, int y)
	{
		CanvasBraroLin.PointerPressed(x, y);
		EngineHost.RunFrames(1);
		CanvasBraroLin.PointerReleased(x, y);
		EngineHost.RunFrames(1);
	}

	[Fact]
	public void DemoCanvasLogsInThroughTheLoginScreenAndSwitchesPanels()
	{
		// Two accounts are made and both logged out again: name is later used on the login screen,
		// other on the account panel.
		string name = RegisterAndLogIn();
		Sdk.LogOut();
		string other = NewName();
		Assert.True(Await<Result>(h => Sdk.OnRegister += h, () => Sdk.Register(other, "secret", other + "@mail.test", "Ally", "US", "", Gender.Female, "")).Succeeded);
		Sdk.LogOut();
		EngineHost.RegisterScene(3, "Canvas", DemoScene.Build);
		UnityEngine.SceneManagement.SceneManager.LoadScene(3);
		// Up to 120 frames for the SDK's app info to arrive, then two more frames before any
		// button is clicked.
		Assert.True(EngineHost.RunUntil(() => Sdk.isGetAppInfo, 120));
		EngineHost.RunFrames(2);

		GameObject tracking = GameObject.Find("Canvas/pnContent/pnTracking");
		Player.Run("click Canvas/pnContent/pnTracking/pnContentWhenPlaygoundNotInitYet/btnPlaygroundInit");
		EngineHost.RunSeconds(1.5f);
		Player.Run("click Canvas/pnContent/pnTracking/pnContentWhenPlaygoundNotInitYet/btnLogin");
		Assert.IsType<LoginBrarolinScr>(CanvasBraroLin.currentScreen);

		bool answered = false;
		Sdk.OnLogin += r => answered = true;
		LoginBrarolinScr.gI().tfUser.setText("_x");
		LoginBrarolinScr.gI().tfPass.setText("secret");
		// The user "_x" with a valid password raises no OnLogin within five frames, so the screen
		// does not send that login.
		Tap(225, 635);
		EngineHost.RunFrames(5);
		Assert.False(answered);

		LoginBrarolinScr.gI().tfUser.setText(name);
		// The same point is tapped again, now with the registered name in the user field; this
		// time OnLogin fires and the session is logged in.
		Tap(225, 635);
		Assert.True(EngineHost.RunUntil(() => answered, 60));
		Assert.True(Sdk.UserSession.HasLoggedIn);
		EngineHost.RunFrames(5);

		Player.Run("click Canvas/pnContent/pnTracking/pnContentWhenPlaygoundInited/btnPauseGame");
		// The pause button is checked only through the last call recorded on
		// AndroidJavaClass.Calls.
		Assert.Equal("com.fenroria.unitybridge.FenroRiaBridge.trackPauseGame()", AndroidJavaClass.Calls.Last());
		Player.Run("click Canvas/btnGameAPIs");
		Assert.True(GameObject.Find("Canvas/pnContent/pnGameAPIs").activeSelf);
		// Showing the game APIs panel hides the tracking panel fetched earlier.
		Assert.False(tracking.activeSelf);

		// after a log out and another login, the account panel shows the second user, gender included
		Player.Run("click Canvas/btnAccountAPIs");
		Player.Run("click Canvas/btnLogOutMain");
		Assert.True(Await<Result>(h => Sdk.OnLogin += h, () => Sdk.Login(other, "secret")).Succeeded);
		Player.Run("click Canvas/btnAccountAPIs");
		var account = GameObject.Find("Canvas/pnContent/pnAccountAPIs").GetComponent<AccountPnHandler>();
		Assert.Equal("Ally", account.ifNickName.text);
		Assert.Equal((int)Gender.Female, account.ddGender.value);

		// the gender picked on the panel is kept after edit profile and another login
		Player.Run("click Canvas/pnContent/pnAccountAPIs/ddGender");
		// The edit is sent by the panel's own button, so it carries the panel's fields, including
		// the gender just picked.
		Assert.True(Await<Result>(h => Sdk.OnEditProfile += h, () => Player.Run("click Canvas/pnContent/pnAccountAPIs/btnEditProfile")).Succeeded);
		Player.Run("click Canvas/btnLogOutMain");
		Assert.True(Await<Result>(h => Sdk.OnLogin += h, () => Sdk.Login(other, "secret")).Succeeded);
		Player.Run("click Canvas/btnAccountAPIs");
		// After the click on ddGender, the edit and a new login, the gender reads as Gender.Other
		// rather than the Female set at registration.
		Assert.Equal((int)Gender.Other, account.ddGender.value);
	}
}
