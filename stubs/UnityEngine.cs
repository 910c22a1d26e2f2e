// Stand-in for the Unity engine (UnityEngine): objects with components in a transform tree, coroutines that the
// host steps a frame at a time, and the placeholder asset bundle, which hands out blank assets. The audio device
// only prints what it plays.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Unity.Netcode;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// In this stub a component given here stays in place, and a GameObject leaves at once;
        /// Unity removes either one at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.Remove();
            }
        }

        /// <summary>The components of that type on every live, active object.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.live.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        }

        /// <summary>A copy of the prefab and of its children and components.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            // Unlike Unity, the copy keeps the original's name without a (Clone) suffix, and its
            // components' Awake does not run.
            return original.Copy(null);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform));
            live.Add(this);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds the component and runs its Awake.</summary>
        public Component AddComponent(Type type)
        {
            Component component = Attach(type);
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal void Remove()
        {
            live.Remove(this);
            foreach (Transform child in transform)
            {
                child.gameObject.Remove();
            }
            transform.SetParent(null);
        }

        internal GameObject Copy(Transform parent)
        {
            var copy = new GameObject(name, transform.GetType()) { activeSelf = activeSelf };
            copy.transform.SetParent(parent, false);
            CopyFields(transform, copy.transform);
            foreach (Component component in components.Where(c => !(c is Transform)))
            {
                CopyFields(component, copy.Attach(component.GetType()));
            }
            foreach (Transform child in transform)
            {
                child.gameObject.Copy(copy.transform);
            }
            return copy;
        }

        // Values and references to assets are copied; the tree's own links and any other object the component
        // makes for itself (a NetworkVariable, a list) stay the copy's own.
        static void CopyFields(Component from, Component to)
        {
            for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type kind = field.FieldType;
                    // Unity copies only serialized fields and points references within the copied
                    // tree at the copies. This copies every such field, private ones too, and
                    // leaves references to the original's components as they were.
                    if (kind.IsValueType || kind == typeof(string) || typeof(Object).IsAssignableFrom(kind) && !typeof(Transform).IsAssignableFrom(kind))
                    {
                        field.SetValue(to, field.GetValue(from));
                    }
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }

        public void SetAsLastSibling()
        {
            Transform p = parent;
            SetParent(p);
        }

        /// <summary>The direct child of that name.</summary>
        public Transform Find(string n)
        {
            // Unity also reads a path of names split by slashes; this stub matches one direct
            // child only.
            return _children.FirstOrDefault(c => c.gameObject.name == n);
        }

        public IEnumerator GetEnumerator()
        {
            return _children.ToList().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }

        /// <summary>
        /// Unity's rect starts at minus the pivot times the size and follows stretched anchors;
        /// this one always starts at zero and takes sizeDelta as its size.
        /// </summary>
        public Rect rect => new Rect(0f, 0f, sizeDelta.x, sizeDelta.y);
    }

    public class MonoBehaviour : Component
    {
        static readonly List<Routine> _running = new List<Routine>();

        /// <summary>Runs the routine up to its first yield; RunFrame goes on with it.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            var running = new Routine(routine);
            if (running.Step())
            {
                _running.Add(running);
            }
        }

        /// <summary>One frame: the clock moves on and each coroutine whose wait is over runs to its next yield.
        /// True while any coroutine still runs.</summary>
        public static bool RunFrame()
        {
            Time.time += Time.deltaTime;
            foreach (Routine routine in _running.ToList())
            {
                if (routine.resumeAt <= Time.time && !routine.Step())
                {
                    _running.Remove(routine);
                }
            }
            return _running.Count > 0;
        }

        class Routine
        {
            readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
            public float resumeAt;

            public Routine(IEnumerator routine)
            {
                _stack.Push(routine);
            }

            // A nested IEnumerator runs in place; null waits a frame, WaitForSeconds its time.
            public bool Step()
            {
                while (_stack.Count > 0)
                {
                    IEnumerator top = _stack.Peek();
                    if (!top.MoveNext())
                    {
                        _stack.Pop();
                        continue;
                    }
                    if (top.Current is IEnumerator nested)
                    {
                        _stack.Push(nested);
                        continue;
                    }
                    resumeAt = Time.time + (top.Current is WaitForSeconds wait ? wait.seconds : 0f);
                    return true;
                }
                return false;
            }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        /// <summary>
        /// This stub uses a fixed step; Unity measures each frame.
        /// </summary>
        public static float deltaTime => 0.02f;

        public static float time { get; internal set; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    public class AudioClip : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
    }

    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            Console.WriteLine($"sound: {clip.name} at volume {volumeScale.ToString("0.##", CultureInfo.InvariantCulture)}");
        }
    }

    public class ParticleSystem : Component
    {
        // Unity's default emission: 10 particles a second.
        float _rateOverTime = 10f;

        public EmissionModule emission => new EmissionModule(this);

        public struct EmissionModule
        {
            readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system)
            {
                _system = system;
            }

            public float rateOverTimeMultiplier
            {
                get => _system._rateOverTime;
                set => _system._rateOverTime = value;
            }
        }
    }

    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            // Unity reads and loads the bundle; this only checks that the file exists.
            return File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null;
        }

        /// <summary>The placeholder bundle holds no art: each asset comes back blank, named after its file. An
        /// Item comes with a blank prefab holding a NetworkObject, kept out of the scene as prefabs are.</summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = Path.GetFileNameWithoutExtension(name);
            if (asset is Item item)
            {
                item.spawnPrefab = new GameObject(asset.name, typeof(NetworkObject));
                item.spawnPrefab.SetActive(false);
            }
            return asset;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x + b.x, a.y + b.y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1f, 1f, 1f);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Cos(float f)
        {
            return (float)Math.Cos(f);
        }

        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }
    }

    public static class Random
    {
        static readonly System.Random _random = new System.Random();

        /// <summary>From min up to, not including, max.</summary>
        public static int Range(int min, int max)
        {
            return _random.Next(min, max);
        }
    }

    public class Canvas : Component
    {
        /// <summary>The top canvas of the tree this one is in.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    root = t.GetComponent<Canvas>() ?? root;
                }
                return root;
            }
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
    }
}
