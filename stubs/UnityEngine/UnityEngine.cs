// A plain stand-in for the Unity engine, which can't be had here. It holds only the
// members that the project's code calls, each behaving as Unity's does, and Engine,
// which runs the scene's frames and presses its buttons as Unity's player would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

    public class Component {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public AudioSource audio { get { return gameObject.audio; } }
    }

    public class Transform : Component {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent {
            // Setting a parent only adds to the new parent's children; Unity's Transform.parent
            // also has a getter and moves the child out of its former parent.
            set { value.children.Add(this); }
        }

        public Transform GetChild(int index) {
            return children[index];
        }
    }

    // There is no sound device here: the sources play silently.
    public class AudioSource : Component {
        public void Play() {
        }

        public void Stop() {
        }
    }

    public class GUIText : Component {
        public string text;
    }

    public class TextAsset {
        public TextAsset(string text) {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public class MonoBehaviour : Component {
        internal bool started;

        public void StartCoroutine(IEnumerator routine) {
            if (routine.MoveNext()) {
                Engine.coroutines.Add((this, routine));
            }
        }

        // Unity calls a behaviour's OnEnable, Start and Update by name, private or not.
        internal void Call(string message) {
            MethodInfo method = GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null) {
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
        }
    }

    public class GameObject {
        public string name;
        internal bool active = true;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public Transform transform { get; private set; }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public GUIText guiText { get { return GetComponent<GUIText>(); } }

        public static GameObject Find(string name) {
            return Engine.objects.Find(o => o.active && o.name == name);
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type) {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Only OnEnable is called here; Unity also calls Awake first when the component is
            // added to an active object.
            if (active && component is MonoBehaviour behaviour) {
                behaviour.Call("OnEnable");
            }
            return component;
        }

        public T GetComponent<T>() where T : Component {
            foreach (Component component in components) {
                if (component is T found) {
                    return found;
                }
            }
            return null;
        }

        public void SetActive(bool value) {
            if (active == value) {
                return;
            }
            active = value;
            // Only this object's flag changes and no OnDisable is called, unlike Unity, where
            // deactivating also sends OnDisable and makes children inactive in the hierarchy, so
            // Find and Update skip them.
            foreach (Component component in components.ToArray()) {
                if (component is MonoBehaviour behaviour) {
                    if (value) {
                        behaviour.Call("OnEnable");
                    } else {
                        Engine.coroutines.RemoveAll(c => c.owner == behaviour);
                    }
                }
            }
        }
    }

    public static class Time {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Random {
        private static System.Random random = new System.Random();

        public static void InitState(int seed) {
            random = new System.Random(seed);
        }

        // As Unity's: max is left out.
        public static int Range(int min, int max) {
            return random.Next(min, max);
        }
    }

    public static class Input {
        public static bool GetButton(string name) {
            return Engine.held.Contains(name);
        }

        public static bool GetButtonDown(string name) {
            return Engine.down.Contains(name);
        }
    }

    // Kept in memory, for as long as the program runs.
    public static class PlayerPrefs {
        private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key) {
            return ints.GetValueOrDefault(key);
        }

        public static void SetInt(string key, int value) {
            ints[key] = value;
        }
    }

    // Unity's player: the scene, its frames and its buttons.
    public static class Engine {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines =
            new List<(MonoBehaviour owner, IEnumerator routine)>();
        internal static readonly HashSet<string> held = new HashSet<string>();
        internal static readonly HashSet<string> down = new HashSet<string>();

        // An empty scene at time 0 with no button held.
        public static void Clear() {
            objects.Clear();
            coroutines.Clear();
            held.Clear();
            down.Clear();
            Time.time = 0;
            Time.deltaTime = 0;
        }

        // A button goes down (and is down for the next frame only) or up.
        public static void SetButton(string name, bool pressed) {
            if (!pressed) {
                held.Remove(name);
            } else if (held.Add(name)) {
                down.Add(name);
            }
        }

        public static void Frame(float delta) {
            Time.deltaTime = delta;
            Time.time += delta;
            var running = coroutines.ToArray();
            foreach (GameObject o in objects.ToArray()) {
                foreach (Component component in o.components.ToArray()) {
                    if (o.active && component is MonoBehaviour behaviour) {
                        if (!behaviour.started) {
                            behaviour.started = true;
                            behaviour.Call("Start");
                        }
                        behaviour.Call("Update");
                    }
                }
            }
            foreach (var coroutine in running) {
                if (coroutines.Contains(coroutine) && !coroutine.routine.MoveNext()) {
                    coroutines.Remove(coroutine);
                }
            }
            down.Clear();
        }
    }
}
