// Stand-in for the Unity engine: the frame loop, script messages, the start program's command protocol and the dump.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly ConcurrentQueue<Action> posts = new ConcurrentQueue<Action>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        internal static bool quitRequested;

        public static bool RealTime { get; set; }

        public static void Post(Action action)
        {
            posts.Enqueue(action);
        }

        public static void Step()
        {
            Time.frameCount++;
            Action action;
            while (posts.TryDequeue(out action))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (Component c in components.ToArray())
                {
                    if (c is MonoBehaviour && !c.started && c.enabledState && !c.destroyed)
                    {
                        c.started = true;
                        any = true;
                        Send(c, "Start");
                    }
                }
                if (!any)
                {
                    break;
                }
            }
            Component[] frame = components.ToArray();
            // FixedUpdate runs exactly once per frame here, in step with the fixed 0.02-second
            // clock, whereas Unity runs it as many times as the elapsed real time requires.
            SendUpdate(frame, "FixedUpdate");
            SendUpdate(frame, "Update");
            foreach (Component c in frame)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.coroutines.Count == 0 || mb.destroyed || !mb.gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Coroutine coroutine in mb.coroutines.ToArray())
                {
                    if (coroutine.Ready && !mb.destroyed && mb.gameObject.activeInHierarchy)
                    {
                        coroutine.Advance();
                    }
                }
                mb.coroutines.RemoveAll(co => co.done);
            }
            SendUpdate(frame, "LateUpdate");
            while (pendingDestroy.Count > 0)
            {
                Object[] pending = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in pending)
                {
                    DestroyNow(o);
                }
            }
            components.RemoveAll(c => c.destroyed);
        }

        static void SendUpdate(Component[] frame, string message)
        {
            foreach (Component c in frame)
            {
                if (c.started && c.enabledState && !c.destroyed)
                {
                    Send(c, message);
                }
            }
        }

        public static bool Command(string line)
        {
            string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || quitRequested)
            {
                return !quitRequested;
            }
            try
            {
                Execute(parts, line);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
            {
                Console.WriteLine("Bad command: " + line);
            }
            return !quitRequested && parts[0] != "quit";
        }

        static void Execute(string[] parts, string line)
        {
            switch (parts[0])
            {
                case "wait":
                    int frames = int.Parse(parts[1], CultureInfo.InvariantCulture);
                    var clock = Stopwatch.StartNew();
                    for (int i = 1; i <= frames && !quitRequested; i++)
                    {
                        Step();
                        int ahead = i * 20 - (int)clock.ElapsedMilliseconds;
                        if (RealTime && ahead > 0)
                        {
                            Thread.Sleep(ahead);
                        }
                    }
                    break;
                case "key":
                    KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), parts[2], true);
                    Input.SetKey(key, parts[1] == "down");
                    break;
                case "mouse":
                    Input.SetMouse(parts[1] == "down", new Vector3(
                        float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture), 0f));
                    break;
                case "pause":
                case "resume":
                    object[] args = { parts[0] == "pause" };
                    foreach (Component c in components.ToArray())
                    {
                        if (c.enabledState && !c.destroyed)
                        {
                            Send(c, "OnApplicationPause", typeof(bool), args);
                        }
                    }
                    break;
                case "dump":
                    Console.Write(Dump());
                    break;
                case "quit":
                    break;
                default:
                    Console.WriteLine("Unknown command: " + line);
                    break;
            }
        }

        public static void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null && Command(line))
            {
            }
        }

        public static string Dump()
        {
            var text = new StringBuilder();
            Camera camera = Camera.main;
            foreach (GameObject root in roots.ToArray())
            {
                Dump(text, root, 0, camera);
            }
            return text.ToString();
        }

        static void Dump(StringBuilder text, GameObject go, int depth, Camera camera)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            CultureInfo inv = CultureInfo.InvariantCulture;
            Vector3 p = go.transform.position;
            text.Append(' ', depth * 2).Append(go.name).AppendFormat(inv, " ({0:F2}, {1:F2})", p.x, p.y);
            Renderer renderer = go.GetComponent<Renderer>();
            if (camera != null && renderer != null && renderer.enabled)
            {
                Bounds b = renderer.bounds;
                if (b.size.x > 0f || b.size.y > 0f)
                {
                    Vector3 min = camera.WorldToScreenPoint(b.min), max = camera.WorldToScreenPoint(b.max);
                    text.AppendFormat(inv, " [{0:F0},{1:F0} - {2:F0},{3:F0}]", min.x, min.y, max.x, max.y);
                }
            }
            foreach (Component c in go.components)
            {
                foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    string value = f.FieldType == typeof(string) ? (string)f.GetValue(c) : null;
                    if (!string.IsNullOrEmpty(value))
                    {
                        text.Append(' ').Append(f.Name).Append("=\"").Append(value.Replace("\r", "\\r").Replace("\n", "\\n")).Append('"');
                    }
                }
            }
            text.Append('\n');
            foreach (Transform child in go.transform.children.ToArray())
            {
                Dump(text, child.gameObject, depth + 1, camera);
            }
        }

        public static void Reset()
        {
            foreach (Component c in components)
            {
                c.destroyed = true;
                if (c.owner != null)
                {
                    c.owner.destroyed = true;
                }
            }
            foreach (GameObject go in roots)
            {
                go.destroyed = true;
            }
            roots.Clear();
            components.Clear();
            pendingDestroy.Clear();
            Action ignored;
            while (posts.TryDequeue(out ignored))
            {
            }
            quitRequested = false;
            RealTime = false;
            Time.frameCount = 0;
            Input.Reset();
            Camera.all.Clear();
            PlayerPrefs.Reset();
        }

        // Lifecycle helpers used by the object model.

        internal static void Awaken(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            Behaviour b = c as Behaviour;
            if (b != null && b.enabledFlag && !b.enabledState && !b.destroyed && b.owner.activeInHierarchy)
            {
                b.enabledState = true;
                Send(b, "OnEnable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.destroyed || !b.awoken || !b.owner.activeInHierarchy)
            {
                return;
            }
            if (b.enabledFlag && !b.enabledState)
            {
                b.enabledState = true;
                Send(b, "OnEnable");
            }
            else if (!b.enabledFlag && b.enabledState)
            {
                b.enabledState = false;
                Send(b, "OnDisable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool active = go.activeInHierarchy;
            if (active && !wasActive)
            {
                Activate(go);
            }
            else if (!active && wasActive)
            {
                Deactivate(go);
            }
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (!c.destroyed && go.activeInHierarchy)
                {
                    Awaken(c);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Activate(child.gameObject);
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Disable(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Deactivate(child.gameObject);
            }
        }

        static void Disable(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                mb.StopAllCoroutines();
            }
            if (c.enabledState)
            {
                c.enabledState = false;
                Send(c, "OnDisable");
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if (go != null)
            {
                Deactivate(go);
                DestroyTree(go);
                go.transform.Attach(null);
                roots.Remove(go);
            }
            else if (component is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (component != null)
            {
                Disable(component);
                if (component.awoken)
                {
                    Send(component, "OnDestroy");
                }
                component.destroyed = true;
                component.owner.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c.awoken && !c.destroyed)
                {
                    Send(c, "OnDestroy");
                }
                c.destroyed = true;
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            go.destroyed = true;
        }

        /// <summary>
        /// Only objects reached through live components are found, so assets such as audio clips
        /// are never returned, whereas Unity's FindObjectsOfTypeAll also lists loaded assets.
        /// </summary>
        internal static T[] FindAll<T>(bool includeInactive) where T : Object
        {
            var found = new List<T>();
            if (typeof(T).IsAssignableFrom(typeof(GameObject)))
            {
                var seen = new HashSet<GameObject>();
                foreach (Component c in components)
                {
                    if (!c.destroyed && (includeInactive || c.owner.activeInHierarchy) && seen.Add(c.owner))
                    {
                        found.Add((T)(Object)c.owner);
                    }
                }
            }
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T && (includeInactive || c.owner.activeInHierarchy))
                {
                    found.Add((T)(Object)c);
                }
            }
            return found.ToArray();
        }

        // Delivers a message the Android side sends to the active GameObject of that name.
        internal static void SendMessageTo(string gameObjectName, string methodName, string message)
        {
            GameObject target = null;
            foreach (Component c in components)
            {
                if (c is Transform && !c.destroyed && c.owner.name == gameObjectName && c.owner.activeInHierarchy)
                {
                    target = c.owner;
                    break;
                }
            }
            if (target == null)
            {
                Debug.LogWarningFormat("SendMessage: object {0} not found!", gameObjectName);
                return;
            }
            foreach (Component c in target.components.ToArray())
            {
                if (c.destroyed)
                {
                    continue;
                }
                if (FindMessage(c.GetType(), methodName, typeof(string)) != null)
                {
                    Send(c, methodName, typeof(string), new object[] { message });
                }
                else
                {
                    Send(c, methodName);
                }
            }
        }

        internal static void Send(Component c, string message)
        {
            Send(c, message, null, null);
        }

        // Calls a script message found by name whatever its access, on the most derived class that declares it.
        static void Send(Component c, string message, Type argument, object[] args)
        {
            if (!(c is MonoBehaviour))
            {
                return;
            }
            MethodInfo method = FindMessage(c.GetType(), message, argument);
            if (method == null)
            {
                return;
            }
            try
            {
                // Any message that returns IEnumerator is run as a coroutine here, Update
                // included, whereas Unity allows this only for some messages such as Start and
                // reports an error for Update.
                IEnumerator routine = method.Invoke(c, args) as IEnumerator;
                if (routine != null)
                {
                    ((MonoBehaviour)c).StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        static MethodInfo FindMessage(Type type, string message, Type argument)
        {
            Dictionary<string, MethodInfo> cache;
            if (!messages.TryGetValue(type, out cache))
            {
                messages[type] = cache = new Dictionary<string, MethodInfo>();
            }
            string key = argument == null ? message : message + "(" + argument.Name + ")";
            MethodInfo found;
            if (cache.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (m.Name == message && !m.IsGenericMethodDefinition
                        && (argument == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType == argument))
                    {
                        found = m;
                        break;
                    }
                }
            }
            cache[key] = found;
            return found;
        }
    }
}
