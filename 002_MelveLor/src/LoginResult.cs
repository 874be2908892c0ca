/*
 * Login response type; adds no members to RegisterResult.
 */
namespace MelveLor
{
	public class LoginResult : RegisterResult
	{
		public LoginResult()
		{
		}
	}
}
