// Stand-in for Unity Ads (UnityEngine.Advertisements): it initialises, but no ad is ever ready; showing one
// anyway reports Failed.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool isSupported { get { return true; } }
		public static bool isInitialized { get; private set; }

		public static void Initialize(string gameId, bool testMode = false) { isInitialized = true; }
		public static bool IsReady() { return false; }

		public static void Show(ShowOptions showOptions = null)
		{
			if (showOptions != null && showOptions.resultCallback != null)
				showOptions.resultCallback(ShowResult.Failed);
		}
	}
}
