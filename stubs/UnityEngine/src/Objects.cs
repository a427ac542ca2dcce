// Stand-in for the Unity engine (UnityEngine.CoreModule), not the engine: objects, components and their
// lifecycle as the project's code calls them. StandIn/Player.cs runs scenes and frames and calls the
// messages (Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy) by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public string name { get { return GetName(); } set { SetName(value); } }
        public HideFlags hideFlags { get; set; }

        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value;
        internal Object ShallowCopy() => (Object)MemberwiseClone();

        /// <summary>A destroyed object compares equal to null, as in the engine.</summary>
        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public static bool operator ==(Object x, Object y)
        {
            if (ReferenceEquals(x, null)) return !IsAlive(y);
            if (ReferenceEquals(y, null)) return !IsAlive(x);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Destroys at the end of the frame (or t seconds later).</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsAlive(obj)) Player.DestroyLater(obj, t);
        }

        public static void DestroyImmediate(Object obj) => Player.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target) => Player.KeepOnLoad(target);

        public static T Instantiate<T>(T original) where T : Object => (T)Player.Clone(original, null, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Player.Clone(original, parent, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Player.Clone(original, null, position, rotation);

        public static Object Instantiate(Object original) => Player.Clone(original, null, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Player.Clone(original, null, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Player.Find<T>(false).ToArray();

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Player.Find<T>(includeInactive).ToArray();

        /// <summary>
        /// sortMode is ignored in this stub, so InstanceID gives no sorting, unlike the engine.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>();

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();

        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();

        /// <summary>
        /// The runtime's identity hash can repeat between live objects, unlike the engine's
        /// instance IDs, which are unique among loaded objects.
        /// </summary>
        public int GetInstanceID() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformValue;
        internal bool activeValue = true;
        internal Scene sceneValue;
        /// <summary>A prefab added with Player.AddPrefab: outside every scene, never awake.</summary>
        internal bool isAsset;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transformValue = new Transform();
            Attach(transformValue);
            Player.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform => transformValue;
        public GameObject gameObject => this;
        public bool activeSelf => activeValue;
        public bool activeInHierarchy =>
            activeValue && !destroyed && (transformValue.parentValue == null ? !isAsset : transformValue.parentValue.gameObject.activeInHierarchy);
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here; the engine throws when the tag is not defined in
        /// the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Scene scene => transformValue.root.gameObject.sceneValue;

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (activeValue == value) return;
            activeValue = value;
            Player.Refresh(this);
        }

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            Player.Refresh(this);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
            if (component.NeedsRectTransform && !(transformValue is RectTransform)) UseRectTransform();
        }

        /// <summary>UI components live on a RectTransform, which takes the plain Transform's place.</summary>
        internal void UseRectTransform()
        {
            var old = transformValue;
            var rect = new RectTransform { owner = this };
            rect.CopyFrom(old);
            rect.parentValue = old.parentValue;
            if (old.parentValue != null) old.parentValue.children[old.parentValue.children.IndexOf(old)] = rect;
            rect.children.AddRange(old.children);
            foreach (var child in rect.children) child.parentValue = rect;
            components[components.IndexOf(old)] = rect;
            transformValue = rect;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && IsAlive(c));

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T found && IsAlive(c)) return found;
            return default(T);
        }

        public T[] GetComponents<T>() => components.Where(IsAlive).OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.Where(IsAlive).OfType<T>());
            foreach (var child in go.transformValue.children) Collect(child.gameObject, includeInactive, found);
        }

        /// <summary>
        /// Inactive objects on the way up are searched too; the engine's form without
        /// includeInactive skips inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transformValue; t != null; t = t.parentValue)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var c in components.OfType<MonoBehaviour>().ToArray())
                received |= Player.Send(c, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        /// <summary>
        /// This compares the whole name only; the engine also follows a path such as "Parent/Child"
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Player.Find<GameObject>(false).FirstOrDefault(go => go.name == name);

        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, whereas the engine throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Player.Find<GameObject>(false).Where(go => go.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal GameObject owner;
        // Lifecycle state the player keeps: Awake called, enabled and active (OnEnable called), Start called.
        internal bool awoken, live, started;

        public GameObject gameObject => owner;
        public Transform transform => owner?.transformValue;
        public string tag { get { return owner.tag; } set { owner.tag = value; } }

        internal override string GetName() => owner?.name;
        internal override void SetName(string value) => owner.name = value;
        internal virtual bool NeedsRectTransform => false;
        /// <summary>Per-frame work of an engine component (sound and video playback).</summary>
        internal virtual void EngineFrame() { }
        internal virtual void EngineEnable() { }

        internal void ResetEngineState()
        {
            awoken = live = started = false;
            destroyed = false;
        }

        public bool CompareTag(string tag) => owner.CompareTag(tag);
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public void SendMessage(string methodName) => owner.SendMessage(methodName);
        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            owner.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (owner != null) Player.Refresh(owner);
            }
        }

        public bool isActiveAndEnabled => live;
    }

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => Player.StopCoroutines(co => ReferenceEquals(co, routine));

        public void StopCoroutine(IEnumerator routine) => Player.StopCoroutines(co => co.stack.Contains(routine));

        public void StopAllCoroutines() => Player.StopCoroutines(co => ReferenceEquals(co.owner, this));

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    /// <summary>Resumes the coroutine once this many seconds of Time.time have passed.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A running coroutine: a stack of iterators (a yielded IEnumerator runs nested).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waiting;
        internal float resumeAt;
        internal int yieldFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
        }

        public Transform parent { get { return parentValue; } set { SetParent(value, true); } }
        public Transform root => parentValue == null ? this : parentValue.root;
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Only direct children with a matching name are found here; the engine also follows a path
        /// such as "a/b" down the hierarchy.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var pos = position;
            var rot = rotation;
            parentValue?.children.Remove(this);
            parentValue = p;
            p?.children.Add(this);
            // Only world position and rotation are kept here; the engine also changes localScale
            // to keep the world scale.
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
            Player.Refresh(gameObject);
        }

        public Vector3 position
        {
            get { return parentValue == null ? localPosition : parentValue.TransformPoint(localPosition); }
            set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentValue == null ? localRotation : parentValue.rotation * localRotation; }
            set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }

        public Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentValue == null ? p : parentValue.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = parentValue == null ? point : parentValue.InverseTransformPoint(point);
            p = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        /// <summary>
        /// Here this is read and written as localPosition. In the engine it is the pivot's offset
        /// from the anchor reference point, so the two differ unless anchors and pivot line up.
        /// </summary>
        public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }

        /// <summary>With equal anchors the size is the sizeDelta; anchors apart add the parent's share.</summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            // The parent's sizeDelta stands in for its size here; the engine uses the parent's
            // rect size, which differs from sizeDelta when the parent's anchors are apart.
            var parentSize = (parentValue as RectTransform)?.sizeDelta ?? Vector2.zero;
            var d = sizeDelta;
            if (axis == Axis.Horizontal) d.x = size - parentSize.x * (anchorMax.x - anchorMin.x);
            else d.y = size - parentSize.y * (anchorMax.y - anchorMin.y);
            sizeDelta = d;
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (!(other is RectTransform r)) return;
            anchorMin = r.anchorMin;
            anchorMax = r.anchorMax;
            pivot = r.pivot;
            sizeDelta = r.sizeDelta;
        }
    }
}
