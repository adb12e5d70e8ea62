/*
 * Turns keyboard, gamepad and generic HID/joystick input into one per-frame state that callers
 * read as if every device were a keyboard. Each Poll call clears last frame's flags, then either
 * runs the interactive mapping setup or picks the active device. It then resolves that device's
 * buttons from the chosen scheme or from a saved per-device Profile, and records held states,
 * press edges and repeating direction edges under KeyCodes such as S, A, D, Return and the arrows.
 * Setup writes a Profile to PlayerPrefs as JSON under a hash of the device description, and Saved
 * reads it back through a cache keyed by deviceId.
 */
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

/// <summary>
/// Instance state is updated only by Poll, setup and the scheme methods, so the public getters are
/// meant to be read after Poll in the same frame.
/// </summary>
public sealed class RashControllerInput
{
    /// <summary>
    /// Set true when any key in KeyboardActions is used, and false when the pad produces a new
    /// action, setup finishes or the desktop session disables the keyboard.
    /// </summary>
    public bool KeyboardActive { get; private set; } = true;
    /// <summary>
    /// Action fields hold control paths relative to the device, such as "buttonSouth". modern marks
    /// a full-setup profile with the extra actions. right and up are recorded stick directions used
    /// to project raw movement; the defaults give an identity projection.
    /// </summary>
    [System.Serializable] public class Profile { public string brake, gas, attack, start, movement, kick, upper, nitro, gesture, horn, cycle, graphics; public bool modern; public UnityEngine.Vector2 right = UnityEngine.Vector2.right, up = UnityEngine.Vector2.up; }
    /// <summary>
    /// A null value is cached too, meaning the device has no saved profile.
    /// </summary>
    readonly System.Collections.Generic.Dictionary<int, Profile> profiles = new System.Collections.Generic.Dictionary<int, Profile>();
    InputDevice active;
    InputDevice setupDevice;
    Profile setup;
    /// <summary>
    /// Index of the current setup step, in the same order as the BasicSetup or FullSetup prompts.
    /// </summary>
    int phase;
    bool fullSetup;
    bool cycle;
    bool kickHeld;
    const string SchemeKey = "RASH_CONTROL_SCHEME_V1";
    RashControlScheme scheme;
    bool schemeLoaded;
    /// <summary>
    /// During setup, false until the device returns to neutral, so one press cannot fill two steps.
    /// </summary>
    bool released;
    /// <summary>
    /// While true, Poll ignores the active device until it is neutral, so a held button that
    /// changed a setting does not also act in game.
    /// </summary>
    bool consume;
    /// <summary>
    /// Whether a device was active at the end of the previous Poll; it limits Disconnected to a
    /// single frame after a live device vanishes.
    /// </summary>
    bool previousConnected;
    bool gas, brake, attack, menuSelect, menuBack;
    bool kick, upper, upperHeld, nitro, gesture, horn, graphics;
    public RashControlScheme Scheme
    {
        get
        {
            // Batch mode and the smoke run force Modern without touching PlayerPrefs; a stored
            // value is clamped to 0..2 so any saved int maps to a valid scheme.
            if (!schemeLoaded) { schemeLoaded = true; scheme = Application.isBatchMode || RashStandaloneSmoke.Active ? RashControlScheme.Modern : (RashControlScheme)Mathf.Clamp(PlayerPrefs.GetInt(SchemeKey, (int)RashControlScheme.Modern), 0, 2); }
            return scheme;
        }
    }
    /// <summary>
    /// Gamepads follow the scheme, and under Custom count as modern unless a saved profile says
    /// otherwise. Other devices are modern only with a saved full profile.
    /// </summary>
    bool ModernDevice => active != null && (active is Gamepad ? Scheme == RashControlScheme.Modern || (Scheme == RashControlScheme.Custom && (Saved(active) == null || Saved(active).modern)) : Saved(active)?.modern == true);

