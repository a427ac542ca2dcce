/*
 * Controls an alert app: open it with admin, taskbar and welcome-UI flags, close it asynchronously
 * or by blocking, fetch AlertData by id, and read its window handle, title and ProcessExists.
 */
using System.Threading.Tasks;
using UnitySharedTools.Data;

namespace InteractiveGameClientWPF.Service
{
    public interface IAlertWindowManager
    {
        Task OpenAlertApp(bool useAdminRights, bool showInTaskbar, bool showWelcomeUI);
        Task CloseAlertApp();
        void CloseAlertApp_Sync();
        Task<AlertData> GetAlertData(string id);
        Task DebugForceInit();

        nint GetAppWindowHandle();
        string GetAppWindowTitle();
        bool ProcessExists { get; }
    }
}
