using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Root of the MainMenuScene. Once the player's data is in, it plays the menu music and runs
/// ACTION_ON_LOADSCENE, which the code that left for a battle sets to reopen its panel; with none
/// set, the daily pop-ups are shown.
/// </summary>
public class MainMenuManager : SolvaraMonoSingleton<MainMenuManager>
{
	/// <summary>
	/// Runs once after the next MainMenuScene load and is then cleared.
	/// </summary>
	public static Action ACTION_ON_LOADSCENE;

	[SerializeField]
	private AudioClip _mainMenuBgm;

	#region unity methods
	IEnumerator Start()
	{
		while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
		{
			yield return null;
		}
		while (!SolvaraMonoSingleton<UserDataService>.Instance.IsUserDataPulled)
		{
			yield return null;
		}
		while (!SolvaraMonoSingleton<WorldDataService>.Instance.IsWorldDataPulled)
		{
			yield return null;
		}

		tk2dUIAudioManager.Instance.PlayBgm(_mainMenuBgm);

		if (ACTION_ON_LOADSCENE != null)
		{
			// Cleared before running, so an action that leaves the scene again can set a new one.
			Action action = ACTION_ON_LOADSCENE;
			ACTION_ON_LOADSCENE = null;
			action();
		}
		else
		{
			SetupPopUps();
		}
	}
	#endregion

	/// <summary>
	/// Once the tutorial is cleared, shows the news once per start, over at most one pop-up: the new
	/// battler gift or the login calendar when today's reward is unclaimed, otherwise a sale package.
	/// </summary>
	public void SetupPopUps()
	{
		UserData user = SolvaraMonoSingleton<PersistentDataController>.Instance.User;
		if (user.Progression.TutorialClearedTimestamp <= 0)
		{
			return;
		}

		int today = Utility.UnixTimeToDay(SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime);
		if (WebViewPanel.ShowNews)
		{
			SolvaraMonoSingletonPanel<WebViewPanel>.Instance.AnimateIn();
		}
		if (user.CalendarRecords.NumOfNewBattlerGiftsCollected < 7 && today > Utility.UnixTimeToDay(user.CalendarRecords.LastGiftCollectionTimestamp))
		{
			SolvaraMonoSingletonPanel<NewBattlerGiftPanel>.Instance.AnimateIn();
		}
		else if (user.CalendarRecords.CalendarRewards != null && user.FindCalendarRewards() != null && today > Utility.UnixTimeToDay(user.CalendarRecords.LastCalendarCollectionTimestamp))
		{
			SolvaraMonoSingletonPanel<CalendarPanel>.Instance.AnimateIn();
		}
		else
		{
			StartCoroutine(SolvaraMonoSingleton<MainMenuTopBar>.Instance.PackageItemPromptCoroutine());
		}
	}
}
