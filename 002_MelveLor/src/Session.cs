using System;

namespace MelveLor
{
	/// <summary>
	/// The signed-in account and the token the server gave it. The game keeps it between runs in
	/// UserPreference.FenroRiaSession, so it stays a plain serialisable object.
	/// </summary>
	[Serializable]
	public class Session
	{
		public UserProfile CurrentUser { get; set; }

		public string GameId { get; set; }

		public string Token { get; set; }

		public bool HasLoggedIn
		{
			get { return !string.IsNullOrEmpty(this.Token); }
		}
	}
}
