using System.ComponentModel;

namespace MelveLor
{
	/// <summary>
	/// Why a call failed. The server names the reason in "error_code" by these descriptions; Network and
	/// InvalidResponse are found by the SDK itself and have none.
	/// </summary>
	public enum Error
	{
		[DescriptionAttribute("")]
		None = 0,
		Network = None + 1,
		InvalidResponse = Network + 1,
		[DescriptionAttribute("invalid_request")]
		InvalidRequest = InvalidResponse + 1,
		[DescriptionAttribute("invalid_credentials")]
		InvalidCredentials = InvalidRequest + 1,
		[DescriptionAttribute("username_taken")]
		UserNameTaken = InvalidCredentials + 1,
		[DescriptionAttribute("invalid_session")]
		InvalidSession = UserNameTaken + 1,
		[DescriptionAttribute("not_found")]
		NotFound = InvalidSession + 1
	}
}
