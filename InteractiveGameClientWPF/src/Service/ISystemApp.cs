/*
 * Checks, by a list of names, whether an app is installed and where, with an explicit
 * installed-list load and a cache clear.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Service
{
    public interface ISystemApp
    {
        Task<bool> IsAppInstalled(List<string> names);
        Task<string> GetAppInstalledPath(List<string> names);

        void ClearCache();
        Task LoadInstalledAppList();
    }
}
