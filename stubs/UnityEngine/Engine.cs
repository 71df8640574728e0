// A stand-in for the Unity engine: the player loop that the host drives one frame a call, and the
// engine's static services (time, application, log, settings, scenes, keyboard, attributes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>What the engine does for the host: the scenes it can load, the frames, and the loader's fields.</summary>
    public static class Engine
    {
        public static readonly Dictionary<string, Action> Scenes = new();
        internal static readonly List<Object> destroying = new();
        internal static string activeScene = "", loadingScene;
        private static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new();
        private static float fixedTime;

        /// <summary>Sets serialized fields by name, as the loader does from a scene: name, value, name, value…</summary>
        public static void Set(Object target, params object[] namesAndValues)
        {
            for (int i = 0; i < namesAndValues.Length; i += 2)
                target.GetType().GetField((string)namesAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .SetValue(target, namesAndValues[i + 1]);
        }

        /// <summary>
        /// One frame: Start of new behaviours, the fixed steps due, Update, coroutines, LateUpdate, the end of the frame.
        /// True when a scene was loaded at its end.
        /// </summary>
        public static bool Frame(float seconds = 1f / 60f)
        {
            Time.unscaledTime += seconds;
            float delta = Time.deltaTime = seconds * Time.timeScale;
            Time.time += delta;
            foreach (Behaviour b in Behaviours().Where(b => !b.started))
                if (b.Live) { b.started = true; b.Send("Start"); }
            for (fixedTime += delta; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime)
            {
                Time.deltaTime = Time.fixedDeltaTime;
                Send("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
            }
            Time.deltaTime = delta;
            Send("Update");
            // Only WaitForSecondsRealtime holds a coroutine back here, and any other yielded
            // value, a nested IEnumerator included, resumes it on the next frame; Unity runs a
            // nested one to its end first. A coroutine is dropped once its owner is destroyed, not
            // when its object is deactivated as in Unity.
            foreach (var (owner, routine) in routines.ToArray())
                if (owner == null || !Step(routine)) routines.Remove((owner, routine));
            Send("LateUpdate");
            return EndOfFrame();
        }

        private static Behaviour[] Behaviours() => Object.FindObjectsByType<Behaviour>(FindObjectsSortMode.None);

        private static void Send(string message)
        {
            foreach (Behaviour b in Behaviours()) if (b.started && b.Live) b.Send(message);
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (Step(routine)) routines.Add((owner, routine));
        }

        /// <summary>Runs a coroutine to its next yield unless it waits; false when it has ended.</summary>
        private static bool Step(IEnumerator routine)
        {
            if (routine.Current is WaitForSecondsRealtime wait && Time.unscaledTime < wait.until) return true;
            if (!routine.MoveNext()) return false;
            if (routine.Current is WaitForSecondsRealtime next) next.until = Time.unscaledTime + next.waitTime;
            return true;
        }

        private static bool EndOfFrame()
        {
            DestroyPending();
            string loaded = loadingScene;
            if (loaded != null)
            {
                foreach (Transform root in GameObject.roots.ToArray()) destroying.Add(root.gameObject);
                DestroyPending();
                routines.Clear();
                activeScene = loadingScene;
                loadingScene = null;
                Scenes[activeScene]();
            }
            Keyboard.current.EndFrame();
            return loaded != null;
        }

        private static void DestroyPending()
        {
            while (destroying.Count > 0)
            {
                Object target = destroying[0];
                destroying.RemoveAt(0);
                DestroyNow(target);
            }
        }

        private static void DestroyNow(Object target)
        {
            if (target.destroyed) return;
            if (target is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyNow(c);
                (go.transform.parent == null ? GameObject.roots : go.transform.parent.children).Remove(go.transform);
            }
            else if (target is Component c)
            {
                if (c is Behaviour b && b.Live && b.awoken) b.Send("OnDisable");
                if (c.awoken) c.Send("OnDestroy");
                if (c is not Transform) c.gameObject.components.Remove(c);
            }
            target.destroyed = true;
        }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal float until;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public float waitTime { get; set; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    public static class Application
    {
        /// <summary>Set by Quit: the host ends the program after the frame.</summary>
        public static bool quitRequested { get; set; }
        public static bool runInBackground { get; set; }
        public static void Quit() => quitRequested = true;
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to standard error, unlike Unity, which writes them to its console and player
        /// log.
        /// </summary>
        public static void Log(object message, Object context = null) => Console.Error.WriteLine(message);
        public static void LogWarning(object message, Object context = null) => Console.Error.WriteLine(message);
    }

    /// <summary>Settings kept in a small file beside the program, so that they outlast it.</summary>
    public static class PlayerPrefs
    {
        private static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");

        private static Dictionary<string, string> Read() => File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        /// <summary>
        /// Every Set writes the file at once, whereas Unity keeps changes in memory until
        /// PlayerPrefs.Save or quit.
        /// </summary>
        private static void Write(string key, IFormattable value)
        {
            Dictionary<string, string> all = Read();
            all[key] = value.ToString(null, CultureInfo.InvariantCulture);
            File.WriteAllLines(file, all.Select(p => p.Key + "=" + p.Value));
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Read().TryGetValue(key, out string s) ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            Read().TryGetValue(key, out string s) ? float.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        public static void SetInt(string key, int value) => Write(key, value);
        public static void SetFloat(string key, float value) => Write(key, value);
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1920 by 1080, unlike Unity, which reports the actual window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static bool fullScreen { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    /// <summary>
    /// RequireComponent does nothing here; Unity adds the required component when the script is
    /// added.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>At the end of the frame every object is destroyed and the scene of that name is built.</summary>
        public static void LoadScene(string sceneName) => Engine.loadingScene = sceneName;
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
    }
}

namespace UnityEngine.InputSystem
{
    public sealed class KeyControl
    {
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        internal void Set(bool down)
        {
            if (down && !isPressed) wasPressedThisFrame = true;
            if (!down && isPressed) wasReleasedThisFrame = true;
            isPressed = down;
        }

        internal void EndFrame() => wasPressedThisFrame = wasReleasedThisFrame = false;
    }

    public sealed class Keyboard
    {
        /// <summary>
        /// Never null here, unlike Unity, where current is null when no keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();
        public KeyControl aKey { get; } = new();
        public KeyControl dKey { get; } = new();
        public KeyControl leftArrowKey { get; } = new();
        public KeyControl rightArrowKey { get; } = new();
        public KeyControl spaceKey { get; } = new();
        public KeyControl escapeKey { get; } = new();
        public KeyControl rKey { get; } = new();
        public KeyControl anyKey { get; } = new();

        private IEnumerable<KeyControl> Keys() => GetType().GetProperties().Select(p => p.GetValue(this)).OfType<KeyControl>();

        /// <summary>The host presses or releases a key by its name less "Key" ("space"); false for a key it lacks.</summary>
        public bool Set(string key, bool down)
        {
            if (key == "any" || GetType().GetProperty(key + "Key")?.GetValue(this) is not KeyControl control) return false;
            control.Set(down);
            anyKey.Set(Keys().Any(k => k != anyKey && k.isPressed));
            return true;
        }

        internal void EndFrame()
        {
            foreach (KeyControl key in Keys()) key.EndFrame();
        }
    }
}
