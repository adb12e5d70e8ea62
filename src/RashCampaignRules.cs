using System;

/// <summary>
/// Per-level campaign rules: the countries on the level's route, the police rider's name and the
/// 14 riders generated for the level.
/// </summary>
public static class RashCampaignRules
{
    [Serializable] public class Rider { public string name; }
    [Serializable] public class Rules { public int[] countries; public Rider police; public Rider[] riders; }

    /// <summary>
    /// Five countries per level, in country order. Country 0 is on the first level's route,
    /// because a new or failed campaign starts there.
    /// </summary>
    static readonly int[][] Routes =
    {
        new[] { 0, 1, 2, 3, 4 },
        new[] { 1, 2, 3, 4, 5 },
        new[] { 2, 3, 4, 5, 6 },
        new[] { 0, 3, 4, 5, 6 },
        new[] { 0, 1, 4, 5, 6 },
    };
    static readonly string[] PoliceNames = { "OFC. DUNN", "SGT. REYES", "LT. MOSS", "CAPT. HALE", "CHIEF ROSS" };
    /// <summary>
    /// Each level's roster is RashCombat.Names turned by this many places, so the same 14 riders
    /// appear in a new order. Roster slot 0 is the level's adviser.
    /// </summary>
    static readonly int[] RosterTurn = { 0, 3, 6, 9, 12 };
    static readonly Rules[] cache = new Rules[5];

    public static Rules Get(int level)
    {
        int i = level - 1;
        if (cache[i] != null) return cache[i];
        var riders = new Rider[RashCombat.Names.Length];
        for (int k = 0; k < riders.Length; k++) riders[k] = new Rider { name = RashCombat.Names[(k + RosterTurn[i]) % riders.Length] };
        return cache[i] = new Rules { countries = (int[])Routes[i].Clone(), police = new Rider { name = PoliceNames[i] }, riders = riders };
    }
}
