using System;
using System.Linq;
using System.Text;
using UnityEngine;

namespace ModHelperUnity.Utilities
{
    /// <summary>
    /// Utils for GameObject methods
    /// </summary>
    public static class GameObjectUtils
    {
        /// <summary>
        /// Find closes object on the scene and return instance
        /// </summary>
        /// <typeparam name="T">Type of target objects</typeparam>
        /// <param name="pos">Position for check distance to objects</param>
        /// <param name="filter">Filter for objects (for expample check by flag IsVisible or other)</param>
        /// <param name="log">Log action (debug only)</param>
        public static T GetClosestObject<T>(Vector3 pos, Func<T, bool> filter, Action<string> log)
            where T : MonoBehaviour
        {
            // SortMode.None skips sorting because only the minimum distance matters. Inactive
            // objects are excluded by default.
            T[] all = UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);
            int allLength = all.Length;

            log?.Invoke($"GetClosestObject found {allLength}");

            // Null is returned when nothing is found and also when the filter rejects everything.
            if (allLength == 0)
                return null;

            if (filter != null)
            {
                all = all.Where(filter).ToArray();
                allLength = all.Length;
                log?.Invoke($"GetClosestObject filtered size {allLength}");
            }

            if (allLength == 0)
                return null;
            if (allLength == 1)
                return all[0];

            T closestObj = all[0];
            // Squared distances give the same ordering as real distances without a square root. On
            // a tie the earlier array element is kept.
            float d = (pos - closestObj.transform.position).sqrMagnitude;
            for (int i = 1; i < allLength; ++i)
            {
                T c = all[i];
                float d2 = (pos - c.transform.position).sqrMagnitude;
                if (d2 < d)
                {
                    closestObj = c;
                    d = d2;
                }
            }
            return closestObj;
        }

        /// <summary>
        /// Get object names with exender typework
        /// </summary>
        /// <typeparam name="T">Type of target objects</typeparam>
        /// <param name="log">Log action (debug only)</param>
        public static void DebugFindAndPrintAllObjects<T>(Action<string> log)
            where T : MonoBehaviour
        {
            // Unlike FindObjectsByType, this also lists inactive objects and loaded assets.
            var objects = Resources.FindObjectsOfTypeAll<T>();
            var names = new StringBuilder("--- Found object list (names) ---\n");
            foreach (var o in objects)
                names.AppendLine(o.name);

            log?.Invoke(names.ToString());
        }

        /// <summary>
        /// Load object list by path with exender typework
        /// </summary>
        /// <typeparam name="T">Type of target objects</typeparam>
        /// <param name="resourcePath">Path to objects (inside assets folder)</param>
        /// <param name="replaceSpaces">Replace spaces to _</param>
        /// <param name="log">Log action (debug only)</param>
        public static void DebugLoadAndPrintAllObjects<T>(string resourcePath, bool replaceSpaces, Action<string> log)
            where T : MonoBehaviour
        {
            // resourcePath is relative to a Resources folder.
            var objectsLoad = Resources.LoadAll<T>(resourcePath);
            var names = new StringBuilder("\n--- Loaded object list (path) ---\n");
            foreach (var p in objectsLoad)
            {
                string name = replaceSpaces ? p.name.Replace(" ", "_") : p.name;
                names.AppendLine(name);
            }

            log?.Invoke(names.ToString());
        }
    }
}
