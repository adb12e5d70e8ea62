// Stands in for the Unity engine, written for this game. EngineHost is NOT Unity API: it is the
// small entry that the Player and the tests use to boot the game, step frames with keys held, plug
// in a pad and quit. Besides, it runs the frame loop and sends the MonoBehaviour messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly HashSet<Object> queued = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static bool quitRequested;

        /// <summary>Application.Quit() was called.</summary>
        public static bool QuitRequested => quitRequested;
        /// <summary>Every Debug.Log/LogWarning/LogError/LogException line, as printed.</summary>
        public static event Action<string> Logged;

        /// <summary>
        /// Resets all engine state (objects, time, input, devices, application flags, asset caches),
        /// reads PlayerPrefs from the working folder, seeds Random, then runs the game's
        /// [RuntimeInitializeOnLoadMethod] methods in Unity's load-type order.
        /// </summary>
        public static void Start(Assembly game, params string[] args)
        {
            Invariant();
            // Objects left from an earlier boot count as destroyed (no messages are sent to them).
            foreach (var go in objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); pendingStart.Clear(); pendingDestroy.Clear(); queued.Clear();
            quitRequested = false;
            Time.Reset();
            Application.Reset(args ?? new string[0]);
            Screen.Reset();
            Cursor.visible = true; Cursor.lockState = CursorLockMode.None;
            Event.current = null;
            Input.Reset();
            AssetState.Reset();
            PlayerPrefs.Reload();
            // A fixed seed makes every boot draw the same random numbers; Unity seeds Random
            // differently on each run.
            Random.InitState(0);
            var methods = new List<(int order, MethodInfo method)>();
            foreach (var type in game.GetTypes())
                foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attribute = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attribute != null && m.GetParameters().Length == 0) methods.Add((Order(attribute.loadType), m));
                }
            methods.Sort((a, b) => a.order.CompareTo(b.order));
            foreach (var (_, m) in methods)
            {
                try { m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static int Order(RuntimeInitializeLoadType t)
        {
            switch (t)
            {
                case RuntimeInitializeLoadType.AfterAssembliesLoaded: return 1;
                case RuntimeInitializeLoadType.BeforeSceneLoad: return 3;
                default: return 4;
            }
        }

        /// <summary>Plugs in "xbox" (a Gamepad), "dualsense" (a DualSenseGamepadHID) or "joystick" (a generic HID joystick).</summary>
        public static void PlugIn(string pad) => Input.PlugIn(pad);

        /// <summary>
        /// One frame with these held: KeyCode names (Return, S, LeftArrow, Mouse0 ...) or controls of
        /// the plugged pad ("pad.buttonSouth", "pad.leftStick.left", "pad.dpad.up", "pad.trigger").
        /// </summary>
        public static void Frame(params string[] held)
        {
            Invariant();
            Time.BeginFrame();
            Input.Update(held ?? new string[0]);
            RunStarts();
            // Focus is sent once, as true, on the first frame; Unity sends it again with false or
            // true whenever the player window loses or regains focus.
            if (Time.frameCount == 1) Broadcast("OnApplicationFocus", true);
            Broadcast("Update");
            RunStarts();
            Broadcast("LateUpdate");
            PreCull();
            RunStarts();
            foreach (var e in Input.GuiEvents()) Gui(e);
            // Only the input events and one Repaint reach OnGUI; Unity's IMGUI also sends a Layout
            // event before each of them.
            Gui(new Event { type = EventType.Repaint });
            Event.current = null;
            ProcessDestroys();
            Time.EndFrame();
        }

        /// <summary>OnApplicationQuit to every behaviour, then OnDisable and OnDestroy, then PlayerPrefs.Save().</summary>
        public static void Quit()
        {
            Invariant();
            Broadcast("OnApplicationQuit", null, false);
            foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) QueueDestroy(go);
            ProcessDestroys();
            PlayerPrefs.Save();
        }

        internal static void RequestQuit() => quitRequested = true;
        internal static void Log(string line)
        {
            Console.Out.WriteLine(line);
            Logged?.Invoke(line);
        }

        static void Invariant()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        }

        static void RunStarts()
        {
            bool progress = true;
            while (progress && pendingStart.Count > 0)
            {
                progress = false;
                foreach (var m in pendingStart.ToArray())
                {
                    if (m.destroyed) { pendingStart.Remove(m); continue; }
                    if (!m.live || m.started) continue;
                    m.started = true;
                    pendingStart.Remove(m);
                    progress = true;
                    Send(m, "Start");
                }
            }
        }

        static void Broadcast(string message, object arg = null, bool startedOnly = true)
        {
            foreach (var m in behaviours.ToArray())
                if (!m.destroyed && (startedOnly ? m.live && m.started : m.awoken) && Find(m.GetType(), message) != null)
                    Send(m, message, arg);
        }

        static void PreCull()
        {
            if (Camera.onPreCull == null) return;
            foreach (var cam in Camera.allCameras)
                foreach (Camera.CameraCallback callback in Camera.onPreCull?.GetInvocationList() ?? new Delegate[0])
                {
                    try { callback(cam); }
                    catch (Exception e) { Debug.LogException(e); }
                }
        }

        static void Gui(Event e)
        {
            foreach (var m in behaviours.ToArray())
            {
                if (m.destroyed || !m.live || !m.started || Find(m.GetType(), "OnGUI") == null) continue;
                Event.current = e;
                Send(m, "OnGUI");
            }
        }

        static MethodInfo Find(Type type, string message)
        {
            if (messages.TryGetValue((type, message), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var p = m.GetParameters();
                    // A method whose one argument is of another type is not found, and an
                    // IEnumerator Start is invoked but never stepped; Unity accepts collision and
                    // similar message arguments and runs such a Start as a coroutine.
                    if (m.Name == message && (p.Length == 0 || (p.Length == 1 && p[0].ParameterType == typeof(bool)))) { found = m; break; }
                }
            messages[(type, message)] = found;
            return found;
        }

        /// <summary>Sends a message by reflection; an exception is logged and the frame goes on.</summary>
        internal static void Send(MonoBehaviour target, string message, object arg = null)
        {
            var m = Find(target.GetType(), message);
            if (m == null) return;
            try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg ?? false }, null); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Sends OnEnable/OnDisable (and a first Awake) below go after its active state changed.</summary>
        internal static void SyncTree(GameObject go)
        {
            if (go == null || go.destroyed) return;
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour m) m.Sync();
            foreach (var child in go.transform.children.ToArray()) SyncTree(child.gameObject);
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!obj.destroyed && queued.Add(obj)) pendingDestroy.Add(obj);
        }

        static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                queued.Clear();
                foreach (var obj in batch) DestroyNow(obj);
            }
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(m => m.destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                var all = new List<Component>();
                var gos = new List<GameObject>();
                Gather(go, gos, all);
                foreach (var c in all) if (c is MonoBehaviour m) m.dying = true;
                foreach (var c in all)
                    if (c is MonoBehaviour m && m.live) { m.live = false; Send(m, "OnDisable"); }
                foreach (var c in all)
                    if (c is MonoBehaviour m && m.awoken) Send(m, "OnDestroy");
                foreach (var c in all) c.destroyed = true;
                foreach (var g in gos) g.destroyed = true;
                go.transform.Detach();
            }
            else if (obj is Component c)
            {
                // Destroying a Transform is silently ignored here; Unity refuses it too but logs
                // an error naming the object.
                if (c is Transform) return;
                if (c is MonoBehaviour m)
                {
                    m.dying = true;
                    if (m.live) { m.live = false; Send(m, "OnDisable"); }
                    if (m.awoken) Send(m, "OnDestroy");
                }
                c.owner?.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void Gather(GameObject go, List<GameObject> gos, List<Component> all)
        {
            gos.Add(go);
            all.AddRange(go.components);
            foreach (var child in go.transform.children) Gather(child.gameObject, gos, all);
        }
    }
}