    public void SetScheme(RashControlScheme value)
    {
        // consume stops held input from acting right after the change, and SettingsVersion lets
        // readers detect that settings moved.
        scheme = value; schemeLoaded = true; consume = true; SettingsVersion++;
        if (!Application.isBatchMode && !RashStandaloneSmoke.Active) { PlayerPrefs.SetInt(SchemeKey, (int)value); PlayerPrefs.Save(); }
    }
    public bool CustomFull => active != null && Saved(active)?.modern == true;
    public bool HasCustomMapping => active != null && Saved(active) != null;
    public InputDevice ActiveDevice => active;
    public int SettingsVersion { get; private set; }
    public void RestoreDefaults()
    {
        // Only the active device's saved key is deleted, but the whole cache is cleared so every
        // device is read again on next use.
        if (active != null) { PlayerPrefs.DeleteKey(ProfileKey(active)); profiles.Clear(); }
        SetScheme(RashControlScheme.Modern);
    }
    public bool CyclePressed => cycle;
    /// <summary>
    /// The extra actions are reported only while a pad is in use with a modern layout and no setup
    /// is running.
    /// </summary>
    public bool KickHeld => ModernLayout && kickHeld;
    public bool ModernLayout => !KeyboardActive && ModernDevice && !SetupActive;
    public bool KickPressed => ModernLayout && kick;
    public bool UpperAttackPressed => ModernLayout && upper;
    public bool UpperAttackHeld => ModernLayout && upperHeld;
    public bool NitroPressed => ModernLayout && nitro;
    public bool GesturePressed => ModernLayout && gesture;
    public bool HornPressed => ModernLayout && horn;
    /// <summary>
    /// Unlike the other extras, display mode does not need a modern layout.
    /// </summary>
    public bool GraphicsPressed => !KeyboardActive && !SetupActive && graphics;
    public bool SelectPressed => KeyboardDown(KeyCode.A) || KeyboardDown(KeyCode.Return) || KeyboardDown(KeyCode.KeypadEnter) || (!KeyboardActive && menuSelect);
    public bool BackPressed => KeyboardDown(KeyCode.D) || KeyboardDown(KeyCode.Escape) || (!KeyboardActive && menuBack);
    /// <summary>
    /// A layout containing "Dual" or a Sony manufacturer selects PlayStation prompts, other
    /// gamepads Xbox, and any non-gamepad device Genesis.
    /// </summary>
    public RashInputFamily PromptFamily => KeyboardActive || active == null ? RashInputFamily.Keyboard : (active is Gamepad ? (active.layout.IndexOf("Dual", System.StringComparison.OrdinalIgnoreCase) >= 0 || (active.description.manufacturer ?? "").IndexOf("Sony", System.StringComparison.OrdinalIgnoreCase) >= 0 ? RashInputFamily.PlayStation : RashInputFamily.Xbox) : RashInputFamily.Genesis);
    public RashInputPrompts Prompts
    {
        get
        {
            // Non-gamepad devices use their saved mapping under any scheme; gamepads use it only
            // under Custom.
            bool custom = !KeyboardActive && active != null && (!(active is Gamepad) || Scheme == RashControlScheme.Custom) && Saved(active) != null;
            // The first label matches the menu-select button chosen in Poll: kick for a full
            // profile, brake for a basic one.
            return new RashInputPrompts(PromptFamily, Scheme, custom ? MappingLabel(CustomFull ? nameof(Profile.kick) : nameof(Profile.brake)) : null, custom ? MappingLabel(nameof(Profile.attack)) : null, custom ? MappingLabel(nameof(Profile.gas)) : null, custom ? MappingLabel(nameof(Profile.brake)) : null);
        }
    }
    /// <summary>
    /// Falls back to Gamepad.current when the active device is not a gamepad or has been removed,
    /// so the result may be another pad or null.
    /// </summary>
    public Gamepad ActiveGamepad => active as Gamepad is { added: true } pad ? pad : Gamepad.current;
    public bool AnyActivity { get; private set; }
    /// <summary>
    /// Resetting previousMovement makes a stick still held after release count as a fresh direction
    /// press.
    /// </summary>
    public void ConsumeUntilRelease() { consume = true; previousMovement = Vector2.zero; }
    Vector2 padMovement;
    Vector2 previousMovement;
    /// <summary>
    /// Next unscaled time at which each of left, right, up and down may emit a repeat edge.
    /// </summary>
    readonly float[] repeatAt = new float[4];
    /// <summary>
    /// KeyCodes synthesized from the pad this frame, read through Down.
    /// </summary>
    readonly System.Collections.Generic.HashSet<KeyCode> edges = new System.Collections.Generic.HashSet<KeyCode>();
    /// <summary>
    /// Using any of these keys makes the keyboard the active input.
    /// </summary>
    static readonly KeyCode[] KeyboardActions = { KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Escape, KeyCode.P, KeyCode.R, KeyCode.F1, KeyCode.F2, KeyCode.F4, KeyCode.F5, KeyCode.F6 };
    /// <summary>
    /// Maps a legacy KeyCode to its Input System key. Unlisted keys give null, so only the legacy
    /// Input check can see them.
    /// </summary>
    static KeyControl KeyboardKey(KeyCode key)
    {
        var kb = Keyboard.current;
        if (kb == null) { return null; }
        switch (key)
        {
            case KeyCode.A: return kb.aKey; case KeyCode.S: return kb.sKey; case KeyCode.D: return kb.dKey; case KeyCode.P: return kb.pKey; case KeyCode.R: return kb.rKey;
            case KeyCode.LeftArrow: return kb.leftArrowKey; case KeyCode.RightArrow: return kb.rightArrowKey; case KeyCode.UpArrow: return kb.upArrowKey; case KeyCode.DownArrow: return kb.downArrowKey;
            case KeyCode.Return: return kb.enterKey; case KeyCode.KeypadEnter: return kb.numpadEnterKey; case KeyCode.Escape: return kb.escapeKey;
            case KeyCode.F1: return kb.f1Key; case KeyCode.F2: return kb.f2Key; case KeyCode.F4: return kb.f4Key; case KeyCode.F5: return kb.f5Key; case KeyCode.F6: return kb.f6Key;
            default: return null;
        }
    }
    /// <summary>
    /// Either input backend reporting the key is enough; both return false while the desktop
    /// session disables the keyboard.
    /// </summary>
    static bool KeyboardHeld(KeyCode key) => RashDesktopSession.KeyboardEnabled && (Input.GetKey(key) || (KeyboardKey(key)?.isPressed ?? false));
    /// <summary>
    /// Enter and keypad Enter are ignored while RashDisplay.SuppressMenuEnter is set.
    /// </summary>
    static bool KeyboardDown(KeyCode key) => RashDesktopSession.KeyboardEnabled && !((key == KeyCode.Return || key == KeyCode.KeypadEnter) && RashDisplay.SuppressMenuEnter) && (Input.GetKeyDown(key) || (KeyboardKey(key)?.wasPressedThisFrame ?? false));
    public bool SetupActive { get; private set; }
    public bool Disconnected { get; private set; }
    public int SetupPhase => phase;
    public string DeviceName => setupDevice?.displayName ?? active?.displayName ?? "USB CONTROLLER";
    static readonly string[] BasicSetup = { "PRESS A FOR BRAKE", "PRESS B FOR ACCELERATE", "PRESS C FOR ATTACK", "PRESS START", "HOLD RIGHT", "HOLD UP" };
    static readonly string[] FullSetup = { "PRESS BRAKE", "PRESS ACCELERATE", "PRESS ATTACK / BACK", "PRESS START / PAUSE", "PRESS KICK / SELECT", "PRESS UPPER ATTACK", "PRESS NITRO", "PRESS CALIFORNIA HOWDY", "PRESS HORN", "PRESS CYCLE WEAPONS", "PRESS DISPLAY MODE", "HOLD RIGHT", "HOLD UP" };
    /// <summary>
    /// Gamepads skip the two HOLD steps, so a full gamepad setup has 13 - 2 = 11 steps and a basic
    /// one 6 - 2 = 4.
    /// </summary>
    public int SetupSteps => (fullSetup ? FullSetup.Length : BasicSetup.Length) - (setupDevice is Gamepad ? 2 : 0);
    public string SetupPrompt => (fullSetup ? FullSetup : BasicSetup)[Mathf.Clamp(phase, 0, SetupSteps - 1)];
    /// <summary>
    /// action must be a Profile field name; an unknown name reads as null and gives "NOT SET".
    /// </summary>
    public string MappingLabel(string action)
    {
        Profile p = active == null ? null : Saved(active);
        if (p == null) { return "NOT SET"; }
        string control = typeof(Profile).GetField(action)?.GetValue(p) as string;
        if (string.IsNullOrEmpty(control)) { return "NOT SET"; }
        bool ps = active is Gamepad && (active.layout.Contains("Dual") || (active.description.manufacturer ?? "").IndexOf("Sony", System.StringComparison.OrdinalIgnoreCase) >= 0);
        switch (control)
        {
            case "buttonSouth": return ps ? "X" : "A";
            case "buttonEast": return ps ? "O" : "B";
            case "buttonNorth": return ps ? "TRIANGLE" : "Y";
            case "buttonWest": return ps ? "SQUARE" : "X";
            case "leftTrigger": return ps ? "L2" : "LT";
            case "rightTrigger": return ps ? "R2" : "RT";
            case "leftShoulder": return ps ? "L1" : "LB";
            case "rightShoulder": return ps ? "R1" : "RB";
            case "leftStickPress": return "L3";
            case "rightStickPress": return "R3";
            case "start": return ps ? "OPTIONS" : "START";
            case "select": return ps ? "SHARE / CREATE" : "VIEW";
            case "segaA": return "A";
            case "segaB": return "B";
            case "segaC": return "C";
            case "segaStart": return "START";
            // Fallback turns unknown paths into readable text, e.g. "button3" becomes "3" and
            // "leftTrigger" would become "LEFT TRIGGER".
            default: return control.Replace("Button", "").Replace("button", "").Replace("Trigger", " TRIGGER").Replace("Shoulder", " BUMPER").ToUpperInvariant();
        }
    }
    public Vector2 Movement
    {
        get
        {
            // Opposite arrows cancel, so each axis is -1, 0 or 1.
            Vector2 keys = new Vector2((KeyboardHeld(KeyCode.RightArrow) ? 1 : 0) - (KeyboardHeld(KeyCode.LeftArrow) ? 1 : 0), (KeyboardHeld(KeyCode.UpArrow) ? 1 : 0) - (KeyboardHeld(KeyCode.DownArrow) ? 1 : 0));
            // padMovement was already clamped to length 1 and dead-zoned in Poll.
            return KeyboardActive ? keys : padMovement;
        }
    }
    /// <summary>
    /// Pad gas, brake and attack stand in for S, A and D only while the keyboard is not the active
    /// input.
    /// </summary>
    public bool Held(KeyCode key) => KeyboardHeld(key) || (!KeyboardActive && ((key == KeyCode.S && gas) || (key == KeyCode.A && brake) || (key == KeyCode.D && attack)));
    public bool Down(KeyCode key)
    {
        // A frame that fires the cycle combo never reports Enter, so the combo does not also
        // confirm or pause.
        if (cycle && (key == KeyCode.Return || key == KeyCode.KeypadEnter)) { return false; }
        return KeyboardDown(key) || (!KeyboardActive && edges.Contains(key));
    }
    public string SetupMessage { get; private set; } = "";
    /// <summary>
    /// A null device lets PollSetup take the first candidate that presses a button. Clearing the
    /// flags keeps stale gameplay input from leaking into setup.
    /// </summary>
    public void BeginSetup(InputDevice device = null, bool full = false)
    {
        SetupActive = true; phase = 0; fullSetup = full;
        setup = new Profile { modern = full, movement = device is Gamepad ? nameof(Gamepad.leftStick) : null };
        setupDevice = device; released = false; SetupMessage = ""; padMovement = Vector2.zero; gas = brake = attack = false; edges.Clear();
    }
    /// <summary>
    /// consume also swallows the buttons still held when setup is left.
    /// </summary>
    public void CancelSetup() { SetupActive = false; consume = true; }
    void PollSetup()
    {
        if (KeyboardDown(KeyCode.Escape)) { CancelSetup(); return; }
        // If the device is unplugged mid-setup, setup restarts at step 0 and waits for any device.
        if (setupDevice != null && !setupDevice.added) { setupDevice = null; phase = 0; setup = new Profile { modern = fullSetup }; released = false; }
        if (setupDevice == null)
        {
            foreach (var device in InputSystem.devices)
            {
                // When no device was given, the press that picks the device is also recorded as
                // brake, and setup moves straight to step 1.
                if (Candidate(device) && Pressed(device) != null) { setupDevice = device; setup.movement = device is Gamepad ? nameof(Gamepad.leftStick) : null; setup.brake = Relative(Pressed(device)); phase = 1; released = false; return; }
            }
            return;
        }
        // After each accepted step, all buttons must be released and movement centred before the
        // next input counts.
        if (!released) { if (Neutral(setupDevice)) { released = true; } return; }
        // Button steps come first; any phase at or past this count is a movement step, which only
        // non-gamepads reach.
        int actionSteps = fullSetup ? 11 : 4;
        if (phase < actionSteps)
        {
            var button = Pressed(setupDevice);
            if (button == null) { return; }
            string control = Relative(button);
            // Unset fields are null and never match, so only buttons already assigned in this
            // setup are rejected. phase stays the same, so the next press is tried for the same
            // step.
            foreach (string existing in new[] { "brake", "gas", "attack", "start", "kick", "upper", "nitro", "gesture", "horn", "cycle", "graphics" }) { if ((string)typeof(Profile).GetField(existing).GetValue(setup) == control) { SetupMessage = "BUTTON ALREADY USED - TRY ANOTHER"; return; } }
            // The names list is in prompt order, so phase picks the field for the current step.
            typeof(Profile).GetField(new[] { "brake", "gas", "attack", "start", "kick", "upper", "nitro", "gesture", "horn", "cycle", "graphics" }[phase]).SetValue(setup, control);
            SetupMessage = "";
        }
        else
        {
            var movement = FindMovement(setupDevice);
            if (movement == null) { return; }
            Vector2 value = movement.ReadValue();
            // Needs a firm push: (0.7, 0) gives 0.49 and is ignored, while (0.75, 0) gives 0.5625
            // and is accepted.
            if (value.sqrMagnitude < 0.5f) { return; }
            // The first movement step fixes both the control and the "right" direction. The up
            // step below needs the same control held roughly perpendicular: with right (1, 0),
            // (0.8, 0.6) gives |dot| 0.8 and waits, while (0.2, 0.98) gives 0.2 and is accepted.
            if (phase == actionSteps) { setup.movement = Relative(movement); setup.right = value.normalized; }
            else { if (Relative(movement) != setup.movement || Mathf.Abs(Vector2.Dot(value.normalized, setup.right)) > 0.3f) { return; } setup.up = value.normalized; }
        }
        phase++;
        released = false;
        if (phase < SetupSteps) { return; }
        // Finishing makes the device active, stores its profile and switches to Custom. SetScheme
        // also sets consume, so the last press does not act in game.
        PlayerPrefs.SetString(ProfileKey(setupDevice), JsonUtility.ToJson(setup)); PlayerPrefs.Save(); profiles.Clear(); profiles[setupDevice.deviceId] = setup; active = setupDevice; SetupActive = false; SetScheme(RashControlScheme.Custom); consume = true; previousMovement = Vector2.zero; KeyboardActive = false;
    }
    /// <summary>
    /// Accepts gamepads and joysticks, and other HID devices only if they expose a Vector2 control.
    /// </summary>
    static bool Candidate(InputDevice d) { if (!d.added || !d.enabled || d is Keyboard || d is Mouse || d is Pen || d is Touchscreen) { return false; } return d is Gamepad || d is Joystick || (d.description.interfaceName == "HID" && FindMovement(d) != null); }
    /// <summary>
    /// Gamepads prefer a pushed d-pad over the left stick. Other devices return their most
    /// deflected non-noisy Vector2 control, or the first one when all are at rest; null only if the
    /// device has none.
    /// </summary>
    static Vector2Control FindMovement(InputDevice d) { if (d is Gamepad pad) { return pad.dpad.ReadValue().sqrMagnitude > 0.1f ? pad.dpad : (Vector2Control)pad.leftStick; } Vector2Control best = null; float bestLength = -1f; foreach (var control in d.allControls) { if (!(control is Vector2Control vector) || control.noisy) { continue; } float length = vector.ReadValue().sqrMagnitude; if (length > bestLength) { bestLength = length; best = vector; } } return best; }
    /// <summary>
    /// D-pad sub-buttons are skipped so directions are never captured as action buttons. The first
    /// matching control in allControls order wins.
    /// </summary>
    static ButtonControl Pressed(InputDevice d) { foreach (var control in d.allControls) { if (control is ButtonControl button && !button.synthetic && !button.noisy && !(button.parent is DpadControl) && button.wasPressedThisFrame) { return button; } } return null; }
    static bool Neutral(InputDevice d) { foreach (var control in d.allControls) { if (control is ButtonControl button && !button.synthetic && !button.noisy && button.isPressed) { return false; } } var movement = FindMovement(d); return movement == null || movement.ReadValue().sqrMagnitude < 0.1f; }
    /// <summary>
    /// Strips the device path and its slash, e.g. a control at "&lt;device path&gt;/buttonSouth"
    /// becomes "buttonSouth".
    /// </summary>
    static string Relative(InputControl c) => c.path.Substring(c.device.path.Length + 1);
    /// <summary>
    /// Keyed by the device description rather than deviceId, so a profile applies to every device
    /// with the same description and survives reconnects. The SHA-256 hash is written as 64 hex
    /// characters.
    /// </summary>
    static string ProfileKey(InputDevice d) { string text = d.description.interfaceName + "|" + d.description.manufacturer + "|" + d.description.product + "|" + d.description.capabilities; using (var sha = SHA256.Create()) { return "RASH_PAD_" + System.BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", ""); } }
    /// <summary>
    /// A missing profile is cached as null as well, so PlayerPrefs is read at most once per
    /// deviceId until RestoreDefaults or setup clears the cache.
    /// </summary>
    Profile Saved(InputDevice d) { if (profiles.TryGetValue(d.deviceId, out var cached)) { return cached; } string json = PlayerPrefs.GetString(ProfileKey(d), ""); var profile = string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<Profile>(json); profiles[d.deviceId] = profile; return profile; }
    static ButtonControl Button(InputDevice d, string path) => string.IsNullOrEmpty(path) ? null : d.TryGetChildControl<ButtonControl>(path);

    public void Poll(bool offerGenericSetup = false, bool menuMode = false)
    {
        // Forces the lazy load, because later code reads the scheme field directly.
        _ = Scheme;
        AnyActivity = RashDesktopSession.KeyboardEnabled && ((Keyboard.current?.anyKey.isPressed ?? false) || (Keyboard.current?.anyKey.wasPressedThisFrame ?? false) || (Mouse.current != null && (Mouse.current.leftButton.isPressed || Mouse.current.rightButton.isPressed || Mouse.current.scroll.ReadValue().sqrMagnitude > 0f)));
        // Every output flag is cleared first, so an early return leaves no input reported for this
        // frame.
        edges.Clear(); gas = brake = attack = menuSelect = menuBack = false; kick = upper = upperHeld = kickHeld = nitro = gesture = horn = graphics = cycle = false; padMovement = Vector2.zero; Disconnected = false;
        if (SetupActive) { PollSetup(); return; }
        bool keyboardNow = false;
        foreach (var key in KeyboardActions) if (KeyboardDown(key) || KeyboardHeld(key)) { keyboardNow = true; break; }
        AnyActivity |= keyboardNow;
        if (keyboardNow) { KeyboardActive = true; }
        // Keyboard cycle combo: Up held while Enter goes down, and never in menu mode.
        cycle = !menuMode && KeyboardHeld(KeyCode.UpArrow) && (KeyboardDown(KeyCode.Return) || KeyboardDown(KeyCode.KeypadEnter));
        // Disconnected is raised only if a device was active last frame and the keyboard is not in
        // use.
        if (active != null && (!active.added || !active.enabled)) { Disconnected = previousConnected && !KeyboardActive; active = null; previousMovement = Vector2.zero; }
        foreach (var device in InputSystem.devices)
        {
            if (!Candidate(device)) { continue; }
            foreach (var control in device.allControls) if (control is ButtonControl preload) { _ = preload.wasPressedThisFrame; _ = preload.wasReleasedThisFrame; }
            var move = FindMovement(device);
            bool deviceActivity = Pressed(device) != null || (move != null && move.ReadValue().sqrMagnitude > 0.15f);
            foreach (var control in device.allControls) if (control is ButtonControl button && !button.synthetic && !button.noisy && button.isPressed) { AnyActivity = true; break; }
            AnyActivity |= deviceActivity;
            // The first candidate becomes active even when idle; after that, the last device
            // enumerated with activity this frame takes over.
            if (active == null || deviceActivity) { active = device; }
            // A non-gamepad without a saved profile that presses a button starts setup for itself;
            // the triggering press must be released and is not recorded.
            if (offerGenericSetup && !keyboardNow && !(device is Gamepad) && Saved(device) == null && Pressed(device) != null) { BeginSetup(device); return; }
        }
        previousConnected = active != null;
        if (active == null) { return; }
        if (!RashDesktopSession.KeyboardEnabled) { KeyboardActive = false; }
        // While consuming, nothing is reported, including on the frame the device becomes neutral.
        if (consume)
        {
            if (Neutral(active)) { consume = false; }
            return;
        }

        // Gamepads ignore saved profiles unless the scheme is Custom; a non-gamepad without a
        // profile falls through to the final else and reports nothing.
        Profile p = active is Gamepad && scheme != RashControlScheme.Custom ? null : Saved(active);
        var pad = active as Gamepad;
        ButtonControl gasB, brakeB, attackB, startB, kickB = null, upperB = null, nitroB = null, gestureB = null, hornB = null, cycleB = null, graphicsB = null;
        if (p != null)
        {
            gasB = Button(active, p.gas);
            brakeB = Button(active, p.brake);
            attackB = Button(active, p.attack);
            startB = Button(active, p.start);
            Vector2 raw = active.TryGetChildControl<Vector2Control>(p.movement)?.ReadValue() ?? Vector2.zero;
            // Gamepads still read the d-pad or left stick. Other devices project raw input onto
            // the recorded axes; with right (0, 1) and up (-1, 0), raw (0, 1) becomes (1, 0).
            padMovement = pad != null ? (pad.dpad.ReadValue().sqrMagnitude > 0.1f ? pad.dpad.ReadValue() : pad.leftStick.ReadValue()) : new Vector2(Vector2.Dot(raw, p.right), Vector2.Dot(raw, p.up));
            if (p.modern)
            {
                kickB = Button(active, p.kick); upperB = Button(active, p.upper); nitroB = Button(active, p.nitro); gestureB = Button(active, p.gesture); hornB = Button(active, p.horn); cycleB = Button(active, p.cycle); graphicsB = Button(active, p.graphics);
            }
        }
        else if (pad != null)
        {
            bool classic = scheme == RashControlScheme.Classic;
            // Classic puts gas and brake on face buttons; other built-in schemes use the triggers
            // and free the face buttons for the extra actions.
            gasB = classic ? pad.buttonSouth : pad.rightTrigger; brakeB = classic ? pad.buttonWest : pad.leftTrigger; attackB = pad.buttonEast; startB = pad.startButton;
            padMovement = pad.dpad.ReadValue().sqrMagnitude > 0.1f ? pad.dpad.ReadValue() : pad.leftStick.ReadValue();
            graphicsB = pad.selectButton;
            if (!classic)
            {
                kickB = pad.buttonSouth; upperB = pad.buttonNorth; nitroB = pad.buttonWest; gestureB = pad.leftShoulder; hornB = pad.rightShoulder; cycleB = pad.rightStickButton;
            }
        }
        else { return; }
        // The clamp keeps length at most 1, and the dead zone zeroes small drift, e.g. (0.15, 0.1)
        // has length 0.18 and becomes zero.
        padMovement = Vector2.ClampMagnitude(padMovement, 1f);
        if (padMovement.magnitude < 0.2f) { padMovement = Vector2.zero; }
        // Start also selects in menus, and a basic profile selects with brake.
        var menuSelectButton = p != null ? (p.modern ? kickB : brakeB) : pad.buttonSouth;
        var menuBackButton = p != null ? attackB : pad.buttonEast;
        menuSelect = menuSelectButton?.wasPressedThisFrame == true || startB?.wasPressedThisFrame == true;
        menuBack = menuBackButton?.wasPressedThisFrame == true;
        bool actionChanged = kickB?.wasPressedThisFrame == true || upperB?.wasPressedThisFrame == true || nitroB?.wasPressedThisFrame == true || gestureB?.wasPressedThisFrame == true || hornB?.wasPressedThisFrame == true || cycleB?.wasPressedThisFrame == true || graphicsB?.wasPressedThisFrame == true;
        actionChanged |= menuSelect || menuBack || gasB?.wasPressedThisFrame == true || brakeB?.wasPressedThisFrame == true || attackB?.wasPressedThisFrame == true || startB?.wasPressedThisFrame == true;
        // Movement counts as pad use only when longer than 0.25 and changed by more than 0.25
        // since last frame, so a steady hold or drift does not take over from the keyboard.
        actionChanged |= padMovement.sqrMagnitude > 0.0625f && (padMovement - previousMovement).sqrMagnitude > 0.0625f;
        // A frame with keyboard use always keeps the keyboard active.
        if (!keyboardNow && actionChanged) { KeyboardActive = false; }

        if (!menuMode)
        {
            kick = kickB?.wasPressedThisFrame ?? false; kickHeld = kickB?.isPressed ?? false; upper = upperB?.wasPressedThisFrame ?? false; upperHeld = upperB?.isPressed ?? false; nitro = nitroB?.wasPressedThisFrame ?? false; gesture = gestureB?.wasPressedThisFrame ?? false; horn = hornB?.wasPressedThisFrame ?? false;
            // Without a cycle button, layouts that are not modern cycle with up held past 0.5 plus
            // Start.
            if (!KeyboardActive) { cycle = cycleB?.wasPressedThisFrame == true || (!ModernDevice && padMovement.y > 0.5f && startB?.wasPressedThisFrame == true); }
        }
        // Display mode is read in menus as well.
        graphics = graphicsB?.wasPressedThisFrame ?? false;
        gas = !menuMode && (gasB?.isPressed ?? false);
        brake = !menuMode && (brakeB?.isPressed ?? false);
        attack = !menuMode && (attackB?.isPressed ?? false);

        if (!menuMode && gasB?.wasPressedThisFrame == true) { edges.Add(KeyCode.S); }
        // In menus, A and D come from the menu select and back buttons rather than brake and
        // attack.
        if (menuMode ? menuSelect : brakeB?.wasPressedThisFrame ?? false) { edges.Add(KeyCode.A); }
        if (menuMode ? menuBack : attackB?.wasPressedThisFrame ?? false) { edges.Add(KeyCode.D); }
        // Start is not reported as Return when it completed the cycle combo.
        if (startB?.wasPressedThisFrame == true && !cycle) { edges.Add(KeyCode.Return); }
        // Index order left, right, up, down matches directionKeys and repeatAt.
        float[] directions = { -padMovement.x, padMovement.x, padMovement.y, -padMovement.y };
        float[] previousDirections = { -previousMovement.x, previousMovement.x, previousMovement.y, -previousMovement.y };
        KeyCode[] directionKeys = { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow };
        for (int i = 0; i < 4; i++)
        {
            if (directions[i] > 0.55f)
            {
                bool first = previousDirections[i] <= 0.55f;
                // Crossing 0.55 emits an edge at once, then after 0.35 s, then every 0.12 s:
                // pushing right at 1.00 fires at 1.00, 1.35, 1.47. Unscaled time keeps repeats
                // working while the game's time scale is zero.
                if (first || Time.unscaledTime >= repeatAt[i])
                {
                    edges.Add(directionKeys[i]);
                    repeatAt[i] = Time.unscaledTime + (first ? 0.35f : 0.12f);
                }
            }
        }
        // Skipped on early returns, so previousMovement keeps its last value while setup runs or
        // input is consumed.
        previousMovement = padMovement;
    }
}
