/*
 * Installs, uninstalls and validates a third-party tool described by ThirdPartyToolSetupInfo. The
 * download, update check and zip check also take IUpdateSettings. It also runs a console from
 * ConsoleRunData and probes or closes consoles, where ConsoleExists and CloseConsole each come in
 * awaitable and blocking forms.
 */
using System.Threading.Tasks;
using InteractiveGameClientWPF.Feature;

namespace InteractiveGameClientWPF.Service
{
    public interface IChaosConsoleService
    {
        Task Install(ThirdPartyToolSetupInfo tool);
        Task Uninstall(ThirdPartyToolSetupInfo tool);
        Task DownloadZip(ThirdPartyToolSetupInfo tool, IUpdateSettings settings);

        string GetPluginsFolder();

        Task<bool> NeedUpdate(ThirdPartyToolSetupInfo tool, IUpdateSettings settings);

        Task<bool> IsInstalled(ThirdPartyToolSetupInfo tool);
        Task<bool> IsInstallationValid(ThirdPartyToolSetupInfo tool);
        Task<bool> IsDownloadedZipValid(ThirdPartyToolSetupInfo tool, IUpdateSettings settings);

        Task RunConsole(ConsoleRunData runData);
        Task<bool> ConsoleExists(string targetPluginName);
        bool ConsoleExists_Sync(string targetPluginName);
        Task CloseConsole();
        void CloseConsole_Sync();
    }
}
