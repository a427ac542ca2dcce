// Stand-in for the Unity engine's player loop, not the engine. In Unity the player loads scenes and runs
// frames itself; here an example (doing the host's part) or a test does it through this class:
//   Player.LoadScene("Main", () => { /* the scene's objects */ });  Player.RunFrames(600);
// Frames are paced in real time at Application.targetFrameRate (60 when unset); Time.deltaTime is the
// real time between frames. Awaited tasks posted to the player's SynchronizationContext run each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    /// <summary>One draw call made from OnGUI in the last frame (nothing is rendered).</summary>
    public sealed class GuiDraw
    {
        public Rect rect;
        public string text;
        public Texture texture;
        public Color color;
    }

    public static class Player
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> loadedAssets = new List<Object>();
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<GuiDraw> drawn = new List<GuiDraw>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        private static readonly FrameContext context = new FrameContext();
        private static Stopwatch clock;
        private static double lastFrame;
        private static int sceneCount;
        internal static Scene activeScene;
        internal static readonly Scene keptScene = new Scene(-1, "DontDestroyOnLoad");

        /// <summary>Application.dataPath, the game's &lt;Game&gt;_Data folder (null: beside the running program).</summary>
        public static string DataPath { get; set; }

        /// <summary>Resources.Load reads here; by default &lt;Application.dataPath&gt;/Resources.</summary>
        public static string ResourcesFolder { get; set; }

        /// <summary>What OnGUI drew in the last frame.</summary>
        public static IReadOnlyList<GuiDraw> GuiDrawn => drawn;

        /// <summary>Unloads the scene loaded before (all but DontDestroyOnLoad objects), builds the new one and raises
        /// SceneManager.sceneLoaded. Objects made before the first scene belong to it.</summary>
        public static Scene LoadScene(string name, Action build = null)
        {
            EnsureStarted();
            if (activeScene.IsValid())
            {
                foreach (var go in objects.ToArray())
                    if (go.transform.parentValue == null && go.sceneValue.handle == activeScene.handle) DestroyNow(go);
            }
            activeScene = new Scene(++sceneCount, name);
            foreach (var go in objects)
                if (!go.sceneValue.IsValid()) go.sceneValue = activeScene;
            build?.Invoke();
            SceneManager.RaiseSceneLoaded(activeScene, LoadSceneMode.Single);
            return activeScene;
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        /// <summary>Runs frames until done() holds (checked after each frame) or maxFrames ran; tells which.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                Frame();
                if (done()) return true;
            }
            return false;
        }

        /// <summary>A prefab Resources.Load can find under path: outside the scene, it wakes only in its copies.</summary>
        public static GameObject AddPrefab(string path)
        {
            var go = new GameObject(System.IO.Path.GetFileName(path)) { isAsset = true };
            objects.Remove(go);
            prefabs[path] = go;
            return go;
        }

        /// <summary>Holds the key from the next frame on (GetKeyDown true in that frame), until ReleaseKey.</summary>
        public static void PressKey(KeyCode key) => Input.Press(key);

        public static void ReleaseKey(KeyCode key) => Input.Release(key);

        /// <summary>Calls OnApplicationQuit and destroys every object, as the player does when it closes.</summary>
        public static void Quit()
        {
            foreach (var c in Behaviours()) Call(c, "OnApplicationQuit");
            foreach (var go in objects.ToArray())
                if (go.transform.parentValue == null) DestroyNow(go);
            coroutines.Clear();
            pendingDestroy.Clear();
            activeScene = default(Scene);
        }

        private static void EnsureStarted()
        {
            if (clock == null)
            {
                clock = Stopwatch.StartNew();
                // The player touches Application first when it starts.
                Application.playerStarted = true;
            }
            context.mainThread = Thread.CurrentThread;
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>
        /// Unity runs FixedUpdate on its own fixed timestep and calls OnGUI once per GUI event,
        /// often several times a frame. This frame never calls FixedUpdate and calls OnGUI once.
        /// </summary>
        private static void Frame()
        {
            EnsureStarted();
            int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            double wait = lastFrame + 1.0 / rate - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = (float)Math.Min(now - lastFrame, 1.0 / 3);
            Time.time += Time.deltaTime;
            Time.frameCount++;
            lastFrame = now;
            Input.NextFrame();

            foreach (var c in Behaviours())
            {
                if (!c.live || c.started) continue;
                c.started = true;
                if (Call(c, "Start") is IEnumerator routine) StartCoroutine(c, routine);
            }
            foreach (var c in objects.ToArray().SelectMany(go => go.components.ToArray()))
            {
                if (!c.live || c.destroyed) continue;
                c.EngineFrame();
                if (c is MonoBehaviour && c.started) Call(c, "Update");
            }
            context.RunPosted();
            StepCoroutines(false);
            foreach (var c in Behaviours())
                if (c.live && c.started) Call(c, "LateUpdate");
            drawn.Clear();
            foreach (var c in Behaviours())
                if (c.live && c.started) Call(c, "OnGUI");
            StepCoroutines(true);

            foreach (var due in pendingDestroy.Where(p => p.Value <= Time.time).ToArray())
            {
                pendingDestroy.Remove(due);
                DestroyNow(due.Key);
            }
        }

        private static IEnumerable<MonoBehaviour> Behaviours() =>
            objects.ToArray().SelectMany(go => go.components.OfType<MonoBehaviour>().ToArray()).Where(c => !c.destroyed);

        internal static void Register(GameObject go)
        {
            go.sceneValue = activeScene;
            objects.Add(go);
        }

        internal static IEnumerable<T> Find<T>(bool includeInactive) where T : Object
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || go.transform.root.gameObject.isAsset || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T found) yield return found;
                foreach (var c in go.components.OfType<T>().ToArray()) yield return c;
            }
        }

        /// <summary>Brings each component of the tree up to date with its object's state: Awake once the object is
        /// active, OnEnable/OnDisable as it goes live or stops; coroutines end when the object goes inactive.</summary>
        internal static void Refresh(GameObject go)
        {
            if (go.destroyed) return;
            bool active = go.activeInHierarchy;
            foreach (var c in go.components.ToArray())
            {
                if (c.destroyed) continue;
                if (active && !c.awoken)
                {
                    c.awoken = true;
                    Call(c, "Awake");
                }
                bool live = active && !(c is Behaviour b && !b.enabled);
                if (live == c.live || c.destroyed) continue;
                c.live = live;
                if (live) c.EngineEnable();
                Call(c, live ? "OnEnable" : "OnDisable");
            }
            if (!active) StopCoroutines(co => ReferenceEquals(co.owner.owner, go));
            foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void DestroyLater(Object obj, float delay) =>
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                    foreach (var c in go.components.ToArray().Reverse()) Retire(c);
                    go.transform.parentValue?.children.Remove(go.transform);
                    objects.Remove(go);
                    go.destroyed = true;
                    break;
                case Transform t:
                    Debug.LogError($"Can't destroy Transform component of '{t.name}'. Destroy the game object instead.");
                    break;
                case Component c:
                    Retire(c);
                    c.owner.components.Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    loadedAssets.Remove(obj);
                    break;
            }
        }

        private static void Retire(Component c)
        {
            if (c.live)
            {
                c.live = false;
                Call(c, "OnDisable");
            }
            if (c.awoken) Call(c, "OnDestroy");
            c.destroyed = true;
            StopCoroutines(co => ReferenceEquals(co.owner, c));
        }

        internal static void KeepOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.sceneValue = keptScene;
        }

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = original.ShallowCopy();
                copy.destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(source, parent, map);
            root.name = source.name + "(Clone)";
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            // References between the original's own objects point at their copies, as in the engine.
            foreach (var c in map.Values.OfType<Component>())
                for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(c) is Object o && map.TryGetValue(o, out var mapped))
                            f.SetValue(c, mapped);
            Refresh(root);
            return original is GameObject ? root : map[original];
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag, activeValue = source.activeValue };
            map[source] = go;
            if (source.transform is RectTransform) go.UseRectTransform();
            go.transform.CopyFrom(source.transform);
            map[source.transform] = go.transform;
            go.transform.parentValue = parent;
            parent?.children.Add(go.transform);
            foreach (var c in source.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var copy = (Component)c.ShallowCopy();
                copy.ResetEngineState();
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children.ToArray()) CopyTree(child.gameObject, go.transform, map);
            return go;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine routine is null");
                return null;
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(Predicate<Coroutine> which)
        {
            foreach (var co in coroutines.Where(c => which(c)).ToArray())
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        /// <summary>Runs the coroutine to its next yield; a yielded IEnumerator runs nested first.</summary>
        private static void Step(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0)
                {
                    StopCoroutines(c => ReferenceEquals(c, co));
                    return;
                }
                var top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutines(c => ReferenceEquals(c, co));
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waiting = top.Current;
                co.yieldFrame = Time.frameCount;
                co.resumeAt = top.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
                return;
            }
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                bool ready = co.waiting is WaitForEndOfFrame
                    ? endOfFrame
                    : !endOfFrame && co.yieldFrame < Time.frameCount && IsOver(co);
                if (ready) Step(co);
            }
        }

        private static bool IsOver(Coroutine co)
        {
            switch (co.waiting)
            {
                case WaitForSeconds _: return Time.time >= co.resumeAt;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                // A yielded WaitForFixedUpdate lands here and resumes on the next frame after
                // Update. Unity resumes it after FixedUpdate instead.
                default: return true;
            }
        }

        /// <summary>Calls a message method (any access, declared on the type or a base) by name.</summary>
        internal static object Call(Component c, string method) => c is MonoBehaviour ? Invoke(c, FindMessage(c.GetType(), method, 0), null) : null;

        internal static bool Send(MonoBehaviour c, string method, object value)
        {
            var m = FindMessage(c.GetType(), method, 1) ?? FindMessage(c.GetType(), method, 0);
            if (m == null) return false;
            Invoke(c, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            return true;
        }

        private static object Invoke(Component c, MethodInfo m, object[] args)
        {
            if (m == null) return null;
            try
            {
                return m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        private static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            var key = new KeyValuePair<Type, string>(type, name + ":" + argCount);
            if (messages.TryGetValue(key, out var found)) return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
            return messages[key] = found;
        }

        /// <summary>The player's SynchronizationContext: work posted from any thread runs on the main thread each frame.</summary>
        private sealed class FrameContext : SynchronizationContext
        {
            private readonly Queue<KeyValuePair<SendOrPostCallback, object>> posted = new Queue<KeyValuePair<SendOrPostCallback, object>>();
            internal Thread mainThread;

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (posted) posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == mainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;

            internal void RunPosted()
            {
                int count;
                lock (posted) count = posted.Count;
                for (int i = 0; i < count; i++)
                {
                    KeyValuePair<SendOrPostCallback, object> work;
                    lock (posted) work = posted.Dequeue();
                    try
                    {
                        work.Key(work.Value);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
