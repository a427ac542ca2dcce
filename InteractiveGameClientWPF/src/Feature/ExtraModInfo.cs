/*
 * Pairs a mod identifier with its address, which is either a fixed string or a delegate that is
 * run on every read. Neither property returns null, because each one turns null into an empty
 * string.
 */
using System;

namespace InteractiveGameClientWPF.Feature
{
    public class ExtraModInfo
    {
        private string urlExtraMod;
        private readonly Func<string> urlExtraModFlexible;
        private string extraModId;

        public ExtraModInfo(string id, string url)
        {
            UrlExtraMod = url;
            ExtraModId = id;
        }

        /// <summary>
        /// With this constructor the fixed URL stays unset, so a delegate that returns null makes
        /// UrlExtraMod return an empty string.
        /// </summary>
        public ExtraModInfo(string id, Func<string> urlExtraModFlexible)
        {
            this.urlExtraModFlexible = urlExtraModFlexible;
            ExtraModId = id;
        }

        public string UrlExtraMod {
            get
            {
                // The delegate's result is used whenever it is non-null, even when it is an empty
                // string; only a null result falls back to the fixed value.
                var tmp = urlExtraModFlexible?.Invoke();
                if (tmp == null)
                {
                    tmp = urlExtraMod ?? string.Empty;
                }
                return tmp;
            }
            private set
            {
                urlExtraMod = value ?? string.Empty;
            }
        }
        public string ExtraModId {
            get
            {
                return extraModId ?? string.Empty;
            }
            private set
            {
                extraModId = value ?? string.Empty;
            }
        }
    }
}
