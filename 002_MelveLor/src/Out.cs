/*
 * Static logger that sends text to the Unity console when running in the macOS or Windows editor,
 * and also appends it to listDebug when phone logging is enabled.
 */
using System;
using UnityEngine;

namespace MelveLor
{
	public class Out
	{
		private static long count = 0;
		
		public static bool showPCLog = false; 
        public static bool showPhoneLog = false;
        public static bool showPhoneLogError = false;

		public static bool isCheat = false;
		public static MyVector listDebug = new MyVector ();

		public static void Log (String text)
		{
			// Re-evaluates showPCLog on every call, so any value assigned from outside is replaced
			// before it is read.
			loadAdminCommnad ();
			if (showPCLog) {
				
				Debug.Log (text);
			}
            if (showPhoneLog)
            {
				listDebug.addElement (text);
			}
		}

		public static void LogWarning (String text)
		{
			loadAdminCommnad ();
			if (showPCLog) {
			
				Debug.LogWarning (text);
			}
            // Warnings and errors are kept when either phone flag is set, and they are prefixed so
            // they can be told apart in listDebug; plain Log needs showPhoneLog.
            if (showPhoneLog || showPhoneLogError)
            {
				listDebug.addElement ("WARNING: " + text);
			}
		}

		public static void LogError (String text)
		{
			loadAdminCommnad ();
			if (showPCLog) {
				Debug.LogError (text);
			}
            if (showPhoneLog || showPhoneLogError)
            {
				listDebug.addElement ("ERROR: " + text);
			}
		}

		public static void loadAdminCommnad ()
		{
			if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
				showPCLog = true;
			} else {
				showPCLog = false;
			}
		}
	}
}
