// Stand-in for the Chartboost SDK (ChartboostSDK): it is ready at once, but no rewarded video is ever cached,
// so none is shown and didCompleteRewardedVideo never comes.
using System;

namespace ChartboostSDK
{
	public class CBLocation
	{
		public static readonly CBLocation Default = new CBLocation("Default");
		readonly string _name;

		CBLocation(string name) { _name = name; }

		public override string ToString() { return _name; }
	}

	public class Chartboost
	{
		public static event Action<CBLocation, int> didCompleteRewardedVideo;

		public static bool isInitialized() { return true; }
		public static void cacheRewardedVideo(CBLocation location) { }
		public static bool hasRewardedVideo(CBLocation location) { return false; }
		public static void showRewardedVideo(CBLocation location) { }
	}
}
