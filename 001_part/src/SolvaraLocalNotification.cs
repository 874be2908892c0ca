/// <summary>
/// Schedules Android local notifications through Prime31's EtceteraAndroid for two refill events:
/// stamina uses id 2 and arena tickets use id 3. Each Queue method logs in debug builds, cancels
/// any pending notice with its id, and then stops if the user's preferences turn notifications off.
/// Otherwise it chooses a localized title and message from the user's preferred language. Chinese
/// in the China release region gets a different app title, and any language without its own case
/// gets English. The Empty methods only write a debug log.
/// </summary>
public class SolvaraLocalNotification
{
  public static void ClearAllNotification()
  {
  }

  public static void QueueLivesFullLocalNotification(int fullLifeTimeInSecs)
  {
    // fullLifeTimeInSecs is cast to long and passed as the delay; for example, 1800 schedules the
    // notice 1800 seconds ahead.
    if (UnityEngine.Debug.isDebugBuild)
      UnityEngine.Debug.Log("Queue lives notification in " + (object) fullLifeTimeInSecs + "s");
    Prime31.EtceteraAndroid.cancelNotification(2);
    // A null UserPref counts as notifications being on. Only an explicit NotificationOn of false
    // skips scheduling, and by then the cancel has already run.
    if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref != null && !SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.NotificationOn)
      return;
    // Thai, and any other language without a case here, falls through to the English default
    // branch.
    switch (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage)
    {
      case Language.Arabic:
        Prime31.EtceteraAndroid.scheduleNotification((long) fullLifeTimeInSecs, "Battle Spheres", "لقد إستعدت كل قوتك البدنية! لنذهب إلى المعركة الان!", "لقد إستعدت كل قوتك البدنية! لنذهب إلى المعركة الان!", string.Empty, "icon_small", "icon_big", 2);
        break;
      case Language.ChineseSimplified:
        // Chinese in the China region swaps the app title. In other regions the same Chinese text
        // is shown under the default title.
        if (GameGlobals.Region == ReleaseRegion.China)
        {
          Prime31.EtceteraAndroid.scheduleNotification((long) fullLifeTimeInSecs, "街机弹珠", "体力恢复了!", "你的体力已满！来战斗吧!", string.Empty, "icon_small", "icon_big", 2);
          break;
        }
        Prime31.EtceteraAndroid.scheduleNotification((long) fullLifeTimeInSecs, "Battle Spheres", "体力恢复了!", "你的体力已满！来战斗吧!", string.Empty, "icon_small", "icon_big", 2);
        break;
      case Language.ChineseTraditional:
        if (GameGlobals.Region == ReleaseRegion.China)
        {
          Prime31.EtceteraAndroid.scheduleNotification((long) fullLifeTimeInSecs, "街机弹珠", "耐力已回復!", "你的體力已滿！來戰鬥吧!", string.Empty, "icon_small", "icon_big", 2);
          break;
        }
        Prime31.EtceteraAndroid.scheduleNotification((long) fullLifeTimeInSecs, "Battle Spheres", "耐力已回復!", "你的體力已滿！來戰鬥吧!", string.Empty, "icon_small", "icon_big", 2);
        break;
      case Language.Vietnamese:
        Prime31.EtceteraAndroid.scheduleNotification((long) fullLifeTimeInSecs, "Battle Spheres", "Thể lực đã được phục hồi! Tiếp tục chiến!", "Thể lực đã được phục hồi! Tiếp tục chiến!", string.Empty, "icon_small", "icon_big", 2);
        break;
      default:
        Prime31.EtceteraAndroid.scheduleNotification((long) fullLifeTimeInSecs, "Battle Spheres", "Stamina restored!", "You have regained all your stamina! Let's battle now!", string.Empty, "icon_small", "icon_big", 2);
        break;
    }
  }

  public static void EmptyLivesFullLocalNotification()
  {
    // Only writes a log in debug builds; it cancels and schedules nothing.
    if (!UnityEngine.Debug.isDebugBuild)
      return;
    UnityEngine.Debug.Log("Empty stamina notification");
  }

  public static void QueueArenaLivesFullLocalNotification(int fullLifeTimeInSecs)
  {
    if (UnityEngine.Debug.isDebugBuild)
      UnityEngine.Debug.Log("Queue arena lives notification in " + (object) fullLifeTimeInSecs + "s");
    // Arena uses its own id, so this cancel targets only the arena notice and leaves the stamina
    // notice alone.
    Prime31.EtceteraAndroid.cancelNotification(3);
    if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref != null && !SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.NotificationOn)
      return;
    // Uses the same language and region branching as the stamina notice, with arena ticket text
    // and id 3.
    switch (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage)
    {
      case Language.Arabic:
        Prime31.EtceteraAndroid.scheduleNotification((long) fullLifeTimeInSecs, "Battle Spheres", "تم إستعادة تذاكر الحلبة! لنذهب إلى المعركة الان!", "تم إستعادة تذاكر الحلبة! لنذهب إلى المعركة الان!", string.Empty, "icon_small", "icon_big", 3);
        break;
      case Language.ChineseSimplified:
        if (GameGlobals.Region == ReleaseRegion.China)
        {
          Prime31.EtceteraAndroid.scheduleNotification((long) fullLifeTimeInSecs, "街机弹珠", "竞技场票恢复!来战斗吧!", "竞技场票恢复!来战斗吧!", string.Empty, "icon_small", "icon_big", 3);
          break;
        }
        Prime31.EtceteraAndroid.scheduleNotification((long) fullLifeTimeInSecs, "Battle Spheres", "竞技场票恢复!来战斗吧!", "竞技场票恢复!来战斗吧!", string.Empty, "icon_small", "icon_big", 3);
        break;
      case Language.ChineseTraditional:
        if (GameGlobals.Region == ReleaseRegion.China)
        {
          Prime31.EtceteraAndroid.scheduleNotification((long) fullLifeTimeInSecs, "街机弹珠", "競技場票恢復!來戰鬥吧!", "競技場票恢復!來戰鬥吧!", string.Empty, "icon_small", "icon_big", 3);
          break;
        }
        Prime31.EtceteraAndroid.scheduleNotification((long) fullLifeTimeInSecs, "Battle Spheres", "競技場票恢復!來戰鬥吧!", "競技場票恢復!來戰鬥吧!", string.Empty, "icon_small", "icon_big", 3);
        break;
      case Language.Vietnamese:
        Prime31.EtceteraAndroid.scheduleNotification((long) fullLifeTimeInSecs, "Battle Spheres", "Thư khiêu chiến đã phục hồi。 Chiến thôi!", "Thư khiêu chiến đã phục hồi。 Chiến thôi!", string.Empty, "icon_small", "icon_big", 3);
        break;
      default:
        Prime31.EtceteraAndroid.scheduleNotification((long) fullLifeTimeInSecs, "Battle Spheres", "Arena tickets restored!", "Your Arena tickets are maxed! Let's battle now!", string.Empty, "icon_small", "icon_big", 3);
        break;
    }
  }

  public static void EmptyArenaLivesFullLocalNotification()
  {
    // Debug-only log, matching EmptyLivesFullLocalNotification.
    if (!UnityEngine.Debug.isDebugBuild)
      return;
    UnityEngine.Debug.Log("Empty arena lives notification");
  }

}
