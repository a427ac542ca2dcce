/*
 * Plugin contract that is handed a list of plugins already loaded.
 */
using System.Collections.Generic;

namespace jalterix
{
    public interface IPluginManager : IBasePlugin
    {
        void AddLoadedPlugins(List<IBasePlugin> plugins);
    }
}
