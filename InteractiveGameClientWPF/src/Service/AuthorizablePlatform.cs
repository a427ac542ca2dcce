/*
 * Base class for platforms that link a user account by sending the browser to an authorization
 * page and then polling the server until the account id appears. RequestAuth gets the URL from the
 * subclass's GetAuthURL, opens it, can show a clipboard popup, waits, and then loops over
 * GetUserPlatformId. Server errors are caught and logged, then turned into an empty string or
 * false. Subclasses can replace both RequestAuth and the displayed-id lookup.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using System;
using System.Net;
using System.Threading.Tasks;
using static HelperIO.HelperLog;
using static HelperIO.HerokuHelper;
using static InteractiveGameClientWPF.Feature.Popup.Notify.NotifyWindow;
using static InteractiveGameClientWPF.HelperUI.Tools;

namespace InteractiveGameClientWPF.Service
{
    public abstract class AuthorizablePlatform : Platform, IAuthorizable
    {
        public const string NOT_FOUND_DISPLAYED_ID = "not found";
        public const int BASE_MAX_ATTEMPTS_COUNT = 12;
        public const int DELAY_BEFORE_FIRST_CONNECT = 3000;
        public const int DELAY_BETWEEN_ATTEMPTS = 5000;

        /// <summary>
        /// Returns the full address that RequestAuth opens for this guid.
        /// </summary>
        protected abstract string GetAuthURL(string guid);

        protected string GetEncodedGUID(string guid)
        {
            return WebUtility.UrlEncode(guid);
        }

        public async Task<string> GetUserPlatformId(string guid)
        {
            try
            {
                // An empty string from here means "not linked yet" and keeps RequestAuth's polling
                // loop going, so a thrown error is treated the same as "not linked".
                return await GetUserPlatformID(guid, ID);
            }
            catch (Exception ex)
            {
                LogWithConsole($"GetUserPlatformId->{Name} error: {ex}");
                return "";
            }
        }

#pragma warning disable CS1998 // В асинхронном методе отсутствуют операторы await, будет выполнен синхронный метод
        /// <summary>
        /// Default for platforms that cannot show an account name; overrides replace the constant
        /// with a server lookup.
        /// </summary>
        public virtual async Task<string> GetUserPlatformAccDisplayedId(string guid)
#pragma warning restore CS1998 // В асинхронном методе отсутствуют операторы await, будет выполнен синхронный метод
        {
            return NOT_FOUND_DISPLAYED_ID;
        }

        public async Task<bool> CancelAuth(string guid)
        {
            try
            {
                return await HerokuHelper.CancelAuth(guid, ID);
            }
            catch (Exception ex)
            {
                LogWithConsole($"CancelAuth->{Name} error: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Returns true once the server reports a platform id for the guid. Returns false if the
        /// page could not be opened, if the attempts run out, or on any exception.
        /// </summary>
        public virtual async Task<bool> RequestAuth(string guid, bool showClipboardPopup)
        {
            try
            {
                string url = GetAuthURL(guid);
                bool isSafeOpened = SafeOpenUrl(url, true);
                if (!isSafeOpened)
                {
                    LogWithConsole($"RequestAuth->{Name} error: cmd fails");
                    return false;
                }

                if (showClipboardPopup)
                {
                    // The popup's duration reuses the polling delay constant.
                    CreateAndShow_CopyToClipboardPopup(Lang.Instance.AuthorizePopupText.Trans, DELAY_BETWEEN_ATTEMPTS);
                }

                int maxAttempts = BASE_MAX_ATTEMPTS_COUNT;
                // Timing example: the first check runs after 3000 ms. Every empty result
                // decrements maxAttempts from 12, and the 12th empty result returns false. That
                // gives at most 12 checks with 11 waits of 5000 ms, about 58 s plus request time.
                await Task.Delay(DELAY_BEFORE_FIRST_CONNECT);
                while (string.IsNullOrWhiteSpace(await GetUserPlatformId(guid)))
                {
                    if (--maxAttempts <= 0)
                    {
                        return false;
                    }
                    await Task.Delay(DELAY_BETWEEN_ATTEMPTS);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWithConsole($"RequestAuth->{Name} error: {ex}");
                return false;
            }
        }

        /// <summary>
        /// The 58000 ms matches the polling budget in RequestAuth: 3000 + 11 × 5000.
        /// </summary>
        public int GetAuthWaitingTimeInMs()
        {
            return 58000;
        }
    }
}
