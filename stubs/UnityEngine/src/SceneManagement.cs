// Stand-in for the Unity engine's scene management, not the engine: a scene is a name and the objects made
// in it; Player.LoadScene loads one and raises sceneLoaded.
using System;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly int handle;
        private readonly string sceneName;

        internal Scene(int handle, string name)
        {
            this.handle = handle;
            sceneName = name;
        }

        public string name => sceneName;
        /// <summary>
        /// isLoaded and IsValid only check the handle, so a Scene value kept after another scene
        /// loads still reports true here; Unity reports false for an unloaded scene.
        /// </summary>
        public bool isLoaded => handle != 0;
        public bool IsValid() => handle != 0;

        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Player.objects.Where(go => go.transform.parentValue == null && go.sceneValue.handle == h).ToArray();
        }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => Player.activeScene;

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            foreach (var handler in sceneLoaded?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    ((UnityAction<Scene, LoadSceneMode>)handler)(scene, mode);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
