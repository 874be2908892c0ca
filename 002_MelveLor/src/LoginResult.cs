using System.Runtime.CompilerServices;

namespace MelveLor
{
	public class LoginResult : RegisterResult
	{
		public LoginResult()
		{
		}
	}
}
