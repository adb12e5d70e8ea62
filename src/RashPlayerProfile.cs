using System;
using UnityEngine;

/// <summary>
/// The player's name, colours, vibration setting and lifetime stats. Public fields only, so a
/// JsonUtility round trip copies it whole (the demo relies on that for its private copy).
/// </summary>
[Serializable]
public class RashPlayerProfile
{
    const string Key = "RASH_PROFILE_V1";
    /// <summary>
    /// The glyphs of the menu font. The HUD falls back to this font for any it lacks.
    /// </summary>
    const string Drawable = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ ?!,.;:$()+-'=/";
    public string name = "PLAYER A";
    public int bikeColor, riderColor;
    public bool vibrationDisabled;
    public RashLifetimeStats stats = new RashLifetimeStats();

    /// <summary>
    /// A non-persistent player never reads PlayerPrefs and gets a fresh profile. Never null.
    /// </summary>
    public static RashPlayerProfile Read(bool persistent)
    {
        RashPlayerProfile profile = null;
        if (persistent)
        {
            try { profile = JsonUtility.FromJson<RashPlayerProfile>(PlayerPrefs.GetString(Key, "")); }
            catch (Exception) { profile = null; }
        }
        return profile == null ? new RashPlayerProfile() : profile.Repaired();
    }
    public void Save(bool persistent)
    {
        if (persistent) PlayerPrefs.SetString(Key, JsonUtility.ToJson(this));
    }
    /// <summary>
    /// Makes stored data safe to draw and use: a clean name, colours 0 to 6 and stats present.
    /// </summary>
    public RashPlayerProfile Repaired()
    {
        name = CleanName(name);
        bikeColor = Mathf.Clamp(bikeColor, 0, 6);
        riderColor = Mathf.Clamp(riderColor, 0, 6);
        if (stats == null) stats = new RashLifetimeStats();
        return this;
    }
    /// <summary>
    /// Upper case, only drawable characters, at most 10 (the name editor's slots and the HUD's
    /// 82-pixel box). An empty result falls back to PLAYER A.
    /// </summary>
    public static string CleanName(string name)
    {
        var kept = new System.Text.StringBuilder();
        foreach (char c in (name ?? "").ToUpperInvariant()) if (Drawable.IndexOf(c) >= 0) kept.Append(c);
        string clean = kept.ToString().Trim();
        if (clean.Length > 10) clean = clean.Substring(0, 10).TrimEnd();
        return clean.Length > 0 ? clean : "PLAYER A";
    }
}
