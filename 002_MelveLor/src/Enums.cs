/*
 * Enumerations for gender, OAuth actions, social platforms, exchange option kinds and VIP levels,
 * some with DescriptionAttribute text labels.
 */
using System.ComponentModel;

namespace MelveLor
{
	public enum Gender
	{
		/// <summary>
		/// Chained values give Male 0, Female 1 and Other 2; the description string can be read
		/// back through reflection, for example for serialized values.
		/// </summary>
		[DescriptionAttribute("male")]
		Male = 0,
		[DescriptionAttribute("female")]
		Female = Male + 1,
		[DescriptionAttribute("other")]
		Other = Female + 1
	}

	public enum OAuthTypes
	{
		None = 0,
		Login = 1,
		Connect = 2,
		Disconnect = 3,
		CheckOAuth = 4
	}

	public enum SocialPlatforms
	{
		None = 0,
		FaceBook = 1
	}

	public enum ExchangeOptionTypes
	{
		[DescriptionAttribute("CreditType")]
		Credit = 0,
		[DescriptionAttribute("Package")]
		Package = 1
	}

	/// <summary>
	/// Null, Standard and Gold resolve to 0, 1 and 2 through the same chaining.
	/// </summary>
	public enum Vip
	{
		[DescriptionAttribute("null")]
		Null = 0,
		[DescriptionAttribute("standard")]
		Standard = Null + 1,
		[DescriptionAttribute("gold")]
		Gold = Standard + 1
	}

}
