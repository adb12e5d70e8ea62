using System;
using UnityEngine;

/// <summary>
/// Campaign progress: which countries are qualified at each level (a top 3 finish), which
/// level-clear scenes were shown, and the level adviser's grudge. Argument order differs by
/// member: Qualified and Record take the level first, the country helpers take the country first.
/// </summary>
public sealed class RashCampaignProgress
{
    const int Levels = 5;
    /// <summary>
    /// One bitmask of qualified countries per level, index level - 1.
    /// </summary>
    readonly int[] qualified = new int[Levels];
    public int AdviserGrudge { get; private set; }
    /// <summary>
    /// Bit level - 1 is set once that level's clear scene has played to the end.
    /// </summary>
    public int CompletedScenes { get; private set; }
    /// <summary>
    /// Changes with every change of qualification, so the track screen redraws.
    /// </summary>
    public int Version { get; private set; }
    public bool WorldTourComplete => Complete(Levels);

    static int[] Route(int level) => RashCampaignRules.Get(level).countries;
    /// <summary>
    /// The country is on the level's route. False for any level or country out of range.
    /// </summary>
    public static bool Available(int country, int level) => level >= 1 && level <= Levels && Array.IndexOf(Route(level), country) >= 0;
    /// <summary>
    /// The route country step places after this one, wrapping. A country off the route counts as
    /// standing just before the first.
    /// </summary>
    public static int Next(int country, int level, int step)
    {
        int[] route = Route(level);
        int at = Array.IndexOf(route, country);
        if (at < 0) at = step > 0 ? -1 : 0;
        int n = route.Length;
        return route[((at + step) % n + n) % n];
    }
    public bool Qualified(int level, int country) => level >= 1 && level <= Levels && country >= 0 && country < 7 && (qualified[level - 1] & 1 << country) != 0;
    public bool Complete(int level)
    {
        if (level < 1 || level > Levels) return false;
        foreach (int country in Route(level)) if (!Qualified(level, country)) return false;
        return true;
    }
    /// <summary>
    /// The first unqualified route country from this one on, this one included. When all are
    /// qualified it is the next route country.
    /// </summary>
    public int NextUnqualified(int country, int level)
    {
        int[] route = Route(level);
        int start = Mathf.Max(0, Array.IndexOf(route, country));
        for (int k = 0; k < route.Length; k++)
        {
            int candidate = route[(start + k) % route.Length];
            if (!Qualified(level, candidate)) return candidate;
        }
        return Next(country, level, 1);
    }
    /// <summary>
    /// The first unqualified route country, or the first route country when all are qualified.
    /// </summary>
    public int FirstUnqualified(int level)
    {
        int[] route = Route(level);
        foreach (int country in route) if (!Qualified(level, country)) return country;
        return route[0];
    }
    public bool ClearSceneShown(int level) => level >= 1 && level <= Levels && (CompletedScenes & 1 << level - 1) != 0;
    public void MarkClearScene(int level)
    {
        if (level >= 1 && level <= Levels) CompletedScenes |= 1 << level - 1;
    }
    /// <summary>
    /// Places 1 to 3 qualify the country at that level.
    /// </summary>
    public void Record(int level, int country, int place)
    {
        if (place < 1 || place > 3 || !Available(country, level) || Qualified(level, country)) return;
        qualified[level - 1] |= 1 << country;
        Version++;
    }
    /// <summary>
    /// Provoking the adviser in a race raises the grudge by one (at most 3); a race without it
    /// lets it fall by one.
    /// </summary>
    public void RecordAdviserContact(bool provoked)
    {
        AdviserGrudge = Mathf.Clamp(AdviserGrudge + (provoked ? 1 : -1), 0, 3);
    }
    /// <summary>
    /// Restore(null, 0, 0) clears everything. The array is copied.
    /// </summary>
    public void Restore(int[] saved, int adviserGrudge, int completedScenes)
    {
        for (int i = 0; i < Levels; i++) qualified[i] = saved != null && i < saved.Length ? saved[i] : 0;
        AdviserGrudge = adviserGrudge;
        CompletedScenes = completedScenes;
        Version++;
    }
    public int[] Export() => (int[])qualified.Clone();
}
