/*
 * Plugin contract that receives a Unity GameObject to add a script to.
 */
using UnityEngine;

namespace jalterix
{
    public interface IScriptPlugin : IBasePlugin
    {
        void AddScript(GameObject gameObject);
    }
}
