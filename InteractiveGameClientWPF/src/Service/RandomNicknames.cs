/*
 * Hands out random nicknames from a per-language list file that is loaded lazily and reloaded only
 * when the requested language changes. A SemaphoreSlim serializes Init and GetRandomNickname, so
 * the array is never replaced while another caller is indexing it. The file is looked up in the
 * settings folder, then the data folder, then the English list in the data folder.
 * GetRandomNicknameIfEnabled decides, from the current game's alert settings, whether to return a
 * random name or keep the old one.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Utility;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Service
{
    public class RandomNicknames
    {
        /// <summary>
        /// A semaphore rather than lock because the file is read with await inside the guarded
        /// section.
        /// </summary>
        private readonly SemaphoreSlim locker = new SemaphoreSlim(1, 1);
        private string[] nicknames;
        /// <summary>
        /// Language of the current list, already lower-cased, used to skip reloading.
        /// </summary>
        private string loadedLang;
        
        public async Task Init(string lang)
        {
            await locker.WaitAsync();
            try
            {
                await InternalInit(lang);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole(string.Format("RandomNicknames->Init error: {0}", ex));
            }
            finally
            {
                locker.Release();
            }
        }
        /// <summary>
        /// Callers must hold locker. If even the English fallback is missing, StreamReader throws
        /// and loadedLang stays unchanged, so the next call tries again. When the fallback is used,
        /// loadedLang records the requested language, so that language is not searched again.
        /// </summary>
        private async Task InternalInit(string lang)
        {
            lang = lang.ToLowerInvariant();
            if (loadedLang == lang)
            {
                return;
            }
            string folder = "random_usernames";
            string fileName = "usernames_" + lang + ".txt";
            string path = HelperUpdater.GetAppPath(HelperUpdater.NameSettingsFolder, folder, fileName);
            if (!File.Exists(path))
            {
                path = HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder, folder, fileName);
            }
            if (!File.Exists(path))
            {
                path = HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder, folder, "usernames_en.txt");
            }
            using (StreamReader sr = new StreamReader(path))
            {
                // Splitting on both characters with RemoveEmptyEntries handles CRLF and LF files
                // without blank entries, but a line of only spaces survives the split and becomes
                // an empty string after Trim.
                nicknames = (await sr.ReadToEndAsync()).Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < nicknames.Length; i++)
                {
                    nicknames[i] = nicknames[i].Trim();
                }
            }
            loadedLang = lang;
        }
        public async Task<string> GetRandomNickname(string lang)
        {
            await locker.WaitAsync();
            try
            {
                await InternalInit(lang);
                // For an empty list Next(0) returns 0 and indexing throws; the catch logs it and
                // the method returns null.
                int next = RandomUtility.rndInstance.Next(nicknames.Length);
                return nicknames[next];
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole(string.Format("RandomNicknames->GetRandomNickname error: {0}", ex));
            }
            finally
            {
                locker.Release();
            }
            return null;
        }
        /// <summary>
        /// Returns old when the feature is off, and the marker get_nickname_error when it is on but
        /// no nickname could be produced, including a null from GetRandomNickname.
        /// </summary>
        public async Task<string> GetRandomNicknameIfEnabled(string old)
        {
            bool isEnabled = false;
            try
            {
                if (IsRandomNicknamesEnabled())
                {
                    isEnabled = true;
                    string lang = Lang.Instance.CurrentLangJsonKey.ToLowerInvariant();
                    string result = await GetRandomNickname(lang);
                    return result ?? "get_nickname_error";
                }
                return old;
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole(string.Format("RandomNicknames->ApplyRandomNickname error: {0}", ex));
                return isEnabled ? "get_nickname_error" : old;
            }
        }
        /// <summary>
        /// Any break in the chain, such as no session service or no game info for the current game,
        /// counts as disabled.
        /// </summary>
        public bool IsRandomNicknamesEnabled()
        {
            try
            {
                IGameSession gameSession = ServiceProvider.GetInstance().GetGameSessionService();
                return GameInfoProvider.GetInstance().GetGameInfo(gameSession.CurrentSessionGame).AlertParametersModel.Data.IsRandomNicknamesEnabled;
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole(string.Format("RandomNicknames->IsRandomNicknamesEnabled error: {0}", ex));
                return false;
            }
        }
    }
}
