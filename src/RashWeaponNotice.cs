using UnityEngine;

/// <summary>
/// The banner shown for a moment after a weapon cycle: the weapon now held, with the uses left for
/// a limited one, in the gold menu font on a 192x12 label.
/// </summary>
public sealed class RashWeaponNotice
{
    const string Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ ?!,.;:$()+-'=/";
    const int LabelWidth = 192, LabelHeight = 12;
    public Texture2D Texture { get; private set; }

    public void Build(RashInventory inventory)
    {
        if (!Texture) Texture = new Texture2D(LabelWidth, LabelHeight, TextureFormat.RGBA32, false) { name = "Weapon notice", filterMode = FilterMode.Point };
        RashWeapon held = inventory.HeldWeapon;
        string label = RashCombat.WeaponName(held) + (RashCombat.Limited(held) && inventory.RemainingUses > 0 ? " X" + inventory.RemainingUses : "");
        var font = Resources.Load<Texture2D>("RoadRash3/Menus/font_gold").GetPixels32();
        var pixels = new Color32[LabelWidth * LabelHeight];
        // A translucent backing strip, then a black shadow one pixel down-right, then the glyphs.
        for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(0, 0, 0, 160);
        int first = (LabelWidth - label.Length * 8) / 2, row = Chars.Length * 8;
        for (int shade = 0; shade < 2; shade++)
            for (int i = 0; i < label.Length; i++)
            {
                int glyph = Chars.IndexOf(label[i]); if (glyph < 0) continue;
                for (int y = 0; y < 8; y++) for (int x = 0; x < 8; x++)
                {
                    // Both the font and the label store rows bottom-up.
                    Color32 texel = font[(7 - y) * row + glyph * 8 + x];
                    if (texel.a == 0) continue;
                    int px = first + i * 8 + x + (shade == 0 ? 1 : 0), py = 9 - y - (shade == 0 ? 1 : 0);
                    if (px >= 0 && px < LabelWidth) pixels[py * LabelWidth + px] = shade == 0 ? new Color32(0, 0, 0, 255) : texel;
                }
            }
        Texture.SetPixels32(pixels); Texture.Apply(false);
    }
    /// <summary>
    /// Centred, a fifth of the way down the race view, at the menu's 320-pixel scale.
    /// </summary>
    public static Rect Bounds(float width, float height)
    {
        float scale = width / RashMenuGraphics.Width;
        return new Rect((width - LabelWidth * scale) / 2f, height * .2f, LabelWidth * scale, LabelHeight * scale);
    }
    public void Dispose() { if (Texture) Object.Destroy(Texture); }
}
