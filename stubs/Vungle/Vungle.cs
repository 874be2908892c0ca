// Stand-in for the Vungle SDK: no advert is ever available, so none plays and onAdFinishedEvent never comes.
using System;
using System.Collections.Generic;

public class AdFinishedEventArgs
{
	public bool IsCompletedView { get; set; }
}

public class Vungle
{
	public static event Action<AdFinishedEventArgs> onAdFinishedEvent;

	public static void init(string androidAppId, string iosAppId, string windowsAppId = "") { }
	public static bool isAdvertAvailable() { return false; }
	public static void playAdWithOptions(Dictionary<string, object> options) { }
}
