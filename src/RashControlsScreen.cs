/*
 * Draws a controls menu into a fixed 796x448 array of pixels and uploads it to a single
 * point-filtered texture. Input moves a six-row cursor and acts on the current row: it cycles the
 * view or the scheme, starts custom setup, restores defaults, or opens a shortcuts page. It
 * returns true when the menu should close. Build redraws only when its state key changes, drawing
 * from two 8x8 bitmap font sheets and scaled pictures, and then Commit uploads the result. The
 * pixel rows are stored bottom-up, so every drawing helper takes a top-down y and flips it in
 * Fill.
 */
using UnityEngine;

public sealed class RashControlsScreen {
    public const int Width = 796, Height = 448;
    /// <summary>
    /// Glyph order of both font sheets: the character at index c occupies the c-th 8-pixel column.
    /// Characters not listed, apart from four drawn shapes, draw nothing but still advance the pen.
    /// </summary>
    const string Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ ?!,.;:$()+-'=/";
    /// <summary>
    /// gold is the highlighted font and blue the plain one. pixels is the whole frame, with row 0
    /// at the bottom as the texture stores it.
    /// </summary>
    readonly Color32[] gold, blue, pixels = new Color32[Width * Height];
    readonly Texture2D texture, xbox, playstation, keyboard, chain;
    public int Cursor { get; private set; }
    public bool Shortcuts { get; private set; }
    public int View { get; private set; } = -1; // -1 auto, then keyboard/Xbox/PlayStation/Genesis
    public bool FullSetup { get; private set; } = true;
    /// <summary>
    /// State key of the last frame drawn; null forces the next Build to redraw.
    /// </summary>
    string lastKey;

    /// <summary>
    /// The font sheets are copied once into arrays, so a missing font asset fails here. Missing
    /// pictures are skipped later, when they are drawn.
    /// </summary>
    public RashControlsScreen() {
        gold = Resources.Load<Texture2D>("RoadRash3/Menus/font_gold").GetPixels32();
        blue = Resources.Load<Texture2D>("RoadRash3/Menus/font_blue").GetPixels32();
        xbox = Resources.Load<Texture2D>("RoadRash3/Menus/Controls/xbox");
        playstation = Resources.Load<Texture2D>("RoadRash3/Menus/Controls/playstation");
        keyboard = Resources.Load<Texture2D>("RoadRash3/Menus/Controls/keyboard");
        chain = Resources.Load<Texture2D>("RoadRash3/Dialogue/background");
        texture = new Texture2D(Width, Height, TextureFormat.ARGB32, false) {
            name = "Device controls",
            filterMode = FilterMode.Point
        };
    }

    /// <summary>
    /// Clearing lastKey makes the first Build after opening redraw, even if no keyed value changed.
    /// </summary>
    public void Open() { Cursor = 0; View = -1; Shortcuts = false; lastKey = null; }
    /// <summary>
    /// View 0 forces the keyboard, 1 and 2 force the two gamepad families, and 3 or more forces the
    /// custom family. Any negative view follows the device's own prompt family.
    /// </summary>
    public RashInputFamily Family(RashControllerInput input) {
        if (View == 0) return RashInputFamily.Keyboard;
        if (View == 1) return RashInputFamily.Xbox;
        if (View == 2) return RashInputFamily.PlayStation;
        if (View >= 3) return RashInputFamily.Genesis;
        return input.PromptFamily;
    }

    /// <summary>
    /// Back or P first closes the shortcuts page if it is open; otherwise it asks to close the
    /// menu.
    /// </summary>
    public bool Input(RashControllerInput input) {
        bool back = input.BackPressed || input.Down(KeyCode.P);
        if (Shortcuts) { if (back || input.SelectPressed) Shortcuts = false; return false; }
        if (back) return true;
        int vertical = input.Down(KeyCode.DownArrow) ? 1 : input.Down(KeyCode.UpArrow) ? -1 : 0;
        int horizontal = input.Down(KeyCode.RightArrow) ? 1 : input.Down(KeyCode.LeftArrow) ? -1 : 0;
        // Adding 6 keeps the modulo non-negative, so Up on row 0 wraps to row 5.
        Cursor = (Cursor + vertical + 6) % 6;
        bool accept = input.SelectPressed;
        if (Cursor == 0 && (horizontal != 0 || accept))
            View = (View + 1 + (horizontal < 0 ? -1 : 1) + 5) % 5 - 1;
        // Treats the scheme as one of three ordered values; adding 3 lets Left on the first value
        // wrap to the last. The keyboard view skips this because its layout is fixed.
        if (Cursor == 1 && Family(input) != RashInputFamily.Keyboard && (horizontal != 0 || accept))
            input.SetScheme((RashControlScheme)(((int)input.Scheme + (horizontal < 0 ? -1 : 1) + 3) % 3));
        if (Cursor == 2) {
            // Left or Right toggles between full and three-button setup. Select then starts setup
            // on the active device in the chosen mode.
            if (horizontal != 0) FullSetup = !FullSetup;
            if (accept) input.BeginSetup(input.ActiveDevice, FullSetup);
        }
        if (Cursor == 3 && accept) input.RestoreDefaults();
        if (Cursor == 4 && accept) Shortcuts = true;
        return Cursor == 5 && accept;
    }

