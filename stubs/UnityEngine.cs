// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement): not
// Unity itself, only the members that src/ calls, plus those marked [host] that the host's part
// (example/, tests) needs. Scenes, objects, transforms and the message calls (Awake, OnEnable,
// OnDisable, Update, LateUpdate) work plainly in memory; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal bool destroyed;
        public virtual string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Live(a), Live(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        private static Object Live(Object value) => (object)value == null || value.destroyed ? null : value;
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Works only on a GameObject: a component as original fails the cast here, where Unity
        /// clones the component's whole object and returns the copied component.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)(Object)Clone((GameObject)(Object)original);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject copy = Clone((GameObject)(Object)original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return (T)(Object)copy;
        }

        /// <summary>
        /// Destroys at once and only a GameObject: its behaviours get OnDisable but never
        /// OnDestroy, and a component as target fails the cast, whereas Unity destroys after the
        /// current Update loop, sends OnDestroy and can remove a single component.
        /// </summary>
        public static void Destroy(Object target)
        {
            GameObject gameObject = (GameObject)target;
            if (gameObject == null) return;
            GameObject[] tree = gameObject.GetComponentsInChildren<Transform>(true).Select(each => each.gameObject).ToArray();
            foreach (GameObject each in tree) each.destroyed = true;
            gameObject.Refresh();
            foreach (GameObject each in tree)
            {
                foreach (Component component in each.components) component.destroyed = true;
                all.Remove(each);
            }
            if (gameObject.transform.parentTransform != null) gameObject.transform.parentTransform.children.Remove(gameObject.transform);
        }

        /// <summary>[host] Keeps a root object across scene loads.</summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).home = SceneManager.dontDestroyOnLoad;

        /// <summary>[host] The first enabled component of this type on an active object.</summary>
        public static T FindObjectOfType<T>() where T : Object =>
            all.Where(each => each.activeInHierarchy).SelectMany(each => each.components).OfType<T>()
                .FirstOrDefault(each => !(each is Behaviour) || (each as Behaviour).enabled);

        // Copies the whole hierarchy with the public fields of its components; a reference to an
        // object inside the hierarchy points at its copy, inside arrays and [Serializable] classes too.
        private static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, null, map);
            copy.name = original.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (!(pair.Key is Component) || pair.Key is Transform) continue;
                CopyFields(pair.Key, pair.Value, map);
                if (pair.Key is Behaviour) ((Behaviour)pair.Value).isEnabled = ((Behaviour)pair.Key).isEnabled;
            }
            copy.Refresh();
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { activeSelf = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (parent != null) copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components)
            {
                if (component is Transform) continue;
                var added = (Component)Activator.CreateInstance(component.GetType());
                added.gameObject = copy;
                copy.components.Add(added);
                map[component] = added;
            }
            foreach (Transform child in source.transform.children) CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            // Only public instance fields are copied, NonSerialized ones too; Unity's cloning also
            // copies private fields marked SerializeField and skips those marked NonSerialized.
            foreach (FieldInfo field in source.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                field.SetValue(target, Remap(field.GetValue(source), map));
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object copy;
            if (value is Object) return map.TryGetValue((Object)value, out copy) ? copy : value;
            if (value is Array)
            {
                var array = (Array)((Array)value).Clone();
                for (int index = 0; index < array.Length; index++) array.SetValue(Remap(array.GetValue(index), map), index);
                return array;
            }
            if (value == null || value is string || !value.GetType().IsClass || !value.GetType().IsSerializable) return value;
            object instance = Activator.CreateInstance(value.GetType());
            CopyFields(value, instance, map);
            return instance;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneRecord home = SceneManager.active;
        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        /// <summary>[host] An asset, as a loaded bundle holds it: active or not, it never wakes or
        /// runs, and is only copied.</summary>
        public bool asset { get; set; }

        /// <summary>[host] A new active root object in the active scene.</summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            all.Add(this);
        }

        internal bool activeInHierarchy => !destroyed && activeSelf && !asset &&
            (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy);

        public Scene scene
        {
            get
            {
                Transform root = transform;
                while (root.parentTransform != null) root = root.parentTransform;
                return new Scene(root.gameObject.home);
            }
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            Refresh();
        }

        /// <summary>[host]</summary>
        public T AddComponent<T>() where T : Component
        {
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            components.Add(component);
            if (component is Behaviour) (component as Behaviour).Sync();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        // Brings every behaviour below this object up to date with its active and enabled state.
        internal void Refresh()
        {
            foreach (Behaviour behaviour in GetComponentsInChildren<Behaviour>(true)) behaviour.Sync();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true, awoken, live;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; Sync(); }
        }

        // Awake once, when the object is first active; OnEnable or OnDisable when the active and
        // enabled state turns.
        internal void Sync()
        {
            bool active = gameObject.activeInHierarchy;
            // Start is never sent in this stub; Unity calls it once, before the first Update of an
            // enabled behaviour.
            if (active && !awoken) { awoken = true; Send("Awake"); }
            bool running = active && isEnabled;
            if (running == live) return;
            live = running;
            Send(running ? "OnEnable" : "OnDisable");
        }

        internal void Send(string message)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null) method.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Behaviour { }

    public sealed class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = parent;
            if (parent != null) parent.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
            gameObject.Refresh();
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            Vector3 unscaled = Quaternion.Inverse(localRotation) * (local - localPosition);
            return new Vector3(unscaled.x / localScale.x, unscaled.y / localScale.y, unscaled.z / localScale.z);
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        internal Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v + 2w(u x v) + 2u x (u x v), with u the vector part.
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        // Turns +Z onto forward and +Y toward upwards, in Unity's left-handed convention.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized, r = Vector3.Cross(upwards, f).normalized, u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z, s;
            if (trace > 0f)
            {
                s = (float)Math.Sqrt(trace + 1f) * 2f;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, .25f * s);
            }
            if (r.x > u.y && r.x > f.z)
            {
                s = (float)Math.Sqrt(1f + r.x - u.y - f.z) * 2f;
                return new Quaternion(.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                s = (float)Math.Sqrt(1f + u.y - r.x - f.z) * 2f;
                return new Quaternion((u.x + r.y) / s, .25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            s = (float)Math.Sqrt(1f + f.z - r.x - u.y) * 2f;
            return new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, .25f * s, (r.y - u.x) / s);
        }
    }

    public static class Mathf
    {
        public const float Rad2Deg = (float)(180.0 / Math.PI);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Abs(int value) => Math.Abs(value);
        public static float Sqrt(float value) => (float)Math.Sqrt(value);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Exp(float power) => (float)Math.Exp(power);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }

        /// <summary>[host] One frame: advances time, then calls Update, then LateUpdate, on every
        /// enabled behaviour of the active objects in the loaded scenes and in DontDestroyOnLoad.</summary>
        public static void Step(float seconds)
        {
            // Scaled and unscaled time advance alike, as though Time.timeScale were always 1.
            time += seconds;
            unscaledTime += seconds;
            unscaledDeltaTime = seconds;
            Behaviour[] running = Object.all.Where(each => each.scene.isLoaded)
                .SelectMany(each => each.components).OfType<Behaviour>().ToArray();
            foreach (string message in new[] { "Update", "LateUpdate" })
                foreach (Behaviour behaviour in running)
                    if (behaviour.live) behaviour.Send(message);
        }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
    }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>[host] A blank texture.</summary>
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color cyan => new Color(0f, 1f, 1f, 1f);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public static class Gizmos
    {
        public static Color color;
        /// <summary>
        /// Prints a line for each call instead of drawing in the Scene view.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) => Console.WriteLine("[Gizmo] " + color + " wire sphere " + center + " r=" + radius);
        public static void DrawLine(Vector3 from, Vector3 to) => Console.WriteLine("[Gizmo] " + color + " line " + from + " -> " + to);
    }

    public static class Debug
    {
        /// <summary>
        /// The context object is ignored; Unity highlights it in the Hierarchy window when the
        /// message is clicked in the Console.
        /// </summary>
        public static void Log(object message, Object context) => Console.WriteLine("[Log] " + message);
        public static void LogWarning(object message, Object context) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message, Object context) => Console.WriteLine("[Error] " + message);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrderAttribute : Attribute
    {
        /// <summary>
        /// The order is ignored: Time.Step calls behaviours in the order their objects and
        /// components were added, where Unity sorts script calls by this value.
        /// </summary>
        public DefaultExecutionOrderAttribute(int order) { }
    }
}

namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        public Texture texture;
        public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
    }
}

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneRecord
    {
        public string name;
        public bool isLoaded = true;
    }

    public struct Scene
    {
        internal readonly SceneRecord record;
        internal Scene(SceneRecord record) { this.record = record; }
        public string name => record == null ? null : record.name;
        public bool isLoaded => record != null && record.isLoaded;
    }

    public static class SceneManager
    {
        private static readonly List<SceneRecord> loaded = new List<SceneRecord>();
        internal static readonly SceneRecord dontDestroyOnLoad = new SceneRecord { name = "DontDestroyOnLoad" };
        internal static SceneRecord active;

        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);
        /// <summary>
        /// Takes any object and never checks the scene, whereas Unity moves only root objects into
        /// a loaded scene.
        /// </summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.home = scene.record;

        /// <summary>[host] Unloads the loaded scenes, destroying their objects but not the
        /// DontDestroyOnLoad ones, and makes the new scene the active one.</summary>
        public static void LoadScene(string sceneName)
        {
            // Unloading and loading happen at once here; Unity loads the scene in the next frame
            // and reports an error for a scene missing from the build settings.
            foreach (GameObject root in Object.all.Where(each => each.transform.parentTransform == null && loaded.Contains(each.home)).ToArray())
                Object.Destroy(root);
            foreach (SceneRecord scene in loaded) scene.isLoaded = false;
            loaded.Clear();
            active = new SceneRecord { name = sceneName };
            loaded.Add(active);
        }
    }
}
