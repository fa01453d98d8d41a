// Stands in for the Unity engine (namespace UnityEngine and the empty ones the scripts import): the
// GameObject/Transform tree, components, MonoBehaviour messages and coroutines, the frame driver
// Engine.Step, Resources over the shipped folder, and the value types and helpers the scripts use.
// It renders nothing.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement { internal class _ { } }
namespace UnityEngine.Serialization { internal class _ { } }
namespace Unity.Mathematics { internal class _ { } }
namespace AOT { internal class _ { } }
namespace PathologicalGames { internal class _ { } }

namespace UnityEngine
{
    // Runs the frames: Start for behaviours not yet started, then FixedUpdate (once a frame), Update,
    // one step of every coroutine, LateUpdate, on the active objects under the live roots.
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new();
        internal static int frame;
        public static IReadOnlyList<GameObject> Roots => roots;

        public static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            var all = roots.ToArray().SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>()).ToList();
            foreach (var b in all)
                if (!b.started && b.Live) { b.started = true; b.Send("Start"); }
            foreach (var msg in new[] { "FixedUpdate", "Update" })
                foreach (var b in all) if (b.Live) b.Send(msg);
            foreach (var b in all) if (b.Live) b.StepCoroutines();
            foreach (var b in all) if (b.Live) b.Send("LateUpdate");
        }
    }

    public class Object
    {
        public virtual string name { get; set; } = "";

        // Clones a GameObject (or a component's GameObject) with its children and components. Public and
        // [SerializeField] fields are copied; references into the cloned tree point into the clone.
        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var src = original as GameObject ?? (original as Component).gameObject;
            var go = GameObject.CloneTree(src, map);
            foreach (var (a, b) in map)
                if (a is Component) CopyFields(a, b, map);
            go.name = src.name + "(Clone)";
            if (parent != null) go.transform.Relink(parent);
            if (go.activeInHierarchy) GameObject.Propagate(go, true);
            return (T)map[original];
        }

        static void CopyFields(Object a, Object b, Dictionary<Object, Object> map)
        {
            for (var t = a.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
                        f.SetValue(b, CopyValue(f.GetValue(a), map));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case UnityEventBase e: return e.Clone(map);
                case Array a:
                    var r = (Array)a.Clone();
                    for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map), i);
                    return r;
                case IList l when v.GetType().IsGenericType:
                    var n = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) n.Add(CopyValue(x, map));
                    return n;
                // Any other value is shared with the original, including plain class objects and
                // dictionaries. Unity's Instantiate instead gives the clone its own copy of a
                // serializable plain class and does not copy fields it cannot serialize.
                default: return v;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        bool active = true;

        // Starts as a root. A Transform subclass among the types (RectTransform) becomes its transform.
        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            Attach((Component)Activator.CreateInstance(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform), true));
            Engine.roots.Add(this);
            foreach (var c in components)
                if (!typeof(Transform).IsAssignableFrom(c)) AddComponent(c);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            Changed(was);
        }

        internal void Changed(bool was)
        {
            if (was != activeInHierarchy) Propagate(this, !was);
        }

        // The object's active-in-hierarchy state has just become `on`: Awake/OnEnable or OnDisable down the tree.
        internal static void Propagate(GameObject go, bool on)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray()) b.Activated(on);
            foreach (var t in go.transform.children.ToArray())
                if (t.gameObject.active) Propagate(t.gameObject, on);
        }

        Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (c is MonoBehaviour b && activeInHierarchy) b.Activated(true);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        // The object searched from counts whatever its own state (the scripts read a hidden button's
        // label); below it, inactive objects are skipped unless includeInactive.
        static void Collect<T>(GameObject go, bool all, List<T> list)
        {
            list.AddRange(go.components.OfType<T>());
            foreach (var t in go.transform.children)
                if (all || t.gameObject.activeSelf) Collect(t.gameObject, all, list);
        }

        // Builds the clone's objects and empty components (no messages yet), recording original -> clone.
        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform.GetType()) { active = src.active };
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components.Skip(1))
                map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var t in src.transform.children)
                CloneTree(t.gameObject, map).transform.Relink(go.transform);
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    // Position is local plus the parents' positions: no rotation or scale.
    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new();
        public Vector3 localPosition;

        public Transform parent => parentT;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetAsLastSibling() { if (parentT != null) { parentT.children.Remove(this); parentT.children.Add(this); } }

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.position + localPosition;
            set => localPosition = parentT == null ? value : value - parentT.position;
        }

        public void Translate(Vector3 translation) => localPosition = localPosition + translation;

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            bool was = gameObject.activeInHierarchy;
            var world = position;
            Relink(p);
            if (worldPositionStays) position = world;
            gameObject.Changed(was);
        }

        internal void Relink(Transform p)
        {
            if (p == parentT) return;
            if (parentT != null) parentT.children.Remove(this);
            else Engine.roots.Remove(gameObject);
            parentT = p;
            if (p != null) p.children.Add(this);
            else Engine.roots.Add(gameObject);
        }

        // Finds a descendant by a slash-separated path of names (inactive ones too); null when absent.
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }
    }

    public class MonoBehaviour : Component
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new();
        bool awoken;
        internal bool started;
        readonly List<(IEnumerator routine, int frame)> coroutines = new();

        internal bool Live => gameObject.activeInHierarchy;

        // Calls a message method by name, as Unity does; an exception is logged and swallowed.
        internal void Send(string msg)
        {
            var type = GetType();
            if (!messages.TryGetValue((type, msg), out var m))
            {
                for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(msg, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, msg)] = m;
            }
            try
            {
                if (m?.Invoke(this, null) is IEnumerator e) StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal void Activated(bool on)
        {
            if (!on)
            {
                Send("OnDisable");
                coroutines.Clear();
                return;
            }
            if (!awoken) { awoken = true; Send("Awake"); }
            Send("OnEnable");
        }

        // Runs the routine to its first yield now, then one step a frame from the next frame on (every
        // yield waits one frame). Deactivating the object stops its coroutines.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // An inactive object still runs the coroutine here, while Unity logs an error and does
            // not start it.
            if (Advance(routine)) coroutines.Add((routine, Engine.frame));
            // The returned handle carries nothing. Yielding it from another coroutine waits one
            // frame, not until the started routine ends as it does in Unity.
            return new Coroutine();
        }

        internal void StepCoroutines()
        {
            foreach (var c in coroutines.ToArray())
                if (c.frame < Engine.frame && coroutines.Contains(c) && !Advance(c.routine)) coroutines.Remove(c);
        }

        static bool Advance(IEnumerator routine)
        {
            try { return routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); return false; }
        }
    }

    public sealed class Coroutine { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// No Awake or OnEnable is sent to the new instance, unlike Unity's CreateInstance, which
        /// calls both.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture.name };
    }

    public class AnimationClip : Object { }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
    }

    // Load<Texture2D>("UI/cloth") reads UI/cloth.png (size from its header); LoadAll loads the JSON
    // asset files under a folder (see LoadAssets). Every asset is loaded once and then shared.
    public static class Resources
    {
        static readonly Dictionary<string, object> cache = new();
        static string folder;

        public static string Folder
        {
            get => folder ??= Path.Combine(AppContext.BaseDirectory, "Resources");
            set { folder = value; cache.Clear(); }
        }

        public static T Load<T>(string path) where T : Object
        {
            // Any type that a Texture2D cannot be cast to gives null here, whereas Unity loads any
            // asset type from the folder.
            if (!typeof(T).IsAssignableFrom(typeof(Texture2D))) return null;
            var file = Path.Combine(Folder, path + ".png");
            return (T)Cached(file, () => File.Exists(file) ? ReadPng(file) : null);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Folder, path);
            // Only ScriptableObjects described in the JSON files are found. Textures and other
            // assets under the folder are not, as they would be in Unity.
            return ((List<ScriptableObject>)Cached(dir, () => LoadAssets(dir))).OfType<T>().ToArray();
        }

        static object Cached(string key, Func<object> load) => cache.TryGetValue(key, out var v) ? v : cache[key] = load();

        static Texture2D ReadPng(string file)
        {
            var head = new byte[24];
            using (var s = File.OpenRead(file)) s.ReadExactly(head);
            // Width and height are the big-endian words at bytes 16 and 20, inside the PNG's IHDR
            // chunk. No pixels are read, so unlike Unity's, the texture has a size but no image
            // data.
            return new Texture2D(BinaryPrimitives.ReadInt32BigEndian(head.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(head.AsSpan(20)))
                { name = Path.GetFileNameWithoutExtension(file) };
        }

        // Each *.json file (recursively) is an array of assets: {"$type": class name, "name": unique
        // name, public fields...}. All assets are created first, then filled; fields typed as a
        // ScriptableObject (anywhere, also in lists and nested objects) hold asset names.
        static List<ScriptableObject> LoadAssets(string dir)
        {
            var stubs = typeof(ScriptableObject).Assembly;
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == stubs || a.GetReferencedAssemblies().Any(r => r.Name == stubs.GetName().Name))
                .SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(ScriptableObject))).ToLookup(t => t.Name);
            var raws = Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                    .SelectMany(f => JArray.Parse(File.ReadAllText(f)).Cast<JObject>()).ToList()
                : new List<JObject>();
            var byName = new Dictionary<string, ScriptableObject>();
            var assets = raws.Select(r =>
            {
                var so = ScriptableObject.CreateInstance(types[(string)r["$type"]].FirstOrDefault() ?? throw new JsonSerializationException($"No asset class {r["$type"]}"));
                byName.Add(so.name = (string)r["name"], so);
                return so;
            }).ToList();
            var json = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter(), new AssetName(byName) } });
            for (int i = 0; i < raws.Count; i++)
            {
                raws[i].Remove("$type");
                using var reader = raws[i].CreateReader();
                json.Populate(reader, assets[i]);
            }
            return assets;
        }

        class AssetName : JsonConverter
        {
            readonly Dictionary<string, ScriptableObject> byName;
            public AssetName(Dictionary<string, ScriptableObject> byName) => this.byName = byName;
            public override bool CanWrite => false;
            public override bool CanConvert(Type t) => typeof(ScriptableObject).IsAssignableFrom(t);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

            public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                var name = (string)reader.Value;
                return byName.TryGetValue(name, out var so) ? so : throw new JsonSerializationException($"No asset named '{name}' ({reader.Path})");
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public static class Random
    {
        static System.Random rng = new();
        public static void InitState(int seed) => rng = new System.Random(seed);
        public static int Range(int minInclusive, int maxExclusive) => minInclusive < maxExclusive ? rng.Next(minInclusive, maxExclusive) : minInclusive;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * (rng.Next(0x1000001) / (float)0x1000000);
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
    }

    public static class Input
    {
        /// <summary>
        /// No device is read: every button is up and every axis is 0, where Unity reports the
        /// player's input.
        /// </summary>
        public static bool GetMouseButton(int button) => false;
        public static float GetAxis(string axisName) => 0f;
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
    }

    // Nothing is ever stored (the scripts only read), so every key is absent.
    public static class PlayerPrefs
    {
        public static string GetString(string key, string defaultValue = "") => defaultValue;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new(1, 0, 0);
        public static Color green => new(0, 1, 0);
        public static Color blue => new(0, 0, 1);
        public static Color yellow => new(1, 0.92156863f, 0.015686275f);
        public static Color magenta => new(1, 0, 1);
        public static Color gray => new(0.5f, 0.5f, 0.5f);
        public static Color white => new(1, 1, 1);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        static byte B(float f) => (byte)MathF.Round(Mathf.Clamp(f, 0, 1) * 255);
        public static implicit operator Color32(Color c) => new(B(c.r), B(c.g), B(c.b), B(c.a));
    }

    public class SerializeField : Attribute { }

    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines = 3, int maxLines = 3) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
    }
}
