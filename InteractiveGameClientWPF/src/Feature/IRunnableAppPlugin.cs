/*
 * Starts, closes and checks an app. Closing and the running check come both as awaitable
 * Task<bool> and blocking bool calls, while RunApp has only the async form.
 */
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Feature
{
    public interface IRunnableAppPlugin
    {
        Task<bool> RunApp();
        Task<bool> CloseApp();
        bool CloseApp_Sync();

        Task<bool> IsAppRun();
        bool IsAppRun_Sync();
    }
}
