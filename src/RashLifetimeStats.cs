using System;

/// <summary>
/// Counters shown on the LIFETIME STATS page. A class, not a struct: the race keeps a reference to
/// the profile's stats and counts into it directly.
/// </summary>
[Serializable]
public class RashLifetimeStats
{
    public float milesDriven;
    public int racesCompleted, hitsLanded, hitsReceived, wrecks, busted;
}