    /// <summary>
    /// Always returns the same texture object; its pixels are rebuilt only when the state key
    /// differs from the last one.
    /// </summary>
    public Texture2D Build(RashControllerInput input) {
        RashInputFamily family = Family(input);
        bool playstation = family == RashInputFamily.PlayStation;
        bool keyboardLayout = family == RashInputFamily.Keyboard;
        bool customShape = family == RashInputFamily.Genesis || input.Scheme == RashControlScheme.Custom;
        // Values read while drawing but not part of this key, such as MappingLabel text and the
        // prompt footer, appear only after a keyed value changes or Open clears lastKey.
        string key = Cursor + ":" + View + ":" + Shortcuts + ":" + FullSetup + ":" + family + ":" + input.PromptFamily + ":" + input.Scheme + ":" + input.HasCustomMapping + ":" + input.DeviceName + ":" + input.SettingsVersion;
        if (lastKey == key) return texture;
        lastKey = key;
        // Clears the frame to opaque black so a redraw leaves nothing from the previous frame.
        for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(0, 0, 0, 255);
        if (chain) {
            // Each call stretches a 320x8 strip of the background into a full-width band 16 pixels
            // tall: one at the top, one at the bottom.
            Image(chain, 0, 8, Width, 16, new RectInt(0, 8, 320, 8));
            Image(chain, 0, 424, Width, 16, new RectInt(0, 200, 320, 8));
        }
        // Blanks the middle 320 pixels of the top band, from (796-320)/2 = 238, so the title sits
        // on black.
        Fill(238, 4, 320, 32, new Color32(0, 0, 0, 255));
        Center(Shortcuts ? "KEYBOARD SHORTCUTS" : "CONTROLS", 14, true, 2);
        string title = keyboardLayout ? "KEYBOARD"
            : playstation ? "PLAYSTATION"
            : family == RashInputFamily.Genesis ? "CUSTOM / GENESIS" : "GAMEPAD";

        if (Shortcuts) {
            Image(keyboard, 178, 78, 440, 165);
            string[] rows = { "F1  CONTROLS", "F2  HIDE / SHOW PAUSE OVERLAY", "F4  NORMAL / CRT / INTERLACED", "F5  CUSTOM CONTROLLER SETUP", "F6 / ALT+ENTER  WINDOW MODE" };
            // The shortcut rows alternate between the gold and blue fonts, 26 pixels apart.
            for (int i = 0; i < rows.Length; i++) Center(rows[i], 258 + i * 26, i % 2 == 0, 2);
            Center("SELECT OR BACK TO RETURN", 406, false);
            return Commit();
        }

        Row("VIEW: " + (View < 0 ? "AUTO - " : "") + title, 48, 0);
        Row("SCHEME: " + (keyboardLayout ? "KEYBOARD - FIXED" :
            family == RashInputFamily.Genesis ? "CUSTOM" : input.Scheme.ToString().ToUpperInvariant()), 76, 1);

        if (keyboardLayout) {
            Image(keyboard, 178, 108, 440, 165);
            Label("A", "BRAKE", 22, 130);
            Label("S", "ACCELERATE", 22, 164);
            Label("D", "PUNCH / USE", 22, 198);
            Label("ARROWS", "STEER / WALK", 650, 130);
            Label("ENTER", "START / PAUSE", 650, 164);
            Label("P", "PAUSE", 650, 198);
            Text("UP + D  BACKHAND / ALTERNATE ATTACK", 30, 282);
            Text("DOWN + D  KICK", 30, 302);
            Text("DOUBLE TAP S  NITRO", 420, 282, false);
            Text("UP + ENTER  CYCLE WEAPONS", 420, 302, false);
        } else {
            Image(playstation ? this.playstation : xbox, 278, 110, 240, 176);
            // The custom family uses the three-button layout unless full custom is on. Other
            // families use it for the Classic scheme, or for the Custom scheme when a mapping
            // exists but is not full.
            bool classic = family == RashInputFamily.Genesis
                ? !input.CustomFull
                : input.Scheme == RashControlScheme.Classic ||
                  (customShape && !input.CustomFull && input.HasCustomMapping);
            // With a saved mapping, each action's button text comes from MappingLabel. The
            // three-button layout shows only the first four actions.
            if (customShape && input.HasCustomMapping) {
                string[] actions = { "brake", "gas", "attack", "start", "kick", "upper", "nitro", "gesture", "horn", "cycle" };
                string[] labels = { "BRAKE", "ACCELERATE", "PUNCH / USE", "PAUSE", "KICK", "ALTERNATE ATTACK", "NITRO", "CALIFORNIA HOWDY", "HORN", "CYCLE WEAPONS" };
                int visible = classic ? 4 : actions.Length;
                for (int i = 0; i < visible; i++) {
                    // Actions 0 to 4 fill the left column and 5 to 9 the right column, 30 pixels
                    // apart. For example, action 6 lands at x 538, y 152.
                    int x = i < 5 ? 22 : 538, y = 122 + i % 5 * 30;
                    Text(input.MappingLabel(actions[i]), x, y, false);
                    Text(labels[i], x, y + 11);
                }
            } else if (classic) {
                Label(playstation ? "□" : "X", "BRAKE", 22, 130);
                Label(playstation ? "×" : "A", "ACCELERATE", 22, 166);
                Label("STICK / D-PAD", "STEER", 22, 202);
                Label(playstation ? "○" : "B", "PUNCH / USE", 538, 130);
                Label("UP + ATTACK", "BACKHAND / ALT", 538, 166);
                Label("DOWN + ATTACK", "KICK", 538, 202);
            } else {
                // Five button and action pairs per side, 34 pixels apart; the button names change
                // with the gamepad family.
                string[] lefts = { playstation ? "L2" : "LT", playstation ? "R2" : "RT", "STICK / D-PAD", playstation ? "L1" : "LB", playstation ? "R1" : "RB" };
                string[] rights = { playstation ? "○" : "B", playstation ? "△" : "Y", playstation ? "×" : "A", playstation ? "□" : "X", "R3" };
                string[] leftLabels = { "BRAKE", "ACCELERATE", "STEER", "CALIFORNIA HOWDY", "HORN" };
                string[] rightLabels = { "PUNCH / USE", "BACKHAND / ALT", "KICK", "NITRO", "CYCLE WEAPONS" };
                for (int i = 0; i < 5; i++) { Label(lefts[i], leftLabels[i], 22, 112 + i * 34); Label(rights[i], rightLabels[i], 538, 112 + i * 34); }
            }
            Center(classic ? "UP + START: CYCLE WEAPONS    DOUBLE TAP GAS: NITRO" : "HOLD UPPER ATTACK OR KICK TO READY - RELEASE TO STRIKE", 286);
            string pause = customShape && input.HasCustomMapping ? input.MappingLabel("start") : playstation ? "OPTIONS" : "START";
            // Only a full custom mapping reports its own display-mode button. A partial mapping
            // names the F4 key instead.
            string screen = customShape && input.HasCustomMapping ? input.CustomFull ? input.MappingLabel("graphics") : "F4"
                : playstation ? "SHARE / CREATE" : "VIEW";
            // For the custom shape with no saved mapping, this notice replaces the pause and
            // display-mode hint.
            Center(customShape && !input.HasCustomMapping
                ? "NO CUSTOM MAPPING YET - DEFAULT MODERN CONTROLS ACTIVE"
                : pause + " PAUSE   " + screen + " DISPLAY MODE", 306, false);
        }

        Row("CUSTOM SETUP: " + (FullSetup ? "FULL PAD" : "3-BUTTON PAD"), 336, 2);
        Row("RESTORE DEFAULTS", 358, 3);
        Row("KEYBOARD SHORTCUTS", 380, 4);
        Row("BACK", 402, 5);
        Center(input.Prompts.Footer + "   UP / DOWN CHOOSE", 440, false);
        return Commit();
    }

