// Stand-in for the Unity engine, its UI, TextMeshPro and Localization: one scene, no layout, no rendering.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public virtual string name { get; set; }

        // Copies the hierarchy; references into it point at the copies.
        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            // Every field not marked NonSerialized is copied, private ones included, and values
            // other than objects, object arrays and UnityEvents are shared by reference; Unity
            // copies only serialized fields and duplicates serialized lists and classes. Awake
            // runs here on every copied MonoBehaviour, inactive ones too, while Unity skips
            // inactive objects.
            var map = new Dictionary<Object, Object>();
            var source = original as GameObject ?? (original as Component).gameObject;
            var copy = Copy(source, map);
            foreach (var pair in map.Where(p => p.Key is Component))
                for (var type = pair.Key.GetType(); type != typeof(Object); type = type.BaseType)
                    foreach (var field in type.GetFields(Fields | BindingFlags.DeclaredOnly).Where(f => !f.IsNotSerialized))
                        field.SetValue(pair.Value, Remap(field.GetValue(pair.Key), map));
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent);
            foreach (var behaviour in copy.GetComponentsInChildren<MonoBehaviour>())
                behaviour.Wake();
            return (T)map[original];
        }

        static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false) { activeSelf = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.components.Skip(1))
                map[component] = copy.Add((Component)Activator.CreateInstance(component.GetType(), true));
            foreach (var child in source.transform.children)
                Copy(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object[] array)
            {
                var copies = (Object[])array.Clone();
                for (int i = 0; i < copies.Length; i++)
                    copies[i] = (Object)Remap(copies[i], map);
                return copies;
            }
            if (value is Object obj)
                return map.TryGetValue(obj, out var copy) ? copy : obj;
            return value is Events.UnityEvent unityEvent ? unityEvent.Copy() : value;
        }

        public static void DestroyImmediate(Object obj) => Destroy(obj);

        /// <summary>
        /// Takes effect at once here, only detaching the object or removing the component, with no
        /// OnDestroy; Unity destroys at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
                gameObject.transform.Detach();
            else if (obj is Component component)
                component.gameObject.components.Remove(component);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public bool activeSelf { get; internal set; } = true;
        public Transform transform => (Transform)components[0];

        /// <summary>
        /// New objects get a RectTransform here, while Unity gives a plain Transform.
        /// </summary>
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            Add(new RectTransform());
            if (live)
                transform.SetParent(null);
        }

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// Only sets the flag here; in Unity, activating runs Awake and OnEnable on components not
        /// yet awoken.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Add((Component)Activator.CreateInstance(typeof(T), true));
            (component as MonoBehaviour)?.Wake();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>
        /// Includes inactive objects here; Unity's parameterless form skips them.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            GetComponents<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();
    }

    public class Component : Object
    {
        [NonSerialized] public GameObject gameObject;

        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class MonoBehaviour : Component
    {
        [NonSerialized] bool awoken;

        // Awake: once per component, any access.
        internal void Wake()
        {
            if (awoken)
                return;
            awoken = true;
            GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public class Transform : Component
    {
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [field: NonSerialized] public Transform parent { get; private set; }
        public Vector3 position;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public Transform Find(string path) => path.Split('/').Aggregate(this, (found, part) => found?.children.Find(child => child.name == part));

        /// <summary>
        /// On a root object this throws here for lack of a parent, whereas Unity reorders the
        /// scene's roots.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            parent.children.Remove(this);
            parent.children.Insert(index, this);
        }

        // No parent: a root of the scene.
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            // worldPositionStays is ignored and position is a plain field; Unity keeps the world
            // position by adjusting the local one.
            Detach();
            this.parent = parent;
            if (parent == null)
                SceneManager.roots.Add(gameObject);
            else
                parent.children.Add(this);
        }

        internal void Detach()
        {
            if (parent == null)
                SceneManager.roots.Remove(gameObject);
            else
                parent.children.Remove(this);
            parent = null;
        }
    }

    public class RectTransform : Transform { public Vector2 pivot, offsetMax; }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) => (this.x, this.y) = (x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    }

    public struct RectOffset { public int left, right; }

    public class SerializeField : Attribute { }

    public class Header : Attribute
    {
        public Header(string header) { }
    }

    // The stand-in bundle format (see the README).
    public class AssetBundle
    {
        readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var bundle = new AssetBundle();
            foreach (var element in XDocument.Load(new MemoryStream(binary)).Root.Elements())
            {
                var components = new List<(Component, XElement)>();
                var prefab = Read(element, components);
                foreach (var (component, data) in components)
                    foreach (var attribute in data.Attributes())
                    {
                        var field = component.GetType().GetField(attribute.Name.LocalName, Object.Fields);
                        field.SetValue(component, Parse(field.FieldType, attribute.Value, prefab.transform));
                    }
                bundle.prefabs[prefab.name] = prefab;
            }
            return bundle;
        }

        static GameObject Read(XElement element, List<(Component, XElement)> components)
        {
            var gameObject = new GameObject((string)element.Attribute("name"), false);
            foreach (var child in element.Elements())
                if (child.Name == "GameObject")
                    Read(child, components).transform.SetParent(gameObject.transform);
                else
                    components.Add((gameObject.Add((Component)Activator.CreateInstance(TypeNamed(child.Name.LocalName), true)), child));
            return gameObject;
        }

        // An object at a path below the prefab's root, a list of them, or text.
        static object Parse(Type type, string text, Transform root)
        {
            if (type.IsArray)
            {
                var paths = text.Split(',');
                var array = Array.CreateInstance(type.GetElementType(), paths.Length);
                for (int i = 0; i < paths.Length; i++)
                    array.SetValue(Parse(type.GetElementType(), paths[i], root), i);
                return array;
            }
            if (!typeof(Object).IsAssignableFrom(type))
                return text;
            var found = root.Find(text).gameObject;
            return type == typeof(GameObject) ? found : (object)found.components.First(type.IsInstanceOfType);
        }

        static Type TypeNamed(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).First(type => type.Name == name && typeof(Component).IsAssignableFrom(type));

        static Type[] Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (Exception) { return Type.EmptyTypes; }
        }

        public T LoadAsset<T>(string name) where T : Object => prefabs.TryGetValue(name, out var prefab) ? prefab as T : null;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name;

        public GameObject[] GetRootGameObjects() => SceneManager.roots.ToArray();
    }

    public static class SceneManager
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static Scene active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        /// <summary>
        /// Loads nothing and keeps every root here, only renaming the scene and raising sceneLoaded
        /// at once; Unity loads on a later frame and replaces the scene's objects.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            active.name = sceneName;
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        Action calls;

        public void AddListener(Action call) => calls += call;
        public void RemoveAllListeners() => calls = null;
        public void Invoke() => calls?.Invoke();
        internal UnityEvent Copy() => (UnityEvent)MemberwiseClone();
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour { public Events.UnityEvent onClick = new Events.UnityEvent(); }

    public class ScrollRect : MonoBehaviour { public RectTransform content; }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }
        public FitMode horizontalFit;
    }

    public class HorizontalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding;
        public float spacing;
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour { }
}

namespace UnityEngine.Localization.PropertyVariants
{
    public class GameObjectLocalizer : MonoBehaviour { }
}

namespace TMPro
{
    public class TMP_InputField : UnityEngine.MonoBehaviour { public string text = ""; }

    public class TextMeshProUGUI : UnityEngine.MonoBehaviour { public string text = ""; }
}
