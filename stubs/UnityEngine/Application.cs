// Stands in for the Unity engine, written for this game: Application, Screen, Cursor, Time (one
// simulated clock), Debug (lines to standard output) and the boot attribute.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer = 2, LinuxPlayer = 13 }

    public static class Application
    {
        /// <summary>
        /// Always Linux in this stub; Unity reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isFocused { get; internal set; } = true;
        public static bool isBatchMode { get; internal set; }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only raises the flag that the frame stepper checks before its next step; Unity's player
        /// shuts down instead.
        /// </summary>
        public static void Quit() => EngineHost.RequestQuit();

        internal static void Reset(string[] args)
        {
            isFocused = true;
            isBatchMode = Array.IndexOf(args, "-batchmode") >= 0;
            runInBackground = false;
            targetFrameRate = -1;
        }
    }

    public enum FullScreenMode { FullScreenWindow = 1, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    /// <summary>A 1920x1080 display; the game starts in a 1280x720 window.</summary>
    public static class Screen
    {
        static Screen() => Reset();
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static FullScreenMode fullScreenMode { get; private set; }
        public static bool fullScreen => fullScreenMode != FullScreenMode.Windowed;
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            Screen.width = Math.Max(1, width); Screen.height = Math.Max(1, height); fullScreenMode = mode;
        }
        internal static void Reset() => SetResolution(1280, 720, FullScreenMode.Windowed);
    }

    public enum CursorLockMode { None = 0 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    /// <summary>
    /// One simulated clock: each frame lasts 1/Application.targetFrameRate seconds (1/60 when unset),
    /// so unscaled time, realtimeSinceStartup and time all agree.
    /// </summary>
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            frameCount = 0;
        }
        internal static void BeginFrame()
        {
            // deltaTime is never scaled here, since the stub has no timeScale; Unity multiplies it
            // by Time.timeScale.
            unscaledDeltaTime = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            deltaTime = unscaledDeltaTime;
            frameCount++;
        }
        internal static void EndFrame() { unscaledTime += unscaledDeltaTime; time += deltaTime; }
    }

    /// <summary>Each message is one line on standard output, also raised as EngineHost.Logged.</summary>
    public static class Debug
    {
        static string Text(object message) => message == null ? "Null" : message.ToString();
        public static void Log(object message) => EngineHost.Log(Text(message));
        public static void LogWarning(object message) => EngineHost.Log("Warning: " + Text(message));
        public static void LogError(object message) => EngineHost.Log("Error: " + Text(message));
        /// <summary>The exception type and message, and where it was thrown.</summary>
        public static void LogException(Exception exception)
        {
            // Only the first line of the stack trace is kept, unlike Unity, which logs the whole
            // trace.
            string trace = exception.StackTrace ?? "";
            int end = trace.IndexOf('\n');
            string at = (end < 0 ? trace : trace.Substring(0, end)).Trim();
            EngineHost.Log("Error: " + exception.GetType().Name + ": " + exception.Message + (at.Length > 0 ? " (" + at + ")" : ""));
        }
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
        public RuntimeInitializeLoadType loadType { get; }
    }
}
