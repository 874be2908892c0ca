// Stand-in for Unity's AndroidJavaClass (UnityEngine): there is no Java side here, so each call is written to the
// log, kept in Calls (so a test sees what reached the device), and answers the default value of its type (false, 0, null).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaClass
	{
		public static readonly List<string> Calls = new List<string>();
		readonly string className;
		public AndroidJavaClass(string className) { this.className = className; }
		public void CallStatic(string methodName, params object[] args) { Log(methodName, args); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { Log(methodName, args); return default(ReturnType); }
		void Log(string methodName, object[] args) { Calls.Add(className + "." + methodName + "(" + string.Join(", ", args.Select(a => a + "")) + ")"); Debug.Log("AndroidJavaClass " + Calls[Calls.Count - 1]); }
	}
}
