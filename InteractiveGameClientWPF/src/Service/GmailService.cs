/*
 * Configures a Google OAuth sign-in platform by building the browser authorization URL for it and
 * resolving the signed-in account's email afterwards. The constructor fills the inherited identity
 * and capability fields. GetAuthURL combines the client id, the redirect endpoint from
 * GetRedirectURL and the caller's guid into one request URL. GetUserPlatformAccDisplayedId later
 * asks HerokuHelper for the email stored under that same guid.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using HelperIO;
using InteractiveGameClientWPF.Extension;

namespace InteractiveGameClientWPF.Service
{
    public class GmailService : AuthorizablePlatform
    {
        protected string email;
        public const string PLATFORM_ID = "gmail";
        public const string PLATFORM_NAME = "Google Auth";
        /// <summary>
        /// The test client id is returned only when HerokuHelper.UseTestServer is true, so the flag
        /// must already match the server the redirect goes to.
        /// </summary>
        protected string AppClientID
        {
            get
            {
                if (!HerokuHelper.UseTestServer)
                {
                    return "YOUR_GOOGLE_CLIENT_ID";
                }
                else
                {
                    return "YOUR_GOOGLE_TEST_CLIENT_ID";
                }
            }
        }
        protected readonly string urlOAuth = "https://accounts.google.com/o/oauth2/v2/auth";

        public GmailService()
        {
            ID = PLATFORM_ID;
            Name = PLATFORM_NAME;
            CanGiveAccessToSub = true;
            CanGiveAccessToUserLogin = true;
        }
        /// <summary>
        /// The client id is concatenated raw, while scope, redirect_uri and state go through
        /// AppendWithEncode because they contain spaces, colons and slashes. Under OAuth the state
        /// value comes back unchanged on the redirect, which is how the guid from GetEncodedGUID
        /// follows this sign-in to the redirect endpoint.
        /// </summary>
        protected override string GetAuthURL(string guid)
        {
            return new StringBuilder(urlOAuth + "?client_id=" + AppClientID)
            .Append("&response_type=code")
            .Append("&scope=")
            .AppendWithEncode("https://www.googleapis.com/auth/userinfo.email openid")
            .Append("&redirect_uri=")
            .AppendWithEncode(GetRedirectURL())
            .Append("&include_granted_scopes=true")
            .Append("&prompt=select_account")
            .Append("&state=")
            .AppendWithEncode(GetEncodedGUID(guid))
            .ToString();
        }
        /// <summary>
        /// Both endpoints sit under HerokuHelper.BaseStorageUrl and differ only by the "_alter"
        /// suffix, chosen by UseAlternativeDomain.
        /// </summary>
        private string GetRedirectURL()
        {
            if (!HerokuHelper.UseAlternativeDomain)
            {
                return HerokuHelper.BaseStorageUrl + "/api/oauth/redirect_from_gmail";
            }
            else
            {
                return HerokuHelper.BaseStorageUrl + "/api/oauth/redirect_from_gmail_alter";
            }
        }
        /// <summary>
        /// Any failure, including a network error or a missing record, is logged and turned into
        /// NOT_FOUND_DISPLAYED_ID, so callers never receive an exception from this method.
        /// </summary>
        public async override Task<string> GetUserPlatformAccDisplayedId(string guid)
        {
            try
            {
                return await HerokuHelper.GetPlatformEmail(guid, ID);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"GetUserPlatformAccDisplayedId->{Name} error: {ex}");
                return NOT_FOUND_DISPLAYED_ID;
            }
        }
    }
}
