// Stand-in for Unity Analytics (UnityEngine.Analytics): every call is written to the log and answers Ok.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	/// <summary>
	/// Only Ok exists here; Unity's AnalyticsResult also has failure values for calls it refuses.
	/// </summary>
	public enum AnalyticsResult { Ok }
	public enum Gender { Male, Female, Unknown }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData = null)
		{
			return Log("CustomEvent " + customEventName + (eventData == null ? "" : " {" + string.Join(", ", eventData.Select(p => p.Key + ": " + p.Value)) + "}"));
		}
		public static AnalyticsResult Transaction(string productId, decimal amount, string currency) { return Log("Transaction " + productId + " " + amount + " " + currency); }
		public static AnalyticsResult SetUserId(string userId) { return Log("SetUserId " + userId); }
		public static AnalyticsResult SetUserGender(Gender gender) { return Log("SetUserGender " + gender); }
		static AnalyticsResult Log(string text) { Debug.Log("Analytics: " + text); return AnalyticsResult.Ok; }
	}
}
