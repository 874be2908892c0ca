using System;

namespace MelveLor
{
	/// <summary>
	/// The account as the server describes it under "user".
	/// </summary>
	[Serializable]
	public class UserProfile
	{
		public int Id { get; set; }
		public string UserName { get; set; }
		public string NickName { get; set; }
		public string Email { get; set; }
		public string CountryCode { get; set; }
		public decimal FreeBalance { get; set; }
		public decimal FenroRiaToken { get; set; }
		public Gender Gender { get; set; }
		public Vip VipStatus { get; set; }

		/// <summary>
		/// Reads the "user" object of a reply. Numbers are read from their JSON text, as Exchange does; a
		/// gender or VIP level with no matching description becomes Other or Null.
		/// </summary>
		public static UserProfile Create(JSONObject json)
		{
			JSONObject data = json.GetField("user");
			UserProfile profile = new UserProfile();
			profile.Id = Convert.ToInt32(data.GetField("id").ToString());
			profile.UserName = data.GetField("username").str;
			profile.NickName = data.GetField("nickname").str;
			profile.Email = data.GetField("email").str;
			profile.CountryCode = data.GetField("country_code").str;
			profile.FreeBalance = Convert.ToDecimal(data.GetField("free_balance").ToString());
			profile.FenroRiaToken = Convert.ToDecimal(data.GetField("fenroria_token").ToString());
			profile.Gender = Converter.EnumFromDescription<Gender>(data.GetField("gender").str) ?? Gender.Other;
			profile.VipStatus = Converter.EnumFromDescription<Vip>(data.GetField("vip_status").str) ?? Vip.Null;
			return profile;
		}
	}
}
