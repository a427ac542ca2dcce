/*
 * Describes Steam as an authorizable platform and builds its OpenID 2.0 sign-in URL, whose return
 * address carries the encoded GUID to the backend's Steam callback.
 */
using HelperIO;
using System.Text;

namespace InteractiveGameClientWPF.Service
{
	public class SteamService : AuthorizablePlatform
	{
		public SteamService()
		{
			ID = "steam";
			Name = "Steam";
		}

		protected override string GetAuthURL(string guid)
		{
			// identifier_select lets Steam pick the account, and the realm, like return_to, is
			// built from HerokuHelper.BaseUrl.
			return new StringBuilder(
				"https://steamcommunity.com/openid/login?")
				.Append("openid.ns=http://specs.openid.net/auth/2.0")
				.Append("&openid.claimed_id=http://specs.openid.net/auth/2.0/identifier_select")
				.Append("&openid.identity=http://specs.openid.net/auth/2.0/identifier_select")
				.Append("&openid.return_to=" + HerokuHelper.BaseUrl + "/steam/auth?guid=" + GetEncodedGUID(guid))
				.Append("&openid.realm=" + HerokuHelper.BaseUrl)
				.Append("&openid.mode=checkid_setup")
				.ToString();
		}
	}
}
