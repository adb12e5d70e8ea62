using UnityEngine;

/// <summary>
/// The standalone smoke test: a player started with -rash-smoke runs without touching the
/// player's saves, settings or the legacy import. Read from the command line so it is already right
/// when the earliest load hook asks.
/// </summary>
public static class RashStandaloneSmoke
{
    public static readonly bool Active = System.Array.Exists(System.Environment.GetCommandLineArgs(), x => x == "-rash-smoke");
}
