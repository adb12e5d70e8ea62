// Stands in for the Unity player, written for this game: boots the game's script assembly the way
// the player does and runs it frame by frame with the keys given on the command line.
// dotnet run --project stubs/Player -- [-batchmode] [-pad NAME] STEP...
//   N runs N frames with nothing pressed; KEY holds a key for one frame; KEY*N holds it N frames;
//   KEY+KEY(*N) holds keys together. KEY is a KeyCode name or pad.CONTROL of the plugged-in pad.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        var engineArgs = new List<string>();
        var steps = new List<string>();
        string pad = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "-pad" && i + 1 < args.Length) pad = args[++i];
            else if (args[i].StartsWith("-")) engineArgs.Add(args[i]);
            else steps.Add(args[i]);
        }
        EngineHost.Start(typeof(RashPrototype).Assembly, engineArgs.ToArray());
        if (pad != null)
        {
            try { EngineHost.PlugIn(pad); }
            catch (ArgumentException) { return Usage("-pad " + pad); }
        }
        foreach (string step in steps)
        {
            if (EngineHost.QuitRequested) break;
            string keys = step;
            int frames = 1;
            int star = step.LastIndexOf('*');
            if (star >= 0)
            {
                keys = step.Substring(0, star);
                if (!int.TryParse(step.Substring(star + 1), out frames)) return Usage(step);
            }
            else if (int.TryParse(step, out int idle))
            {
                keys = "";
                frames = idle;
            }
            string[] held = keys.Length == 0 ? new string[0] : keys.Split('+');
            try
            {
                for (int f = 0; f < frames && !EngineHost.QuitRequested; f++) EngineHost.Frame(held);
            }
            catch (ArgumentException error)
            {
                Console.Error.WriteLine(error.Message);
                return Usage(step);
            }
        }
        EngineHost.Quit();
        return 0;
    }

    static int Usage(string step)
    {
        Console.Error.WriteLine("Bad argument '" + step + "'. Usage: [-batchmode] [-pad xbox|dualsense|joystick] STEP... (N, KEY, KEY*N, KEY+KEY*N)");
        return 2;
    }
}
