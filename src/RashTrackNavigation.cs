using System.Collections.Generic;

/// <summary>
/// Cursor movement on SELECT TRACK. The countries available at the level fill a three-column
/// grid in country order, as the screen draws them.
/// </summary>
public static class RashTrackNavigation
{
    /// <summary>
    /// Left/right step one slot with wrap; up (-1) and down (+1) change row in the same column,
    /// wrapping, and land on the last slot when that row is shorter.
    /// </summary>
    public static int Move(int country, int level, int horizontal, int vertical)
    {
        var slots = new List<int>();
        for (int i = 0; i < 7; i++) if (RashCampaignProgress.Available(i, level)) slots.Add(i);
        if (slots.Count == 0) return country;
        int count = slots.Count, slot = System.Math.Max(0, slots.IndexOf(country));
        if (horizontal != 0) slot = ((slot + horizontal) % count + count) % count;
        if (vertical != 0)
        {
            int rows = (count + 2) / 3, row = ((slot / 3 + vertical) % rows + rows) % rows;
            slot = System.Math.Min(row * 3 + slot % 3, count - 1);
        }
        return slots[slot];
    }
}
