using System;
using UnityEngine;

/// <summary>
/// One save string for the automatic and the manual slot: the snapshot as plain JSON through
/// JsonUtility.
/// </summary>
public static class RashSaveGame
{
    [Serializable]
    public sealed class Snapshot
    {
        public RashGarage.SaveData garage;
        public RashPlayerProfile player;
        public int country, level = 1, weapon, weaponUses;
        /// <summary>
        /// Always written true. A save from before these fields decodes them as false, and the
        /// inventory then falls back to the single held weapon.
        /// </summary>
        public bool weaponUsesTracked, inventoryTracked;
        public int[] inventoryUses;
        /// <summary>
        /// RashCampaignProgress.Export: one bitmask of qualified countries per level.
        /// </summary>
        public int[] qualifications;
        public int adviserGrudge, completedScenes;
        public RashSecondChance.Data assignment;
    }
    public static string Encode(Snapshot snapshot) => JsonUtility.ToJson(snapshot);
    /// <summary>
    /// False for an empty or unreadable string, and for a snapshot without a garage or player or
    /// with a level outside 1 to 5. The player is repaired so it is safe to use.
    /// </summary>
    public static bool Decode(string text, out Snapshot snapshot)
    {
        snapshot = null;
        if (string.IsNullOrEmpty(text)) return false;
        Snapshot read;
        try { read = JsonUtility.FromJson<Snapshot>(text.TrimEnd('\0')); }
        catch (Exception) { return false; }
        if (read == null || read.garage == null || read.player == null || read.level < 1 || read.level > 5) return false;
        read.player.Repaired();
        snapshot = read;
        return true;
    }
}
