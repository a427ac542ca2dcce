// Stand-in for the Unity engine's JsonUtility (UnityEngine.CoreModule), not the engine: its two calls, plain.
// Only the older brivavel folders call it, and nothing runs them: ToJson gives null, FromJson the default.
namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => null;

        public static T FromJson<T>(string json) => default;
    }
}
