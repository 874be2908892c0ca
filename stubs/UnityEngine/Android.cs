// Stand-in for Unity's AndroidJavaClass (UnityEngine): there is no Java side here, so each call is written to the
// log and answers the default value of its type (false, 0, null).
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaClass
	{
		readonly string className;
		public AndroidJavaClass(string className) { this.className = className; }
		public void CallStatic(string methodName, params object[] args) { Log(methodName, args); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { Log(methodName, args); return default(ReturnType); }
		void Log(string methodName, object[] args) { Debug.Log("AndroidJavaClass " + className + "." + methodName + "(" + string.Join(", ", args.Select(a => a + "")) + ")"); }
	}
}
