/*
 * Result that also builds a UserProfile from the same JSON after the base parse.
 */
using MelveLor;

namespace MelveLor
{
	public class ProfileResult : Result
	{
		public ProfileResult ()
		{
		}

		public UserProfile Profile { get; set; }

		protected override void OnParse (JSONObject json)
		{
			base.OnParse (json);
			Profile = UserProfile.Create (json);
		}
	}
}
