/*
 * Default English text for login and registration screens. Public mutable fields let callers
 * replace any string at runtime.
 */
namespace MelveLor
{
	public class ServerLanguages
	{
		/// <summary>
		/// Language code for the strings below.
		/// </summary>
		public string code = "EN";
		public string username = "Username";
		public string password = "Password";
		public string confirm = "Confirm";
		public string remember_me = "Remember me";
		public string login = "Login";
		public string signup = "Register";
		public string get1freeGT = "get 1 free BraroLin";

		/// <summary>
		/// These messages only describe username and password rules; no checks happen here.
		/// </summary>
		public string msg_username = "Username is betwen 3-20 characters and can only contain letters, numbers, _, - and .";
		public string msg_password = "Password must be more than 2 characters and less than 20 characters";
		public string msg_confirm = "The password and confirmation password do not match";
		public string msg_donthaveaccount = "Don't have an account?";
	}
}
