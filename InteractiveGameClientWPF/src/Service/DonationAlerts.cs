/*
 * Donation Alerts platform, which replaces the base browser-then-poll flow with an OAuth implicit
 * grant. The browser goes to the Donation Alerts authorize page with a localhost redirect. A local
 * web server waits for the token to arrive, and the token is forwarded to the backend with
 * SendDonAlertToken. The backend is then polled for the linked id with the same 12-check, 3 s + 5
 * s schedule as the base class. The service sends URL building and authorization to one
 * InnerImplicitAuth_DA instance and reads the displayed name from the server.
 */
using HelperIO;
using System;
using System.Text;
using System.Threading.Tasks;
using static HelperIO.HelperLog;
using static HelperIO.HerokuHelper;

namespace InteractiveGameClientWPF.Service
{
    public class DonationAlertsService : AuthorizablePlatform
    {
        public const string OAUTH_URL = "https://www.donationalerts.com/oauth";
        readonly InnerImplicitAuth_DA authWorker = new InnerImplicitAuth_DA();
        public DonationAlertsService()
        {
            ID = "da";
            Name = "Donation Alerts";
            CanGiveAccessToUserLogin = true;
        }

        /// <summary>
        /// The guid is ignored because the authorize URL is the same for every user.
        /// </summary>
        protected override string GetAuthURL(string guid)
        {
            return authWorker.GetAuthURL();
        }

        public async override Task<string> GetUserPlatformAccDisplayedId(string guid)
        {
            try
            {
                // On failure this falls back to the base "not found" text rather than an empty
                // string.
                return await GetPlatformUsername(guid, ID);
            }
            catch (Exception ex)
            {
                LogWithConsole($"GetUserPlatformAccDisplayedId->{Name} error: {ex}");
                return NOT_FOUND_DISPLAYED_ID;
            }
        }

        public async override Task<bool> RequestAuth(string guid, bool showClipboardPopup)
        {
            try
            {
                // Exceptions from the helper, such as the local server or the token send, are
                // caught here and become false.
                return await authWorker.RequestAuth(this, guid, showClipboardPopup);
            }
            catch (Exception ex)
            {
                LogWithConsole($"RequestAuthImplicit->{ID} error: {ex}");
                return false;
            }
        }
    }

    sealed class InnerImplicitAuth_DA
    {
        /// <summary>
        /// The client id put into the authorize URL changes depending on whether HerokuHelper is
        /// set to the test server.
        /// </summary>
        string AppClientID
        {
            get
            {
                if (HerokuHelper.UseTestServer)
                {
                    return "YOUR_DA_TEST_CLIENT_ID";
                }
                return "YOUR_DA_CLIENT_ID";
            }
        }

        /// <summary>
        /// The order matters: start the local server, open the browser, wait for the token, send it
        /// to the backend, then poll. Each failed step logs and returns false before the later
        /// steps run.
        /// </summary>
        public async Task<bool> RequestAuth(DonationAlertsService platform, string guid, bool showClipboardPopup)
        {
            string url = GetAuthURL();
            // The server is started before the browser opens, so the localhost redirect has
            // something listening when the user finishes on the authorize page.
            CreateLocalWebPageServer();

            bool isSafeOpened = InteractiveGameClientWPF.HelperUI.Tools.SafeOpenUrl(url, true);
            if (!isSafeOpened)
            {
                LogWithConsole($"InnerImplicitAuth_DA->RequestAuth error: cmd fails");
                return false;
            }

            if (showClipboardPopup)
            {
                Feature.Popup.Notify.NotifyWindow.CreateAndShow_CopyToClipboardPopup(HelperUI.Lang.Instance.AuthorizePopupText.Trans, 5000);
            }
            // Waits on the local server for the redirected token, with a limit of 50000. A null or
            // empty result counts as failure.
            string token = await GetPlatformToken();
            if (string.IsNullOrEmpty(token))
            {
                LogWithConsole($"InnerImplicitAuth_DA->RequestAuth error: got empty token");
                return false;
            }

            bool isOk = await SendPlatformAuthToken(guid, token);
            if (!isOk)
            {
                LogWithConsole($"InnerImplicitAuth_DA->RequestAuth error: can't send token");
                return false;
            }

            int maxAttempts = 12;
            await Task.Delay(3000);
            // Polls through the platform's GetUserPlatformId, so errors there count as "not linked
            // yet" rather than ending the loop.
            while (string.IsNullOrWhiteSpace(await platform.GetUserPlatformId(guid)))
            {
                if (--maxAttempts <= 0)
                {
                    return false;
                }
                await Task.Delay(5000);
            }

            return true;
        }

        /// <summary>
        /// response_type=token requests the implicit grant, where the token comes back in the
        /// redirect rather than through a code exchange. The redirect points at localhost port
        /// 13718, where the local web server started in CreateLocalWebPageServer receives it.
        /// </summary>
        public string GetAuthURL()
        {
            // https://developers.donationalerts.com/
            StringBuilder ssb = new StringBuilder("https://www.donationalerts.com/oauth/authorize?client_id=" + AppClientID)
                .Append("&response_type=token") // implicit https://ru.wikipedia.org/wiki/OAuth#Implicit_Grant
                .Append("&scope=" + "oauth-user-show")
                .Append("&redirect_uri=" + "http://localhost:13718/chaostricks/donauth.html");
            return ssb.ToString();
        }

        /// <summary>
        /// An already running server is reused, so repeated authorization requests do not start it
        /// a second time.
        /// </summary>
        void CreateLocalWebPageServer()
        {
            LocalServer srv = ServiceProvider.GetInstance().GetLocalServer();
            if (srv.IsStarted_ThreadUnsafe)
            {
                return;
            }
            srv.Start();
        }

        async Task<string> GetPlatformToken()
        {
            return await ServiceProvider.GetInstance().GetLocalServer().WaitDonToken(50000);
        }

        async Task<bool> SendPlatformAuthToken(string guid, string token)
        {
            return await SendDonAlertToken(guid, token);
        }

    }
}
