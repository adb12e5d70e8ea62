using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Boots the game through the stand-in engine's entry as the Player does, in a fresh working
/// folder (so PlayerPrefs start empty), and keeps the Debug.Log lines.
/// </summary>
static class Game
{
    public static readonly List<string> Log = new List<string>();

    static Game()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        EngineHost.Logged += line => Log.Add(line);
    }

    public static void Boot(bool newFolder = true, params string[] args)
    {
        if (newFolder)
        {
            string folder = Path.Combine(Path.GetTempPath(), "rash-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
        }
        Log.Clear();
        EngineHost.Start(typeof(RashPrototype).Assembly, args);
    }

    /// <summary>The game's driver object, as the boot created it.</summary>
    public static RashPrototype Driver => UnityEngine.Object.FindFirstObjectByType<RashPrototype>();

    /// <summary>Reads one of the driver's private fields (the driver has no public surface).</summary>
    public static T Get<T>(string field) => (T)typeof(RashPrototype).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Driver);

    /// <summary>The screen the driver shows, by its GameScreen name.</summary>
    public static string Screen => Get<object>("screen").ToString();

    /// <summary>Runs the steps as the Player reads them: N idle frames, KEY, KEY*N, KEY+KEY*N.</summary>
    public static void Run(params string[] steps)
    {
        foreach (string step in steps)
        {
            string keys = step;
            int frames = 1, star = step.LastIndexOf('*');
            if (star >= 0) { keys = step.Substring(0, star); frames = int.Parse(step.Substring(star + 1)); }
            else if (int.TryParse(step, out int idle)) { keys = ""; frames = idle; }
            string[] held = keys.Length == 0 ? new string[0] : keys.Split('+');
            for (int f = 0; f < frames && !EngineHost.QuitRequested; f++) EngineHost.Frame(held);
        }
    }
}
