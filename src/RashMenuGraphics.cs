/*
 * Composites 320×224 menu screens: whole-screen art from Resources, bitmap-font text, outlines,
 * fills and small overlays, all drawn into one shared pixel buffer and uploaded to a single
 * point-filtered texture. Each public screen method builds a string key from everything it draws.
 * It calls Begin with that key, which returns false when the key matches the previous draw, so the
 * existing texture is returned without repainting. Otherwise Begin seeds the buffer from a
 * background or clears it to transparent, the method paints, and Commit uploads. Logical
 * coordinates put y = 0 at the top, and every write flips the row as 223 - y because Unity pixel
 * arrays start at the bottom row. Loaded images, clips and pixel arrays are cached lazily in
 * dictionaries and fields.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Composites main.png art with logical-resolution pixel text.
/// </summary>
public sealed class RashMenuGraphics
{
    /// <summary>
    /// Logical resolution; every drawing coordinate, the row flip (223 = Height - 1) and the
    /// screen-to-texture mapping in the hit-rect helpers depend on these values.
    /// </summary>
    public const int Width = 320;
    public const int Height = 224;
    /// <summary>
    /// Glyph order of the font strips: a character's index here selects its 8-pixel column in the
    /// font textures. Characters not listed are skipped but still advance the pen.
    /// </summary>
    const string Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ ?!,.;:$()+-'=/";
    /// <summary>
    /// Values of RashShop.Page that pick the art, header and layout in the garage Shop overload.
    /// </summary>
    const int HomePage = 0, BikesPage = 1, UpgradesPage = 2;
    static readonly Color32 Black = new Color32(0, 0, 0, 255);
    static readonly Color32 Red = new Color32(255, 0, 0, 255);
    static readonly Color32 Blue = new Color32(0, 0, 109, 255);
    /// <summary>
    /// Full-screen pixel arrays read once in the constructor. The font strips are 8 rows high and
    /// Chars.Length × 8 wide. pixels is the working buffer that every draw call writes into.
    /// </summary>
    readonly Color32[] main, shop, tracks, gold, blue, pixels = new Color32[Width * Height];
    readonly Texture2D output;
    /// <summary>
    /// Per-key caches, so repeated frames do not call GetPixels32 or Resources.Load again for the
    /// same country card, pin, image path or motion frame.
    /// </summary>
    readonly Dictionary<int, Color32[]> countryCards = new Dictionary<int, Color32[]>();
    readonly Dictionary<string, Color32[]> pinImages = new Dictionary<string, Color32[]>();
    readonly Dictionary<string, Texture2D> images = new Dictionary<string, Texture2D>();
    readonly Dictionary<int, Color32[]> motionPixels = new Dictionary<int, Color32[]>();
    /// <summary>
    /// Loads a texture under RoadRash3/Menus by relative path and memoizes the result per path,
    /// including a null result.
    /// </summary>
    Texture2D Image(string path)
    {
        Texture2D texture;
        if (!images.TryGetValue(path, out texture))
        {
            texture = Resources.Load<Texture2D>("RoadRash3/Menus/" + path);
            images[path] = texture;
        }
        return texture;
    }
    /// <summary>
    /// Returns the background pixels of the animated main-menu clip for a given time and reports
    /// the frame index, so Main can put it in its cache key. The clip JSON is parsed on first use.
    /// </summary>
    Color32[] MotionFrame(float time, out int frame)
    {
        if (motion == null) motion = JsonUtility.FromJson<MenuMotion>(Resources.Load<TextAsset>("RoadRash3/Menus/Motion/clip").text);
        // Frame index wraps around the clip. For example, at frameSeconds 0.1 with 12 frames, time
        // 2.35 gives floor(23.5) = 23, and 23 % 12 = 11.
        frame = Mathf.FloorToInt(time / motion.frameSeconds) % motion.frames.Length;
        Color32[] framePixels;
        if (!motionPixels.TryGetValue(frame, out framePixels))
        {
            framePixels = Image("Motion/" + motion.frames[frame]).GetPixels32();
            motionPixels[frame] = framePixels;
        }
        return framePixels;
    }
    RashInputPrompts prompts = new RashInputPrompts(RashInputFamily.Keyboard, RashControlScheme.Modern);
    /// <summary>
    /// Replaces the prompt set used by text rewriting and footers.
    /// </summary>
    public void SetPrompts(RashInputPrompts value)
    {
        // Prompt text is not part of any cache key. When a prompt setting changes, lastKey is
        // cleared so the next screen call repaints even if its key is unchanged.
        if (prompts.Family != value.Family || prompts.Scheme != value.Scheme ||
            prompts.Footer != value.Footer || prompts.Gas != value.Gas || prompts.Brake != value.Brake) lastKey = null;
        prompts = value;
    }
    public Texture2D Texture => output;

    /// <summary>
    /// JSON shapes for JsonUtility. A pin gives an 8×8 marker image key and its top-left position
    /// on the map for one country index.
    /// </summary>
    [System.Serializable] class MapPin { public string key; public int country; public int x, y, width, height; }
    [System.Serializable] class MapPins { public MapPin[] pins; }
    [System.Serializable]
    class FlagClip { public int country; public string[] frames; }

    /// <summary>
    /// Shared flag placement and timing, plus one frame list per country index.
    /// </summary>
    [System.Serializable]
    class FlagLibrary
    {
        public int x, y, width, height;
        public float frameSeconds;
        public FlagClip[] clips;
    }

    /// <summary>
    /// Frame list and frame duration. Used for both the main-menu background clip and the
    /// qualified-flag clip.
    /// </summary>
    [System.Serializable]
    class MenuMotion
    {
        public string[] frames;
        public float frameSeconds;
    }
    MapPins pinLibrary;
    FlagLibrary flagLibrary;
    MenuMotion motion;
    MenuMotion qualifiedFlag;
    /// <summary>
    /// Key of the last screen painted into pixels. Begin compares against it to skip redundant
    /// redraws.
    /// </summary>
    string lastKey;
    Color32[] previewSource;

    /// <summary>
    /// Loads the fixed art arrays and creates the output texture at logical size with point
    /// filtering, so scaled-up pixels stay sharp.
    /// </summary>
    public RashMenuGraphics()
    {
        main = Read("main"); shop = Read("shop"); tracks = Read("tracks");
        gold = Read("font_gold"); blue = Read("font_blue");
        output = new Texture2D(Width, Height, TextureFormat.RGBA32, false)
        {
            name = "Original-style menus", filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };
    }
    static Color32[] Read(string name)
    {
        return Resources.Load<Texture2D>("RoadRash3/Menus/" + name).GetPixels32();
    }
    /// <summary>
    /// Starts a screen: returns false when key equals the last one drawn, leaving pixels and output
    /// as they were. Otherwise it records the key and resets the buffer.
    /// </summary>
    bool Begin(string key, Color32[] background = null)
    {
        if (key == lastKey) return false;
        lastKey = key;
        // With no background the buffer becomes fully transparent (all zero). Overlay screens such
        // as the pause and label screens rely on this so only their panels show.
        if (background != null) System.Array.Copy(background, pixels, pixels.Length);
        else System.Array.Clear(pixels, 0, pixels.Length);
        return true;
    }
    /// <summary>
    /// Uploads the buffer to the GPU without mipmaps and returns the shared output texture.
    /// </summary>
    Texture2D Commit()
    {
        output.SetPixels32(pixels);
        output.Apply(false);
        return output;
    }
    /// <summary>
    /// Fills a rectangle given in top-down logical coordinates, clipped to the screen. Negative or
    /// oversized rectangles draw only their visible part.
    /// </summary>
    void Fill(int x, int y, int w, int h, Color32 color)
    {
        for (int yy = Mathf.Max(0, y); yy < Mathf.Min(Height, y + h); yy++)
            for (int xx = Mathf.Max(0, x); xx < Mathf.Min(Width, x + w); xx++)
                pixels[(223 - yy) * Width + xx] = color;
    }
    /// <summary>
    /// One-pixel outline built from four clipped fills: top, bottom, left and right edges.
    /// </summary>
    void Border(int x, int y, int w, int h, Color32 color)
    {
        Fill(x, y, w, 1, color); Fill(x, y + h - 1, w, 1, color);
        Fill(x, y, 1, h, color); Fill(x + w - 1, y, 1, h, color);
    }
    /// <summary>
    /// Draws a single line of bitmap text with its top-left at (x, y), using gold glyphs when
    /// selected and blue otherwise. The pen moves right by advance pixels per character. Callers
    /// pass 7 for tighter text. Only non-transparent glyph texels are written, so the background
    /// shows through.
    /// </summary>
    void Text(string text, int x, int y, bool selected = false, int advance = 8)
    {
        text = prompts.Rewrite(text);
        Color32[] font = selected ? gold : blue;
        // Width in pixels of one font texture row. It is the stride for indexing the strip.
        int row = Chars.Length * 8;
        string upper = text.ToUpperInvariant();
        for (int index = 0; index < upper.Length; index++)
        {
            // Lookup uses the upper-cased text, so lowercase input renders with the capital
            // glyphs.
            char c = upper[index]; int glyph = Chars.IndexOf(c);
            if (glyph >= 0)
                for (int gy = 0; gy < 8; gy++)
                    for (int gx = 0; gx < 8; gx++)
                    {
                        int px = x + gx, py = y + gy;
                        // Glyph row gy counted from the top maps to source row 7 - gy because the
                        // strip's pixel data starts at its bottom row.
                        Color32 texel = font[(7 - gy) * row + glyph * 8 + gx];
                        if (texel.a > 0 && px >= 0 && px < Width && py >= 0 && py < Height)
                            pixels[(223 - py) * Width + px] = texel;
                    }
            x += advance;
        }
    }
    /// <summary>
    /// Centers a line horizontally using the rewritten text's length. For example, "PAUSED" at
    /// advance 8 is 48 px wide, giving x = (320 - 48) / 2 = 136.
    /// </summary>
    void Center(string text, int y, bool selected = true, int advance = 8)
    {
        text = prompts.Rewrite(text);
        Text(text, (Width - text.Length * advance) / 2, y, selected, advance);
    }
    /// <summary>
    /// Standard full-screen dialog: the main art, a black panel with a blue frame, the title
    /// centered at y 60, and a blue rule under it at y 76.
    /// </summary>
    void Card(string title)
    {
        System.Array.Copy(main, pixels, pixels.Length);
        Fill(12, 48, 296, 168, Black); Border(12, 48, 296, 168, Blue);
        Center(title, 60);
        Fill(24, 76, 272, 1, Blue);
    }
    /// <summary>
    /// Title screen with New Game and optional Continue buttons, or a skip prompt when showButtons
    /// is false, plus an optional message strip.
    /// </summary>
    public Texture2D Opening(bool hasContinue, int selected, string message = "", Texture2D background = null, bool showButtons = true)
    {
        // Without a supplied frame, a fixed intro frame is used. Its name is part of the key, so
        // switching frames forces a repaint.
        if (!background) background = Image("Intro/frame_072");
        if (!Begin("OPENING" + hasContinue + selected + message + background.name + showButtons, null)) return output;
        // Begin was called with null only to clear the buffer. The background texture is then
        // copied over the whole buffer, so it must be exactly 320×224.
        System.Array.Copy(background.GetPixels32(), pixels, pixels.Length);
        // Black band over the bottom 19 rows (205–223) as the backdrop for the buttons.
        Fill(0, 205, Width, 19, Black);
        if (showButtons)
            for (int index = 0; index < (hasContinue ? 2 : 1); index++)
            {
                // Button row comes from OpeningY, shared with OpeningHitRect, so drawn highlights
                // and click areas stay aligned.
                int y = OpeningY(index, hasContinue);
                if (index == selected) Border(92, y - 1, 136, 9, Red);
                string select = prompts.Family == RashInputFamily.Keyboard ? "ENTER" : prompts.Select;
                Center((index == 0 ? "NEW GAME" : "CONTINUE") + (index == selected ? " - " + select : ""), y, index == selected);
            }
        else Center("PRESS " + prompts.Select + " TO SKIP", 211, true, 7);
        if (message.Length > 0) { Fill(8, 180, 304, 16, Black); Center(message, 184, true, 7); }
        return Commit();
    }
    /// <summary>
    /// Two buttons sit at y 206 and 216. A single button is centered in the band at 211.
    /// </summary>
    static int OpeningY(int index, bool hasContinue) { return hasContinue ? 206 + index * 10 : 211; }
    /// <summary>
    /// Maps the highlight rectangle (x 92, y OpeningY - 1, 136×9) from logical pixels into the
    /// given on-screen destination by scaling each axis. With destination (320, 92, 1280, 896) and
    /// one button, the result is x 688, y 92 + 210 × 4 = 932, size 544×36.
    /// </summary>
    public static Rect OpeningHitRect(int index, bool hasContinue, Rect destination)
    {
        return new Rect(destination.x + 92f * destination.width / Width,
            destination.y + (OpeningY(index, hasContinue) - 1) * destination.height / Height,
            136f * destination.width / Width, 9f * destination.height / Height);
    }
    /// <summary>
    /// Main hub screen: animated or static map background, blinking map pin, player name, cash,
    /// level, next race or completion text, and a two-column menu.
    /// </summary>
    public Texture2D Main(string country, int level, int cash, int selected, string[] items, float animationTime = -1f,
        string playerName = "PLAYER A", bool animateBackground = true, bool completed = false, string jobTarget = "")
    {
        float now = animationTime < 0f ? Time.unscaledTime : animationTime;
        int frame = 0;
        Color32[] background = animateBackground ? MotionFrame(now, out frame) : main;
        // Blink phase flips every half second: floor(t × 2) is even during the first half of each
        // second.
        bool bright = Mathf.FloorToInt((animationTime < 0f ? Time.unscaledTime : animationTime) * 2f) % 2 == 0;
        // The key includes the blink phase and motion frame, so the screen repaints exactly when
        // the pin or background changes.
        if (!Begin("MAIN" + country + level + cash + selected + bright + playerName + frame + completed + jobTarget, background)) return output;
        MapLocation(country, bright);
        Text(RashPlayerProfile.CleanName(playerName), 8, 152, true);
        Text("$" + cash, 112, 152, true);
        if (jobTarget.Length > 0) Center("JOB TARGET: " + jobTarget, 160, true, 7);
        Text("LEVEL:" + level, 8, 168, true);
        Text(completed ? "WORLD TOUR COMPLETE" : "NEXT RACE: " + country, completed ? 136 : 152, 168, true);
        for (int index = 0; index < items.Length; index++)
        {
            // Even items go in the left column (x 48) and odd items in the right (x 176), on rows
            // 16 px apart from y 184. For example, item 3 lands at (176, 200).
            int x = index % 2 == 0 ? 48 : 176, y = 184 + index / 2 * 16;
            if (index == selected) Border(x - 7, y - 5, 112, 18, Red);
            Text(items[index], x, y, index == selected);
        }
        Center(prompts.MainFooter, 216, false, 7);
        return Commit();
    }
    /// <summary>
    /// Stamps the 8×8 red or black pin for the named country at its position on the map.
    /// </summary>
    void MapLocation(string country, bool bright)
    {
        if (pinLibrary == null) pinLibrary = JsonUtility.FromJson<MapPins>(Resources.Load<TextAsset>("RoadRash3/Menus/Pins/pins").text);
        int index = 0;
        // Searches the first seven catalog countries case-insensitively. The last match wins, and
        // an unmatched name falls back to index 0.
        for (int candidate = 0; candidate < 7; candidate++)
            if (string.Equals(RashCountryCatalog.Get(candidate).name, country, System.StringComparison.OrdinalIgnoreCase)) index = candidate;
        MapPin pin = System.Array.Find(pinLibrary.pins, p => p.country == index);
        // Pin image keys take a _red or _black suffix by blink phase, and each variant is cached
        // separately.
        string key = pin.key + (bright ? "_red" : "_black");
        Color32[] pinPixels;
        if (!pinImages.TryGetValue(key, out pinPixels))
        {
            pinPixels = Read("Pins/" + key);
            pinImages[key] = pinPixels;
        }
        for (int y = 0; y < 8; y++)
            for (int x = 0; x < 8; x++)
            {
                Color32 texel = pinPixels[(7 - y) * 8 + x];
                // Transparent texels are skipped. The pin's position is written without the bounds
                // checks that Fill and Text apply.
                if (texel.a > 0) pixels[(223 - pin.y - y) * Width + pin.x + x] = texel;
            }
    }
    /// <summary>
    /// Race-selection card for one country and level: an animated flag, an optional level badge and
    /// qualified laurel, distance in miles, and a three-column list of the countries available at
    /// that level.
    /// </summary>
    public Texture2D Track(string[] countries, int index, int level, RashCampaignProgress progress = null, float animationTime = -1f)
    {
        if (flagLibrary == null) flagLibrary = JsonUtility.FromJson<FlagLibrary>(Resources.Load<TextAsset>("RoadRash3/Menus/Flags/clips").text);
        FlagClip clip = System.Array.Find(flagLibrary.clips, c => c.country == index);
        bool qualified = progress != null && progress.Qualified(level, index);
        if (qualified && qualifiedFlag == null)
            qualifiedFlag = JsonUtility.FromJson<MenuMotion>(Resources.Load<TextAsset>("RoadRash3/Menus/Flags/qualified_clip").text);
        // Once qualified for this country at this level, the flag switches to the shared qualified
        // clip and its own frame timing.
        string[] clipFrames = qualified ? qualifiedFlag.frames : clip.frames;
        float frameSeconds = qualified ? qualifiedFlag.frameSeconds : flagLibrary.frameSeconds;
        // Frame index wraps around the chosen clip. An animationTime below zero means use real
        // unscaled time.
        int frame = Mathf.FloorToInt((animationTime < 0f ? Time.unscaledTime : animationTime) / frameSeconds) % clipFrames.Length;
        Color32[] background;
        if (!countryCards.TryGetValue(index, out background))
        {
            background = Resources.Load<Texture2D>("RoadRash3/Menus/Tracks/" + RashCountryCatalog.Get(index).key).GetPixels32();
            countryCards[index] = background;
        }
        // Progress Version joins the key, so a change in qualification repaints the card even when
        // country, level and frame are unchanged.
        if (!Begin("TRACK" + index + level + (progress?.Version ?? 0) + "_" + frame, background)) return output;
        // For qualified countries, a static backdrop is drawn first and the frame is pasted
        // masked, letting the backdrop show through transparent pixels.
        if (qualified) CopyImage(Image("Flags/" + RashCountryCatalog.Get(index).key + "_backdrop"), flagLibrary.x, flagLibrary.y);
        CopyImage(Image("Flags/" + clipFrames[frame]), flagLibrary.x, flagLibrary.y, qualified);
        // Level badges exist for levels 2–5. The clamp keeps higher levels on the level-5 badge.
        if (level > 1) CopyImage(Image("Tracks/level_" + Mathf.Clamp(level, 1, 5)), 24, 96);
        if (progress != null && progress.Qualified(level, index)) { Laurel(4, 108); Text("QUALIFIED", 140, 148, true); }
        Fill(0, 160, Width, 64, Black);
        Text(countries[index] + "  LEVEL " + level, 8, 168, true);
        // Distance for this level, clamped to the five catalog entries and formatted with one
        // decimal and a period separator in any locale.
        Text(RashCountryCatalog.Get(index).miles[Mathf.Clamp(level - 1, 0, 4)].ToString("0.0", CultureInfo.InvariantCulture) + " MILES", 240, 168, true);
        int listed = 0;
        for (int i = 0; i < countries.Length; i++)
        {
            if (!RashCampaignProgress.Available(i, level)) continue;
            // listed counts only shown countries, so skipped ones leave no gaps. Slot 4, for
            // example, goes to column 1, row 1: (112, 196).
            int x = 8 + listed % 3 * 104, y = 184 + listed / 3 * 12; ++listed;
            if (i == index) Border(x - 4, y - 2, 100, 11, Red);
            Text(countries[i], x, y, i == index);
            if (progress != null && progress.Qualified(level, i))
            {
                // Small green and yellow mark at the right end of the slot, marking countries
                // already qualified at this level.
                Fill(x + 86, y + 2, 3, 3, new Color32(109, 219, 36, 255));
                Fill(x + 87, y + 1, 1, 5, new Color32(219, 219, 0, 255));
            }
        }
        return Commit();
    }
    /// <summary>
    /// Paints a laurel emblem out of small rectangles: five leaves on each side, each with a dark
    /// outline, a leaf body and a light highlight, plus a stem bar below.
    /// </summary>
    void Laurel(int x, int y)
    {
        Color32 leaf = new Color32(182, 146, 0, 255), light = new Color32(255, 219, 36, 255);
        for (int side = -1; side <= 1; side += 2)
            for (int n = 0; n < 5; n++)
            {
                // side is -1 for the left half and +1 for the right. The horizontal offset shrinks
                // from 6 to 4 as n grows (n / 2 is integer division), pulling leaves inward as
                // they descend 3 px each.
                int cx = x + 9 + side * (6 - n / 2), cy = y + 3 + n * 3;
                Fill(cx - 1, cy - 2, 5, 5, new Color32(0, 36, 36, 255));
                Fill(cx, cy, 3, 2, leaf);
                Fill(cx + (side < 0 ? 1 : -1), cy - 1, 2, 1, light);
            }
        Fill(x + 7, y + 18, 6, 2, new Color32(219, 182, 0, 255));
    }
    /// <summary>
    /// Simple shop screen showing a bike name and cash over the shop art. index affects only the
    /// cache key, not the drawing.
    /// </summary>
    public Texture2D Shop(string bike, int index, int cash)
    {
        if (!Begin("SHOP" + bike + index + cash, shop)) return output;
        Text("PLAYER A", 16, 152, true); Text("CASH+TRADE $" + cash, 128, 152, true);
        Border(20, 174, 280, 20, Red);
        Center(bike, 180); Center("LEFT / RIGHT BROWSE", 200, false); Center("ATTACK / ESC RETURN", 212, false);
        return Commit();
    }
    /// <summary>
    /// Full garage screen for the home, bikes and upgrades pages, including the purchase
    /// confirmation. Every garage and shop field that changes the drawing goes into the key.
    /// </summary>
    public Texture2D Shop(RashGarage garage, RashShop state, string playerName = "PLAYER A")
    {
        string key = string.Concat("GARAGE", garage.Version, "_", garage.Cash, "_", garage.OwnedBike, "_", state.Page,
            "_", state.Category, "_", state.Cursor, "_", state.HomeSelection, "_", state.Confirm, "_", state.Yes, "_",
            state.Message, "_", playerName);
        if (!Begin(key, shop)) return output;
        // Home art follows the cursor over its first four entries and otherwise shows the last
        // home selection. The upgrades page shows one art per upgrade, or a generic image on Exit.
        if (state.Page == HomePage) CopyImage(Image("Shop/home_" + (state.Cursor < 4 ? state.Cursor : state.HomeSelection)), 0, 0);
        if (state.Page == BikesPage) CopyImage(Image("Shop/bike_" + state.SelectedBike), 0, 0);
        if (state.Page == UpgradesPage)
            CopyImage(Image("Shop/" + (state.Cursor < 4 ? "upgrade_" + state.Cursor : "upgrades")), 0, 0);

        // The text area is the bottom 80 rows (144–223), cleared to black.
        Fill(0, 144, Width, 80, Black);
        if (state.Page == HomePage)
        {
            Text(playerName, 40, 152, true); Text("CASH+TRADE", 128, 152, true); Text("$" + (garage.Cash + garage.TradeIn), 232, 152, true);
        }
        else if (state.Page == UpgradesPage) Center(playerName + ": $" + garage.Cash, 146, true, 7);
        else { Fill(0, 140, Width, 4, Black); Text(playerName, 8, 142, true, 7); Text("CASH+TRADE $" + (garage.Cash + garage.TradeIn), 132, 142, true, 7); }
        // Confirmation replaces the page's list with the item, price, resulting cash and a Yes/No
        // choice.
        if (state.Confirm)
        {
            string item = state.Page == BikesPage ? RashBikeCatalog.Get(state.SelectedBike).name : RashShop.UpgradeNames[state.Cursor];
            int price = state.Page == BikesPage ? RashBikeCatalog.Get(state.SelectedBike).price : RashBikeCatalog.UpgradePrice(garage.OwnedBike, state.Cursor);
            Center("BUY " + item + "?", 160, true, 7);
            // With unlimited money, cash is shown unchanged. Otherwise the price is deducted, and
            // a bike purchase also adds the trade-in. For example, cash 5000, price 3000 and
            // trade-in 1000 give 3000.
            int after = garage.UnlimitedMoney ? garage.Cash : garage.Cash - price + (state.Page == BikesPage ? garage.TradeIn : 0);
            Center("$" + price + "   CASH AFTER $" + after, 174, true, 7);
            Border(state.Yes ? 72 : 184, 190, 64, 16, Red);
            Text("YES", 88, 194, state.Yes); Text("NO", 200, 194, !state.Yes);
            Center("BRAKE / START YES   ATTACK BACK", 212, false, 7);
        }
        else if (state.Page == BikesPage)
        {
            // Six slots in two columns of three: five bikes from the current category (category ×
            // 5 + i), then Exit.
            for (int i = 0; i < 6; i++)
            {
                int x = i < 3 ? 8 : 168, y = 158 + i % 3 * 14;
                if (i == state.Cursor) Border(x - 3, y - 2, 152, 12, Red);
                Text(i == 5 ? "EXIT" : RashBikeCatalog.Get(state.Category * 5 + i).name, x, y, i == state.Cursor, 7);
            }
            string message = state.Message;
            // With no state message and a bike highlighted, the status line says whether it is the
            // owned bike and lists its nitro charges. Either part may be empty.
            if (message.Length == 0 && state.Cursor < 5)
            {
                RashBikeCatalog.Bike shown = RashBikeCatalog.Get(state.SelectedBike);
                message = (shown.index == garage.OwnedBike ? "YOUR BIKE" : "") + (shown.nitro > 0 ? "  NITRO CHARGES " + shown.nitro : "");
            }
            Center(message, 202, true, 7); Center("BRAKE / START SELECT  ATTACK BACK", 216, false, 7);
        }
        else
        {
            // Home and upgrades share a five-slot grid with page-specific labels and x positions.
            string[] labels = state.Page == HomePage
                ? new[] { "RAT BIKES", "SPORT BIKES", "SUPER BIKES", "UPGRADES", "EXIT" } : RashShop.UpgradeNames;
            int[] xs = state.Page == HomePage ? new[] { 16, 104, 208, 56, 208 } : new[] { 8, 56, 248, 136, 208 };
            for (int i = 0; i < 5; i++)
                {
                    // RashShop.GridSlot decides the row: slots below 3 use y 184 and the rest use
                    // y 200.
                    int y = RashShop.GridSlot(i, state.Page == UpgradesPage) < 3 ? 184 : 200;
                    string text = state.Page == UpgradesPage && i == 4 ? "EXIT" : labels[i];
                    // Highlight width follows the label at 8 px per character plus 4 px padding on
                    // each side.
                    if (i == state.Cursor) Border(xs[i] - 4, y - 4, text.Length * 8 + 8, 16, Red);
                    Text(text, xs[i], y, i == state.Cursor);
                }
            if (state.Page == UpgradesPage && state.Cursor < 4)
            {
                Text(RashOptions.UpgradeDescriptions[state.Cursor], 16, 162, true, 7);
                // Price is right-aligned so it ends at x 304, using the 7 px advance. "$1500", for
                // example, starts at 269.
                string price = "$" + RashBikeCatalog.UpgradePrice(garage.OwnedBike, state.Cursor); Text(price, 304 - price.Length * 7, 162, true, 7);
            }
            // With no message, an upgrade whose bit is set in garage.Upgrades (bit number =
            // cursor) is labeled as installed. Otherwise the control hint is shown unhighlighted.
            string action = state.Message;
            if (action.Length == 0 && state.Page == UpgradesPage && state.Cursor < 4
                && (garage.Upgrades & 1 << state.Cursor) != 0) action = "UPGRADE INSTALLED";
            Center(action.Length > 0 ? action : "BRAKE SELECT  ATTACK BACK", 216, action.Length > 0, 7);
        }
        return Commit();
    }
    /// <summary>
    /// Renders the options root page using freshly constructed default state objects.
    /// </summary>
    public Texture2D Options() { return Options(new RashOptions(), new RashPlayerProfile(), new RashGarage(false, null), new RashInventory(), false); }

    /// <summary>
    /// Options menu screen and its subpages, all drawn on the Card frame. The key covers every
    /// field shown, including lifetime stats.
    /// </summary>
    public Texture2D Options(RashOptions state, RashPlayerProfile player, RashGarage garage, RashInventory inventory, bool hasSave)
    {
        RashLifetimeStats stats = player.stats;
        string key = string.Concat("OPTIONS_", state.Page, "_", state.Cursor, "_", state.Character, "_", state.Draft,
            "_", state.Message, "_", state.CheatCursor, "_", state.Country, "_", state.Level, "_", state.LoadYes,
            "_", state.UnlimitedMoney, "_", inventory.HeldWeapon, "_", player.name, "_", player.riderColor,
            "_", player.bikeColor, "_", player.vibrationDisabled, "_", state.MusicAttempts, "_", hasSave,
            "_", stats.milesDriven, "_", stats.racesCompleted, "_", stats.hitsLanded, "_", stats.hitsReceived,
            "_", stats.wrecks, "_", stats.busted);
        // Begin clears the buffer, and Card then copies the main art over it.
        if (!Begin(key)) return output;
        string title = state.Page == RashOptions.View.Root ? "GAME OPTIONS" : state.Page == RashOptions.View.Name ? "SET NAME"
            : state.Page == RashOptions.View.Sound ? "SET SOUND" : state.Page == RashOptions.View.RiderColor ? "SET PLAYER COLOR"
            : state.Page == RashOptions.View.BikeColor ? "SET BIKE COLOR" : state.Page == RashOptions.View.Stats ? "LIFETIME STATS"
            : state.Page == RashOptions.View.Cheats ? "DEBUG CHEATS" : state.Page == RashOptions.View.Level ? "LEVEL SELECT"
            : state.Page == RashOptions.View.Weapon ? "CHOOSE WEAPON" : state.Page == RashOptions.View.NewGame ? "NEW GAME?" : "LOAD GAME?";
        Card(title);
        if (state.Page == RashOptions.View.Root)
            for (int i = 0; i < RashOptions.Items.Length; i++)
            {
                // Root items sit on 9 px rows from y 80, with the highlight 256 px wide.
                int y = 80 + i * 9; if (i == state.Cursor) Border(32, y - 2, 256, 10, Red);
                // Entry 8 shows the player's current vibration setting in place of its static
                // label.
                string item = i == 8 ? "VIBRATION: " + (player.vibrationDisabled ? "OFF" : "ON") : RashOptions.Items[i];
                Text(item, 40, y, i == state.Cursor, 7);
            }
        else if (state.Page == RashOptions.View.Name)
        {
            for (int i = 0; i < 10; i++)
            {
                // Draft is padded to ten characters, so empty positions render as spaces (not in
                // Chars, so nothing is drawn) while keeping their underline.
                int x = 88 + i * 14; Text(state.Draft.PadRight(10)[i].ToString(), x, 100, true);
                Fill(x, 111, 8, 1, Blue);
                if (i == state.Character) Border(x - 3, 96, 14, 20, Red);
            }
            Center("LEFT / RIGHT CHOOSE POSITION", 134, false, 7); Center("UP / DOWN CHANGE CHARACTER", 148, false, 7);
            Center("BRAKE / START SAVE NAME", 170, true, 7); Center("ATTACK / ESC CANCEL", 184, false, 7);
        }
        else if (state.Page == RashOptions.View.Sound)
        {
            Center("MUSIC: ON", 96); Border(96, 90, 128, 20, Red); Center("TURN MUSIC OFF?", 126, false);
            Center("NO ENGINE NOISE. JUST THE MUSIC.", 150, false, 7);
        }
        else if (state.Page == RashOptions.View.RiderColor || state.Page == RashOptions.View.BikeColor)
        {
            // The rider and bike colour pages share one layout, differing only in which profile
            // field marks the selected swatch name.
            int selected = state.Page == RashOptions.View.RiderColor ? player.riderColor : player.bikeColor;
            for (int i = 0; i < 7; i++)
            {
                int y = 84 + i * 14;
                if (i == selected) Border(28, y - 2, 144, 12, Red);
                Text(RashOptions.Colors[i], 36, y, i == selected);
            }
            // Live preview of the rider with the current colours, drawn to the right of the list.
            AppearancePreview(player, 202, 84);
        }
        else if (state.Page == RashOptions.View.Stats)
        {
            string[] labels = { "MILES DRIVEN", "RACES COMPLETED", "HITS LANDED", "HITS RECEIVED", "WRECKS", "BUSTED" };
            string[] values = { stats.milesDriven.ToString("0.00", CultureInfo.InvariantCulture), stats.racesCompleted.ToString(),
                stats.hitsLanded.ToString(), stats.hitsReceived.ToString(), stats.wrecks.ToString(), stats.busted.ToString() };
            for (int i = 0; i < labels.Length; i++) { Text(labels[i], 28, 88 + i * 16, true, 7); Text(values[i], 216, 88 + i * 16, true, 7); }
        }
        else if (state.Page == RashOptions.View.Cheats)
        {
            string[] items = { "UNLIMITED MONEY: " + (state.UnlimitedMoney ? "ON" : "OFF"), "LEVEL SELECT", "CHOOSE WEAPON", "BACK" };
            for (int i = 0; i < items.Length; i++) { int y = 90 + i * 22; if (i == state.CheatCursor) Border(28, y - 3, 264, 15, Red); Text(items[i], 36, y, i == state.CheatCursor, 7); }
        }
        else if (state.Page == RashOptions.View.Level)
        {
            Center(RashCountryCatalog.Get(state.Country).name, 96); Center("LEVEL " + state.Level, 120);
            Center("LEFT / RIGHT COUNTRY", 148, false, 7); Center("UP / DOWN LEVEL", 162, false, 7);
            Center("ORIGINAL LEVEL ROUTE", 180, false, 7);
        }
        else if (state.Page == RashOptions.View.Weapon)
        {
            Center(RashCombat.WeaponName(inventory.HeldWeapon), 108); Center("LEFT / RIGHT OR UP / DOWN", 140, false, 7);
            Center("WEAPON IS HIDDEN UNTIL USED", 164, false, 7);
        }
        else if (state.Page == RashOptions.View.NewGame)
        {
            Center("START A FRESH GAME?", 96, true, 7); Center("RESETS CURRENT PROGRESS", 116, false, 7);
            Center("REPLACES YOUR CONTINUE SAVE", 132, false, 7);
            Border(state.LoadYes ? 72 : 184, 152, 64, 16, Red); Text("YES", 88, 156, state.LoadYes); Text("NO", 200, 156, !state.LoadYes);
        }
        else if (state.Page == RashOptions.View.Load)
        {
            Center(hasSave ? "RESTORE YOUR SAVED GAME?" : "NO SAVED GAME", 100, true, 7); Center("CURRENT PROGRESS WILL BE REPLACED", 124, false, 7);
            Border(state.LoadYes ? 72 : 184, 152, 64, 16, Red); Text("YES", 88, 156, state.LoadYes); Text("NO", 200, 156, !state.LoadYes);
        }
        if (state.Message.Length > 0) Center(state.Message, 196, true, 7);
        Center("BRAKE / START SELECT  ATTACK / ESC BACK", 208, false, 7);
        return Commit();
    }
    /// <summary>
    /// Draws a recoloured 96×80 idle rider preview with its top-left at (x, y). Each pixel that
    /// exactly matches a key colour is replaced by the player's colour at the same index.
    /// </summary>
    void AppearancePreview(RashPlayerProfile player, int x, int y)
    {
        // On first use, the idle sheet is read back through a temporary RenderTexture, so
        // GetPixels32 works on a CPU copy of the blitted image. The previous active render target
        // is restored, and the temporary objects are released.
        if (previewSource == null)
        {
            var library = JsonUtility.FromJson<RashRiderAnimation.Library>(Resources.Load<TextAsset>("RoadRash3/Combat/combat_clips").text);
            var sheet = Resources.Load<Texture2D>("RoadRash3/Combat/" + library.idle);
            var temporary = RenderTexture.GetTemporary(sheet.width, sheet.height, 0, RenderTextureFormat.ARGB32);
            var previous = RenderTexture.active;
            Graphics.Blit(sheet, temporary); RenderTexture.active = temporary;
            var copy = new Texture2D(sheet.width, sheet.height, TextureFormat.RGBA32, false);
            copy.ReadPixels(new Rect(0, 0, sheet.width, sheet.height), 0, 0); copy.Apply();
            previewSource = copy.GetPixels32(); RenderTexture.active = previous; RenderTexture.ReleaseTemporary(temporary); Object.Destroy(copy);
        }
        var appearance = RashRiderAppearance.ForPlayer(player.bikeColor, player.riderColor);
        // Keys and Colors are parallel arrays: an exact match with Keys[i] becomes Colors[i], and
        // unmatched texels keep their own colour.
        Color32[] source = RashRiderAppearance.Keys;
        Color32[] target = appearance.Colors;
        for (int row = 0; row < 80; row++)
            for (int column = 0; column < 96; column++)
            {
                // Source is read as 80 rows with a 96-pixel stride, flipped so row 0 is the top of
                // the preview.
                Color32 texel = previewSource[(79 - row) * 96 + column];
                if (texel.a == 0) continue;
                for (int i = 0; i < source.Length; i++)
                    if (texel.Equals(source[i])) { texel = target[i]; break; }
                // Only the right and bottom edges are clipped, because callers pass a non-negative
                // origin.
                if (x + column < Width && y + row < Height) pixels[(223 - y - row) * Width + x + column] = texel;
            }
    }
    /// <summary>
    /// Post-race dialogue screen: a commentator portrait and lines picked by outcome, place,
    /// formatted time, and an optional cash receipt.
    /// </summary>
    public Texture2D Results(RashRaceState race, string country, float elapsed, int adviserGrudge = 0, int level = 1,
        RashGarage.Receipt receipt = null)
    {
        // A game over reason containing "BUST" counts as busted, any other game over as wrecked. A
        // finish at place 3 or better counts as qualified, and anything else as a loss.
        string outcome = race.State == RashRaceState.Phase.GameOver
            ? (race.GameOverReason.Contains("BUST") ? "busted" : "wrecked")
            : race.Place <= 3 ? "qualified" : "loss";
        // The key uses the outcome rather than the exact place. A receipt adds its cash, and its
        // absence adds -1.
        string key = outcome + country + elapsed + adviserGrudge + level + (receipt != null ? receipt.Cash : -1);
        if (!Begin("DIALOGUE" + key, ReadDialogue("background"))) return output;
        RashPostRaceDialogue.Comment comment = RashPostRaceDialogue.Select(country, outcome, level, adviserGrudge);
        if (comment != null)
        {
            Texture2D portrait = Resources.Load<Texture2D>("RoadRash3/Dialogue/" + comment.portrait);
            CopyImage(portrait, 0, 32);
            Text(comment.name, 144, 40, true);
            for (int i = 0; i < comment.lines.Length; i++) Text(comment.lines[i], 136, 64 + i * 16, true);
        }
        ResultColumn("PLACE " + race.Place + " / 16", 88, 180);
        // Time is rounded to tenths before splitting. For example, 125.37 s becomes 1254 tenths:
        // 1254 / 600 = 2 minutes and 1254 % 600 / 10 = 5.4 s, shown as 02:05.4.
        ResultColumn(string.Format(CultureInfo.InvariantCulture, "TIME {0:00}:{1:00.0}", Mathf.RoundToInt(elapsed * 10) / 600, Mathf.RoundToInt(elapsed * 10) % 600 / 10f), 232, 180);
        if (receipt != null)
        {
            ResultColumn(receipt.Label + " " + (receipt.Delta >= 0 ? "+" : "-") + "$" + System.Math.Abs(receipt.Delta), 88, 192);
            ResultColumn("CASH $" + receipt.Cash, 232, 192);
        }
        Center("PRESS START TO CONTINUE", 210); return Commit();
    }
    /// <summary>
    /// Centers text on a given x using the 7 px advance. "CASH $500" is 63 px wide, so with center
    /// 232 it starts at 232 - 32 = 200.
    /// </summary>
    void ResultColumn(string text, int center, int y) { text = prompts.Rewrite(text); Text(text, center - (text.Length * 7 + 1) / 2, y, true, 7); }
    static Color32[] ReadDialogue(string name) { return Resources.Load<Texture2D>("RoadRash3/Dialogue/" + name).GetPixels32(); }
    /// <summary>
    /// Pastes a texture with its top-left at (x, y), clipped to the screen. When masked, fully
    /// transparent texels leave the buffer untouched.
    /// </summary>
    void CopyImage(Texture2D texture, int x, int y, bool masked = false)
    {
        Color32[] source = texture.GetPixels32();
        for (int row = 0; row < texture.height; row++)
            for (int column = 0; column < texture.width; column++)
            {
                int destinationX = x + column, destinationY = y + row;
                // Source rows are flipped so texture row 0 is the image's top line.
                Color32 texel = source[(texture.height - 1 - row) * texture.width + column];
                if (destinationX >= 0 && destinationX < Width && destinationY >= 0 && destinationY < Height
                    && (!masked || texel.a > 0))
                    pixels[(223 - destinationY) * Width + destinationX] = texel;
            }
    }
    /// <summary>
    /// Transparent overlay with the job target's name and status on a translucent black band at the
    /// top of the screen.
    /// </summary>
    public Texture2D AssignmentLabel(RashSecondChance job)
    {
        if (!Begin("JOB_LABEL" + job.State.targetName + job.State.secured)) return output;
        // Alpha 190 keeps the band partly see-through where the output is composited over the game
        // view.
        Fill(48, 5, 224, 28, new Color32(0, 0, 0, 190));
        Center("TARGET: " + job.State.targetName, 8); Center(job.State.secured ? "TARGET DOWN - PULL OVER" : "YELLOW LEATHERS", 20, true, 7);
        return Commit();
    }
    /// <summary>
    /// Second-chance job screen: the offer with Yes/No while pending, otherwise the success or
    /// failure outcome with a continue prompt.
    /// </summary>
    public Texture2D SecondChance(RashSecondChance job, bool yes, int cash)
    {
        RashSecondChance.Data offer = job.State;
        // A pending job is an offer. Otherwise the job phase picks success, and any other phase is
        // treated as failure.
        string phase = job.Pending ? "offer" : offer.phase == RashSecondChance.Phase.Success ? "success" : "failure";
        if (!Begin("SECOND_CHANCE" + offer.job + phase + offer.level + offer.country + offer.targetName + yes + cash, ReadDialogue("background"))) return output;
        RashMissionDialogue.Comment comment = RashMissionDialogue.Get(offer, phase);
        if (comment != null)
        {
            CopyImage(Resources.Load<Texture2D>("RoadRash3/Missions/" + comment.portrait), 0, 32);
            Text(comment.name, 136, 32, true);
            for (int i = 0; i < comment.lines.Length; i++) Text(comment.lines[i], 136, 52 + i * 14, true);
        }
        if (job.Pending)
        {
            Text("TARGET: " + offer.targetName, 136, 118, true, 7); Text("YELLOW LEATHERS", 136, 134, true, 7);
            Center("SUPPLIED: " + RashCombat.WeaponName(job.SuppliedWeapon), 156, true, 7);
            Text("YES", 80, 180, yes); Text("NO", 216, 180, !yes);
            Border(yes ? 72 : 208, 176, 40, 16, Red);
            Center("FAIL: LEVEL 1 / $1000 / PERRO", 198, true, 7);
            Center(prompts.Footer, 212, true, 7);
        }
        else { Center(phase == "success" ? "COST WAIVED - CASH $" + cash : "LEVEL 1 / $1000 / STOCK PERRO 125", 176, true, 7); Center(prompts.Continue, 210, true, 7); }
        return Commit();
    }
    /// <summary>
    /// Transparent overlay with a translucent band and the demo prompt. Its fixed key means it is
    /// painted once and then reused until another screen draws.
    /// </summary>
    public Texture2D AttractLabel()
    {
        if (!Begin("ATTRACT_LABEL")) return output;
        Fill(64, 5, 192, 14, new Color32(0, 0, 0, 190)); Center("DEMO - PRESS ANY BUTTON", 8); return Commit();
    }
    /// <summary>
    /// Full-screen exit prompt on the Card frame, with the highlight around Yes or No.
    /// </summary>
    public Texture2D ExitConfirmation(bool yes)
    {
        if (!Begin("EXIT" + yes)) return output;
        Card("EXIT GAME?"); Center("RETURN TO DESKTOP?", 92); Text("YES", 84, 130, yes); Text("NO", 212, 130, !yes);
        Border(yes ? 76 : 204, 124, 40, 20, Red); Center(prompts.Footer, 188, true, 7); return Commit();
    }
    /// <summary>
    /// Pause overlay on a transparent buffer: either the framed controls list from the current
    /// prompts or the centered pause menu.
    /// </summary>
    public Texture2D Pause(int selected, bool controls, string[] items)
    {
        // items is not in the key. Changing the labels without changing selection or mode reuses
        // the previous texture.
        if (!Begin("PAUSE" + selected + controls)) return output;
        if (controls)
        {
            Fill(4, 4, 312, 216, Black); Border(4, 4, 312, 216, Blue);
            Center("CONTROLS", 12); string[] lines = prompts.Controls;
            for (int i = 0; i < lines.Length; i++) Text(lines[i], 12, 30 + i * 10, false, 7);
            Center("BRAKE / START / ATTACK / ESC BACK", 204, true, 7);
        }
        else
        {
            Fill(40, 28, 240, 172, Black); Border(40, 28, 240, 172, Blue);
            Center("PAUSED", 42);
            for (int index = 0; index < items.Length; index++)
            {
                // Menu rows are 24 px apart from y 72. The highlight starts 5 px above each row,
                // matching PauseHitRect.
                int y = 72 + index * 24; if (index == selected) Border(64, y - 5, 192, 18, Red);
                Center(items[index], y, index == selected);
            }
            Center("F2 HIDE / SHOW PAUSE", 210, false); Center("UP / DOWN SELECT", 178, false); Center("BRAKE CONFIRM  ATTACK RESUME", 190, false, 7);
        }
        return Commit();
    }
    /// <summary>
    /// Controller-mapping step screen: the device name, step number, the prompt to press, and a
    /// duplicate-button warning whenever message is non-empty.
    /// </summary>
    public Texture2D ControllerSetup(int phase, string prompt, string device, int steps = 6, string message = "") {
        if (!Begin("PADSETUP" + phase + device + steps + message)) return output;
        Card("CUSTOM CONTROLLER SETUP");
        // Device labels are cut to 34 characters, which is 238 px at the 7 px advance and fits
        // inside the card.
        string label = device.ToUpperInvariant(); if (label.Length > 34) label = label.Substring(0, 34);
        // phase is zero-based, so phase 0 with six steps reads "1 OF 6".
        Center(label, 88, false, 7); Center((phase + 1) + " OF " + steps, 112, false); Center(prompt, 136);
        Center(message.Length > 0 ? "BUTTON ALREADY USED!" : "RELEASE BETWEEN EACH STEP", 160, false);
        Center("ESC CANCEL   MAPPING IS SAVED", 192, false); return Commit();
    }
    /// <summary>
    /// Fits the 320×224 screen into a width×height area, centered. Scales of 1 or more are floored
    /// to a whole number so pixels stay uniform. For example, 1920×1080 gives min(6, 4.82) → 4, a
    /// 1280×896 rect at (320, 92). Below 1 the fractional scale is kept.
    /// </summary>
    public static Rect Destination(float width, float height)
    {
        float scale = Mathf.Min(width / Width, height / Height);
        // The 0.005 tolerance keeps a scale computed as 2.999… from flooring to 2.
        if (scale >= 1f) scale = Mathf.Floor(scale + 0.005f);
        return new Rect(Mathf.Floor((width - Width * scale) / 2f), Mathf.Floor((height - Height * scale) / 2f), Width * scale, Height * scale);
    }
    /// <summary>
    /// On-screen rectangle of pause item index, scaled like OpeningHitRect. 67 + index × 24 is the
    /// drawn border top (row y - 5).
    /// </summary>
    public static Rect PauseHitRect(int index, Rect destination)
    {
        return new Rect(destination.x + 64f * destination.width / Width,
            destination.y + (67 + index * 24) * destination.height / Height,
            192f * destination.width / Width, 18f * destination.height / Height);
    }
    /// <summary>
    /// Destroys the output texture. Every screen method returns this same texture, so callers must
    /// stop using it afterwards.
    /// </summary>
    public void Dispose() { if (output) Object.Destroy(output); }
}
