// Stand-in for the Unity player loop: it holds the loaded objects, calls the scripts' messages by name,
// runs one frame a call and takes the host's input. The host registers scenes and prefabs as builders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

namespace UnityEngine
{
    public static class UnityPlayer
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroying = new List<Object>();
        internal static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();
        static List<Component> loading;
        internal static string scene, nextScene, click;
        public static readonly List<string> buttons = new List<string>(), labels = new List<string>();
        public static bool quit;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static GameObject RegisterPrefab(string path, Func<GameObject> build) => (GameObject)(prefabs[path] = new GameObject(build));

        // Starts afresh on a scene: everything loaded before is destroyed.
        public static void Begin(string sceneName)
        {
            destroying.AddRange(objects);
            DestroyPending();
            coroutines.Clear();
            Input.axis = 0;
            quit = false;
            LoadScene(sceneName);
        }

        public static void SetAxis(float value) => Input.axis = value;

        // The key is down for the next frame.
        public static void Press(KeyCode key) => Input.pressed.Add(key);

        public static void Type(string text) => EventSystem.current.currentSelectedGameObject?.GetComponent<TMP_InputField>()?.Type(text);

        public static void Click(string label) => click = label;

        /// <summary>
        /// Time.deltaTime is whatever is passed, 1/60 by default, not measured time. FixedUpdate
        /// and LateUpdate are never sent, and waiting coroutines resume after OnGUI, whereas Unity
        /// resumes them after Update.
        /// </summary>
        public static void Frame(float deltaTime = 1f / 60)
        {
            Time.deltaTime = deltaTime;
            Time.frameCount++;
            Input.down.Clear();
            Input.down.UnionWith(Input.pressed);
            Input.pressed.Clear();
            var live = Live().ToList();
            foreach (var c in live.Where(c => !c.started && Ready(c)))
            {
                c.started = true;
                Send(c, "Start");
            }
            Physics2D.Step(deltaTime);
            foreach (var c in live.Where(Ready))
            {
                Send(c, "Update");
            }
            buttons.Clear();
            labels.Clear();
            foreach (var c in live.Where(Ready))
            {
                // OnGUI is sent once a frame, while Unity sends it several times a frame, once for
                // each GUI event.
                Send(c, "OnGUI");
            }
            click = null;
            foreach (var co in coroutines.ToList())
            {
                if (!Step(co.owner, co.routine))
                {
                    coroutines.Remove(co);
                }
            }
            Physics2D.Triggers();
            DestroyPending();
            if (nextScene != null)
            {
                LoadScene(nextScene);
            }
        }

        internal static IEnumerable<Component> Live() => objects.ToList().SelectMany(o => o.components).Where(Ready);

        static bool Ready(Component c) => c.awake && !c.destroyed && c.gameObject.activeInHierarchy && (c is not Behaviour b || b.enabled);

        // Builds a scene or a prefab: its fields are set first, then its active components awake.
        internal static GameObject Load(Func<GameObject> build)
        {
            var outer = loading;
            loading = new List<Component>();
            var built = build();
            var list = loading;
            loading = outer;
            list.ForEach(Awake);
            return built;
        }

        internal static void Added(Component c)
        {
            if (loading != null)
            {
                loading.Add(c);
            }
            else
            {
                Awake(c);
            }
        }

        internal static void Wake(GameObject g)
        {
            if (loading == null)
            {
                g.components.ForEach(Awake);
                g.transform.children.ForEach(t => Wake(t.gameObject));
            }
        }

        static void Awake(Component c)
        {
            // Only Awake is sent here, not the OnEnable that Unity calls right after it.
            if (!c.awake && c.gameObject.activeInHierarchy)
            {
                c.awake = true;
                Send(c, "Awake");
            }
        }

        // Calls a message by name, as Unity does; an exception is logged and the frame goes on.
        internal static void Send(Component c, string message, params object[] args)
        {
            var key = (c.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                method = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                messages[key] = method = method?.GetParameters().Length == args.Length ? method : null;
            }
            try
            {
                method?.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (Step(owner, routine))
            {
                coroutines.Add((owner, routine));
            }
        }

        // Runs a coroutine to its next yield; a yielded web request holds it until the request is done.
        static bool Step(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner)
            {
                return false;
            }
            if (routine.Current is UnityWebRequestAsyncOperation operation && !operation.isDone)
            {
                return true;
            }
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return false;
            }
        }

        static void DestroyPending()
        {
            while (destroying.Count > 0)
            {
                var target = destroying[0];
                destroying.RemoveAt(0);
                // Only game objects are destroyed by this loop; other queued objects are just
                // taken off the list, whereas Unity's Destroy also removes a component.
                if (target is GameObject g)
                {
                    Destroy(g);
                }
            }
        }

        static void Destroy(GameObject g)
        {
            if (g.destroyed)
            {
                return;
            }
            foreach (var c in g.components)
            {
                if (c.awake)
                {
                    // Only OnDestroy is sent; Unity calls OnDisable first on scripts that are
                    // enabled.
                    Send(c, "OnDestroy");
                }
                c.destroyed = true;
            }
            g.destroyed = true;
            g.transform.children.ForEach(t => Destroy(t.gameObject));
            objects.Remove(g);
        }

        // Every root object that DontDestroyOnLoad doesn't keep is destroyed, then the scene's builder runs.
        static void LoadScene(string name)
        {
            nextScene = null;
            foreach (var g in objects.Where(g => g.transform.parent == null && !g.kept).ToList())
            {
                Destroy(g);
            }
            scene = name;
            Load(() =>
            {
                scenes[name]();
                return null;
            });
        }
    }
}