    /// <summary>
    /// The selected row gets a red frame starting 4 pixels above the text and uses the gold font;
    /// other rows use blue.
    /// </summary>
    void Row(string text, int y, int index) {
        if (Cursor == index) Border(80, y - 4, Width - 160, 24);
        Center(text, y, Cursor == index, 2);
    }
    /// <summary>
    /// The button name is drawn in blue at double size, and the action name 17 pixels below in gold
    /// at normal size.
    /// </summary>
    void Label(string button, string action, int x, int y) { Text(button, x, y, false, 2); Text(action, x, y + 17, true, 1); }
    void Border(int x, int y, int w, int h) { var c = new Color32(255, 0, 0, 255); Fill(x, y, w, 1, c); Fill(x, y + h - 1, w, 1, c); Fill(x, y, 1, h, c); Fill(x + w - 1, y, 1, h, c); }
    /// <summary>
    /// Clips to the frame and flips y into the bottom-up rows; for example, y 0 writes array row
    /// 447.
    /// </summary>
    void Fill(int x, int y, int w, int h, Color32 c) {
        for (int yy = Mathf.Max(0, y); yy < Mathf.Min(Height, y + h); yy++)
            for (int xx = Mathf.Max(0, x); xx < Mathf.Min(Width, x + w); xx++) pixels[(Height - 1 - yy) * Width + xx] = c;
    }
    /// <summary>
    /// Assumes each character is 8 pixels wide at the given scale. For example, CONTROLS at scale 2
    /// is 128 wide, so x = (796-128)/2 = 334.
    /// </summary>
    void Center(string s, int y, bool selected = true, int scale = 1) { Text(s, (Width - s.Length * 8 * scale) / 2, y, selected, scale); }
    void Text(string s, int x, int y, bool selected = true, int scale = 1) {
        // Uppercasing first lets lowercase text find its glyph in Chars.
        s = s.ToUpperInvariant();
        for (int k = 0; k < s.Length; k++) {
            char character = s[k]; int c = Chars.IndexOf(character);
            Color32[] font = selected ? gold : blue;
            if (c >= 0) {
                for (int row = 0; row < 8; row++) for (int col = 0; col < 8; col++) {
                    // Each sheet is Chars.Length glyphs wide and read as 8 rows stored bottom-up,
                    // so 7 - row fetches the glyph from the top down. Transparent pixels are
                    // skipped, leaving what is beneath.
                    var p = font[(7 - row) * Chars.Length * 8 + c * 8 + col];
                    if (p.a > 0) Fill(x + col * scale, y + row * scale, scale, scale, p);
                }
            } else if ("△○×□".IndexOf(character) >= 0) {
                // Original font has no extra symbols. Draw the PlayStation symbols.
                for (int row = 0; row < 7; row++) for (int col = 0; col < 7; col++) {
                    // Each shape is drawn on a 7x7 grid: a ring with clipped corners, two
                    // diagonals, or a triangle with a flat base. Anything else becomes a square
                    // outline.
                    bool on = character == '○'
                        ? ((col == 0 || col == 6) && row > 1 && row < 5) || ((row == 0 || row == 6) && col > 1 && col < 5) || ((col == 1 || col == 5) && (row == 1 || row == 5))
                        : character == '×' ? row == col || row == 6 - col
                        : character == '△' ? (row == 6 || col == 3 - row / 2 || col == 3 + row / 2)
                        : (row == 0 || row == 6 || col == 0 || col == 6);
                    if (on) Fill(x + col * scale, y + row * scale, scale, scale, selected ? new Color32(255, 255, 0, 255) : new Color32(0, 146, 255, 255));
                }
            }
            // The pen moves on even for characters that drew nothing, so column spacing stays
            // fixed.
            x += 8 * scale;
        }
    }
    /// <summary>
    /// Without a crop, the whole picture is fitted inside the box with its aspect kept and then
    /// centred. With a crop, that region is stretched to fill the box exactly. Sampling is
    /// nearest-pixel, by integer division.
    /// </summary>
    void Image(Texture2D image, int x, int y, int w, int h, RectInt? crop = null) {
        if (!image) return;
        Color32[] source = image.GetPixels32();
        RectInt area = crop ?? new RectInt(0, 0, image.width, image.height);
        if (crop == null) {
            // For example, a 220x165 picture in a 440x165 box gets fit 1, stays 220 wide, and
            // moves 110 pixels right.
            float fit = Mathf.Min(w / (float)image.width, h / (float)image.height);
            int fitWidth = Mathf.RoundToInt(image.width * fit), fitHeight = Mathf.RoundToInt(image.height * fit);
            x += (w - fitWidth) / 2; y += (h - fitHeight) / 2; w = fitWidth; h = fitHeight;
        }
        for (int yy = 0; yy < h; yy++) for (int xx = 0; xx < w; xx++) {
            // Crop y counts from the top of the picture, so it is flipped into the source's
            // bottom-up rows.
            Color32 c = source[(image.height - 1 - area.y - yy * area.height / h) * image.width + area.x + xx * area.width / w];
            if (c.a > 0) Fill(x + xx, y + yy, 1, 1, c);
        }
    }
    /// <summary>
    /// Apply(false) uploads the pixels without building mipmaps.
    /// </summary>
    Texture2D Commit() { texture.SetPixels32(pixels); texture.Apply(false); return texture; }
    /// <summary>
    /// Largest centred rect with the menu's aspect that fits the area. For example, 1592x1000 gives
    /// scale 2, a 1592x896 rect, and a y offset of 52.
    /// </summary>
    public static Rect Destination(float width, float height) {
        float scale = Mathf.Min(width / Width, height / Height);
        return new Rect((width - Width * scale) / 2, (height - Height * scale) / 2, Width * scale, Height * scale);
    }
    public void Dispose() { if (texture) Object.Destroy(texture); }
}
