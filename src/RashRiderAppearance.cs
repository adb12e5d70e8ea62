using UnityEngine;

/// <summary>
/// The six palette colours of a rider sprite: three bike shades and three outfit shades. It is a
/// value type, so a copy can be tinted and the saved original put back unchanged.
/// </summary>
public struct RashRiderAppearance
{
    public Color32 BikeLight, BikeMid, BikeDark, OutfitLight, OutfitMid, OutfitDark;
    /// <summary>
    /// The key colours drawn in the rider art, in field order. RashRiderPixels swaps exactly these.
    /// </summary>
    public static readonly Color32[] Keys =
    {
        new Color32(0, 182, 73, 255), new Color32(0, 109, 73, 255), new Color32(0, 73, 73, 255),
        new Color32(146, 219, 219, 255), new Color32(109, 146, 182, 255), new Color32(73, 109, 146, 255)
    };
    /// <summary>
    /// Options colour indices 1 to 6: red, blue, yellow, white, black, purple. Index 0 keeps the
    /// art's own colours.
    /// </summary>
    static readonly Color32[] Bases =
    {
        new Color32(0, 0, 0, 0), new Color32(255, 36, 0, 255), new Color32(36, 109, 255, 255), new Color32(255, 219, 0, 255),
        new Color32(255, 255, 255, 255), new Color32(73, 73, 73, 255), new Color32(182, 73, 255, 255)
    };
    /// <summary>The look drawn in the art, with every key colour mapped to itself.</summary>
    public static RashRiderAppearance Source => new RashRiderAppearance
    {
        BikeLight = Keys[0], BikeMid = Keys[1], BikeDark = Keys[2], OutfitLight = Keys[3], OutfitMid = Keys[4], OutfitDark = Keys[5]
    };
    public Color32[] Colors => new[] { BikeLight, BikeMid, BikeDark, OutfitLight, OutfitMid, OutfitDark };
    public bool IsSource
    {
        get { Color32[] c = Colors; for (int i = 0; i < 6; i++) if (!c[i].Equals(Keys[i])) return false; return true; }
    }
    public static RashRiderAppearance ForPlayer(int bikeColor, int riderColor)
    {
        RashRiderAppearance look = Source;
        if (bikeColor > 0 && bikeColor < Bases.Length) Shades(Bases[bikeColor], out look.BikeLight, out look.BikeMid, out look.BikeDark);
        if (riderColor > 0 && riderColor < Bases.Length) Shades(Bases[riderColor], out look.OutfitLight, out look.OutfitMid, out look.OutfitDark);
        return look;
    }
    public static RashRiderAppearance Make(Color bike, Color outfit)
    {
        RashRiderAppearance look = new RashRiderAppearance();
        Shades(bike, out look.BikeLight, out look.BikeMid, out look.BikeDark);
        Shades(outfit, out look.OutfitLight, out look.OutfitMid, out look.OutfitDark);
        return look;
    }
    /// <summary>
    /// Light is the base colour, mid 72% and dark 48% of it. Each channel snaps to the console's
    /// eight levels (0, 36, 73, 109, 146, 182, 219, 255), so #FFDB00 gives light (255,219,0), mid
    /// (182,146,0) and dark (109,109,0).
    /// </summary>
    public static void Shades(Color baseColor, out Color32 light, out Color32 mid, out Color32 dark)
    {
        light = Snap(baseColor, 1f); mid = Snap(baseColor, .72f); dark = Snap(baseColor, .48f);
    }
    static Color32 Snap(Color c, float scale)
    {
        return new Color32(Level(c.r * scale), Level(c.g * scale), Level(c.b * scale), 255);
    }
    static byte Level(float value) => (byte)Mathf.RoundToInt(Mathf.RoundToInt(Mathf.Clamp01(value) * 7f) * 255f / 7f);
}
