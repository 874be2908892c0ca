// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): events go to the log.
namespace GameAnalyticsSDK
{
	public class GameAnalytics
	{
		public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
		{
			UnityEngine.Debug.Log("GameAnalytics business event: " + itemType + " " + itemId + " " + amount + " " + currency + " (" + cartType + ")");
		}
	}
}
