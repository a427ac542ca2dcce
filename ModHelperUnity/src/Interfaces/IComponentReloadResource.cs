/*
 * Contract for components that reload resources from image and settings files.
 */
using UnityEngine;

namespace ModHelperUnity.Interfaces
{
    public interface IComponentReloadResource
    {
        /// <summary>
        /// These defaults apply only to calls made through this interface type.
        /// </summary>
        void ReloadResource(string imagePath = "notify_background.data", string settingsPath = "notify_settings.data");
    }
}
