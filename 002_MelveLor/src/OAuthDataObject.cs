/*
 * A Result subtype that privately stores the social platform, credential text and OAuth action.
 */
namespace MelveLor
{
	public class OAuthDataObject : Result
	{
		private SocialPlatforms platform;
		private string credentialData;
		private OAuthTypes action;
	}
}
