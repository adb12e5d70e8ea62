/*
 * Drives the booted game with key and pad input and checks its device features: the controls
 * screen layout for each input family, the idle attract demo, the display filter and window mode,
 * controller setup and schemes, rumble and light output, per-country sound, and the legacy
 * preference import. Most tests go through Game.Boot and Game.Run, which restart the game and feed
 * it frames, then read the driver's private fields through Game.Get. The later tests build single
 * components (title intro, finish scene, rider pixels, haptics, attract timer) and step them by
 * hand. A new folder starts PlayerPrefs empty, and Boot(false) after EngineHost.Quit shows what
 * the game kept.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using Xunit;

/// <summary>Controls screen, attract demo, display, controllers, controller output, sound and legacy import.</summary>
public class DeviceTests
{
    /// <summary>
    /// These shortcuts re-read the driver's private fields on every access, so after a new Boot
    /// they return the new game's objects and not the old ones.
    /// </summary>
    static RashControllerInput Controls => Game.Get<RashControllerInput>("controls");
    static RashRaceState Race => Game.Get<RashRaceState>("race");
    /// <summary>
    /// Only log lines captured since the last Boot count, because Game.Boot clears the log.
    /// </summary>
    static bool Logged(string start) => Game.Log.Any(l => l.StartsWith(start));
    /// <summary>
    /// Lists the clip names of the driver's audio sources that are playing at this instant. A sound
    /// that starts and ends between two checks is missed, so the sound test gathers these names on
    /// every frame.
    /// </summary>
    static IEnumerable<string> Playing() => Game.Driver.gameObject.GetComponents<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip.name);

    [Fact]
    public void ControlsScreenShowsLayoutForDevice()
    {
        // In a batch-mode boot, F1 works after ten frames. The first F1 opens the controls overlay
        // and the second closes it.
        Game.Boot(true, "-batchmode");
        Game.Run("10", "F1", "2");
        Assert.True(Game.Get<bool>("pauseControls"));
        // With no pad plugged in, the screen derives the keyboard family from the current
        // controls.
        Assert.Equal(RashInputFamily.Keyboard, Game.Get<RashControlsScreen>("controlsScreen").Family(Controls));
        Game.Run("F1", "2");
        Assert.False(Game.Get<bool>("pauseControls"));
        // Each pad gets its own fresh boot and folder. The expected family is then compared with
        // what the controls screen derives from that pad.
        foreach (var (pad, family) in new[] { ("xbox", RashInputFamily.Xbox), ("dualsense", RashInputFamily.PlayStation) })
        {
            Game.Boot(true, "-batchmode");
            EngineHost.PlugIn(pad);
            // Start a race with the pad, pause it and choose CONTROLS (third item).
            Game.Run("10", "pad.buttonSouth", "10", "pad.start", "2", "pad.dpad.down", "2", "pad.dpad.down", "2", "pad.buttonSouth", "2");
            Assert.Equal("Racing", Game.Screen);
            // Choosing CONTROLS from the pause menu leaves the race paused underneath, so both
            // flags are set together.
            Assert.True(Game.Get<bool>("paused") && Game.Get<bool>("pauseControls"));
            Assert.Equal(family, Game.Get<RashControlsScreen>("controlsScreen").Family(Controls));
            // The east face button closes the overlay.
            Game.Run("pad.buttonEast", "2");
            Assert.False(Game.Get<bool>("pauseControls"));
        }
    }

    [Fact]
    public void AttractDemoRunsAndLeavesCampaign()
    {
        Game.Boot();
        // Return skips the intro and Return picks NEW GAME, so a campaign save exists before the
        // demo runs.
        Game.Run("10", "Return", "10", "Return", "30");
        Assert.Equal("MainMenu", Game.Screen);
        // This is the campaign save as it stands before the demo. The last assert checks that it
        // is unchanged even after the quit.
        string campaign = PlayerPrefs.GetString("RASH_CAMPAIGN_V1", "");
        // Kept so the test can check afterwards that the demo reused this race object.
        RashRaceState race = Race;
        // A key pressed before 20 s restarts the idle count.
        Game.Run("500", "RightArrow", "500");
        Assert.False(Logged("RASH_ATTRACT_BEGIN"));
        // These 100 frames bring the idle run after the key press to 600. That is past the
        // threshold, which 500 frames did not reach, so the threshold lies between 500 and 600
        // frames.
        Game.Run("100");
        Assert.True(Logged("RASH_ATTRACT_BEGIN"));
        Assert.Equal("Racing", Game.Screen);
        Game.Run("200");
        // The demo rides the bike by itself: with no input it covers more than 50 units in 200
        // frames.
        Assert.True(Race.PlayerDistance > 50);
        // Any player key ends the demo and returns to the main menu.
        Game.Run("LeftArrow", "2");
        Assert.True(Logged("RASH_ATTRACT_END"));
        Assert.Equal("MainMenu", Game.Screen);
        // The driver still holds the same race object, not a replacement.
        Assert.Same(race, Race);
        // The player profile still has the new-game name after the demo.
        Assert.Equal("PLAYER A", Game.Get<RashPlayerProfile>("playerProfile").name);
        EngineHost.Quit();
        // The quit does not write the demo's state over the campaign string.
        Assert.Equal(campaign, PlayerPrefs.GetString("RASH_CAMPAIGN_V1", ""));
    }

    [Fact]
    public void DisplayFilterCyclesAndWindowModeToggles()
    {
        Game.Boot();
        Game.Run("10");
        var filter = Game.Get<RashDisplayFilter>("displayFilter");
        // The filter must be available before its material can be read.
        Assert.True(filter.Available);
        // The mode the drawn frame's material carries.
        var properties = (Dictionary<string, object>)typeof(Material).GetField("properties", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(filter.Material);
        // Each F4 steps the filter mode by one, from the default 0 to 1 and then to 2, and each
        // step logs its name.
        Game.Run("F4", "1");
        Assert.Equal(1f, properties["_Mode"]);
        Game.Run("F4", "1");
        Assert.Equal(2f, properties["_Mode"]);
        Assert.Equal(new[] { "RASH_DISPLAY_FILTER: CRT FILTER", "RASH_DISPLAY_FILTER: INTERLACED" }, Game.Log.Where(l => l.StartsWith("RASH_DISPLAY_FILTER")));
        // The last mode is stored in preferences. The reboot at the end loads the stored 2, and
        // one F4 wraps it to 0 (NORMAL), so there are three modes.
        Assert.Equal(2, PlayerPrefs.GetInt("RASH_DISPLAY_FILTER_V1", 0));
        // F6 switches to fullscreen and logs FULLSCREEN.
        Game.Run("F6", "1");
        Assert.True(Screen.fullScreen);
        // Two Returns reach the main menu. Then Left Alt and Return held together for one frame
        // switch back to windowed.
        Game.Run("Return", "1", "Return", "10", "LeftAlt+Return", "20");
        Assert.False(Screen.fullScreen);
        // The chord does not also confirm the main menu.
        Assert.Equal("MainMenu", Game.Screen);
        Assert.Equal(new[] { "RASH_DISPLAY_MODE: FULLSCREEN", "RASH_DISPLAY_MODE: WINDOWED" }, Game.Log.Where(l => l.StartsWith("RASH_DISPLAY_MODE")));
        EngineHost.Quit();
        // Boot(false) keeps the folder, so the stored filter mode is loaded before the F4 press.
        Game.Boot(false);
        Game.Run("2", "F4", "1");
        Assert.Contains("RASH_DISPLAY_FILTER: NORMAL", Game.Log);
    }

    [Fact]
    public void ControllersDriveTheGameAndKeepTheirSetup()
    {
        // A generic joystick: F5 setup, a repeated button refused, then brake, gas, attack, start,
        // right and up.
        Game.Boot();
        EngineHost.PlugIn("joystick");
        // After the main menu is reached, F5 opens button setup. The trigger is bound first, and
        // pressing it a second time is refused with a message.
        Game.Run("10", "Return", "10", "Return", "30", "F5", "2", "pad.trigger", "2", "pad.trigger", "2");
        Assert.Equal("BUTTON ALREADY USED - TRY ANOTHER", Controls.SetupMessage);
        Game.Run("pad.button2", "2", "pad.button3", "2", "pad.button4", "2", "pad.stick.right", "2", "pad.stick.up", "5");
        // Setup ends once every step has a binding, and the scheme preference then holds 2.
        Assert.False(Controls.SetupActive);
        Assert.Equal(2, PlayerPrefs.GetInt("RASH_CONTROL_SCHEME_V1", -1));
        EngineHost.Quit();
        // The restart keeps the folder, and the joystick is plugged in again so the stored
        // bindings apply to it.
        Game.Boot(false);
        EngineHost.PlugIn("joystick");
        // The kept profile: the trigger skips the intro, continues and starts a race; button2 is gas.
        Game.Run("10", "pad.trigger", "10", "pad.trigger", "10", "pad.trigger", "120", "pad.button2*100");
        Assert.Equal("Racing", Game.Screen);
        Assert.True(Race.PlayerDistance > 50);
        float lane = Race.PlayerLane;
        // Holding gas with the stick left for 20 frames moves the bike more than one lane toward
        // negative lanes.
        Game.Run("pad.button2+pad.stick.left*20");
        Assert.True(Race.PlayerLane < lane - 1);

        // An Xbox pad: modern by default (right trigger gas), classic chosen on the controls screen.
        Game.Boot();
        EngineHost.PlugIn("xbox");
        // On the controls screen, down and then right change the scheme from the default to
        // classic, which is stored as 1.
        Game.Run("10", "pad.buttonSouth", "10", "pad.buttonSouth", "30", "F1", "2", "pad.dpad.down", "2", "pad.dpad.right", "2");
        Assert.Equal(RashControlScheme.Classic, Controls.Scheme);
        Assert.Equal(1, PlayerPrefs.GetInt("RASH_CONTROL_SCHEME_V1", -1));
        // East closes the controls screen, and south starts a race from the main menu. Then 100
        // frames pass before the gas check.
        Game.Run("pad.buttonEast", "2", "pad.buttonSouth", "100");
        float start = Race.PlayerDistance;
        // Under classic, the south button accelerates: 60 held frames gain more than 20 units.
        Game.Run("pad.buttonSouth*60");
        Assert.True(Race.PlayerDistance > start + 20);
    }

    [Fact]
    public void ControllerOutputOnHitsAndFalls()
    {
        Game.Boot(true, "-batchmode");
        EngineHost.PlugIn("dualsense");
        // Gamepad.current is the pad just plugged in. Each entry in its Commands list is a byte
        // report the game sent to it.
        var pad = (DualSenseGamepadHID)Gamepad.current;
        Game.Run("10", "pad.buttonSouth", "100");
        Assert.True(Logged("RASH_DUALSENSE_USB_READY"));
        // The first report carries 2 at byte 47, as the haptics test below also expects from its
        // first step.
        Assert.Equal(2, pad.Commands[0][47]);
        // The right trigger is pressed one frame at a time, for up to 900 frames, until the rider
        // has fallen once.
        for (int f = 0; f < 900 && Race.PlayerFalls == 0; f++) Game.Run("pad.rightTrigger");
        Game.Run("1");
        // A fall: the crash pulse (0.95 low, 0.85 high) and the red crash light.
        byte[] report = pad.Commands.Last(c => c[12] > 0);
        // Since 0.85 × 255 rounds to 217 and 0.95 × 255 to 242, byte 11 holds the high motor and
        // byte 12 the low one.
        Assert.Equal(new byte[] { 217, 242 }, new[] { report[11], report[12] });
        // Bytes 53 to 55 are the light's red, green and blue.
        Assert.Equal(new byte[] { 255, 0, 0 }, report.Skip(53).Take(3));

        Game.Boot(true, "-batchmode");
        EngineHost.PlugIn("xbox");
        Game.Run("10", "pad.buttonSouth", "100");
        float strongest = 0;
        // Xbox pads expose their motor speeds directly. The loop rides until the low motor first
        // reads nonzero.
        for (int f = 0; f < 900 && strongest == 0; f++) { Game.Run("pad.rightTrigger"); strongest = Gamepad.current.MotorLow; }
        Assert.True(strongest >= .2f);
        // Pausing with start stops the motors.
        Game.Run("pad.start", "1");
        Assert.Equal(0, Gamepad.current.MotorLow);
    }

    [Fact]
    public void SoundPlaysPerCountryAndEvent()
    {
        Game.Boot(true, "-batchmode");
        Game.Run("10");
        Assert.Contains("title", Playing());
        // Right arrow on the main menu plays fx_125. Left arrow moves back, and Return then starts
        // the first country's race with track_0.
        Game.Run("RightArrow");
        Assert.Contains("fx_125", Playing());
        Game.Run("LeftArrow", "Return", "5");
        Assert.Contains("track_0", Playing());
        var heard = new HashSet<string>();
        // Holding S, the loop gathers every clip heard on each frame until the first fall, for up
        // to 1500 frames.
        for (int f = 0; f < 1500 && Race.PlayerFalls == 0; f++) { Game.Run("S"); heard.UnionWith(Playing()); }
        Game.Run("1");
        heard.UnionWith(Playing());
        Assert.Contains("fx_109", heard);
        // Any one of the three variants satisfies the check.
        Assert.Contains(heard, c => c == "fx_70" || c == "fx_71" || c == "fx_72");
        Assert.Contains("fx_73", heard);
        // Exit to the menu, pick the next country and race there.
        Game.Run("Escape", "1", "UpArrow", "1", "Return", "2", "DownArrow", "1", "Return", "2", "RightArrow", "1", "Return", "5");
        Assert.Contains("title", Playing());
        Game.Run("UpArrow", "1", "Return", "5");
        // The second country's race plays track_1, so the music follows the country index.
        Assert.Contains("track_1", Playing());
    }

    [Fact]
    public void LegacyImportWarnsOffWindows()
    {
        Game.Boot();
        // A normal boot attempts the legacy import. When the native library it needs cannot be
        // found, the boot logs this warning and goes on without importing.
        Assert.Contains("Warning: Legacy preferences import could not complete: DllNotFoundException", Game.Log);
        Assert.False(Logged("RASH_LEGACY_PREFERENCES_IMPORTED"));
        Assert.False(PlayerPrefs.HasKey("RASH_IMPORTED_LEGACY_PRODUCT_V1"));
        // A batch-mode boot does not attempt the import and logs no warning.
        Game.Boot(true, "-batchmode");
        Assert.False(Logged("Warning: Legacy"));
    }

    [Fact]
    public void TitleIntroGatesTheOpening()
    {
        Game.Boot();
        // This bare intro component is driven by hand and not by the game loop.
        var intro = new GameObject("intro").AddComponent<RashTitleIntro>();
        intro.Begin();
        Assert.False(intro.MenuReady);
        Assert.Equal("frame_000", intro.CurrentFrame.name);
        // While paused, Step(10) does not make the menu ready. Skip jumps to the last frame, 072,
        // and does make it ready.
        intro.SetPaused(true);
        intro.Step(10);
        Assert.False(intro.MenuReady);
        intro.Skip();
        Assert.True(intro.MenuReady);
        Assert.Equal("frame_072", intro.CurrentFrame.name);
        // Stop clears the current frame but leaves MenuReady true.
        intro.Stop();
        Assert.True(intro.MenuReady);
        Assert.Null(intro.CurrentFrame);
    }

    [Fact]
    public void FinishSceneCompletes()
    {
        Game.Boot(true, "-batchmode");
        var scene = new GameObject("scene").AddComponent<RashFinishScene>();
        // A LevelClear scene begun with 7 has no frames and completes on its first step.
        scene.Begin(RashFinishScene.Outcome.LevelClear, 7);
        Assert.Equal(0, scene.FrameCount);
        scene.Step(0.016f);
        Assert.True(scene.Complete);
        // An Arrest scene begun with -1 has frames, and Step(1) does not finish it. Steps taken
        // while paused do not count toward the end, but 20 unpaused units do finish it.
        scene.Begin(RashFinishScene.Outcome.Arrest, -1);
        Assert.Equal(RashFinishScene.Outcome.Arrest, scene.Category);
        Assert.True(scene.FrameCount > 0);
        scene.Step(1);
        Assert.False(scene.Complete);
        scene.SetPaused(true);
        scene.Step(20);
        Assert.False(scene.Complete);
        scene.SetPaused(false);
        scene.Step(20);
        Assert.True(scene.Complete);
    }

    [Fact]
    public void AppearanceRestoresAfterTint()
    {
        Game.Boot(true, "-batchmode");
        var pixels = new GameObject("rider").AddComponent<RashRiderPixels>();
        // A 6 × 1 sheet whose pixels are the appearance key colours, one colour per pixel.
        var sheet = new Texture2D(6, 1, TextureFormat.RGBA32, false);
        sheet.SetPixels32(RashRiderAppearance.Keys);
        sheet.Apply();
        // The art's own look is kept as is.
        Assert.Same(sheet, pixels.Recolor(sheet));
        // The appearance for player 1, colour 2 gives a recoloured texture, and its pixels become
        // the reference.
        pixels.SetAppearance(RashRiderAppearance.ForPlayer(1, 2));
        Color32[] before = pixels.Recolor(sheet).GetPixels32();
        RashRiderAppearance saved = pixels.Appearance;
        RashRiderAppearance mark = saved;
        // This is a copy of the saved appearance with all three outfit shades derived from yellow,
        // so key pixel 3 becomes exactly that yellow.
        RashRiderAppearance.Shades(new Color32(255, 219, 0, 255), out mark.OutfitLight, out mark.OutfitMid, out mark.OutfitDark);
        pixels.SetAppearance(mark);
        Assert.Equal(new Color32(255, 219, 0, 255), pixels.Recolor(sheet).GetPixels32()[3]);
        // Setting the saved appearance again reproduces the reference pixels, so the tint leaves
        // no trace. Pixel 0 of the reference is red 255, 36, 0.
        pixels.SetAppearance(saved);
        Assert.Equal(before, pixels.Recolor(sheet).GetPixels32());
        Assert.Equal(new Color32(255, 36, 0, 255), before[0]);
    }

    [Fact]
    public void HapticsSendMotorsAndColour()
    {
        Game.Boot(true, "-batchmode");
        // Step takes the pad, a time step, a flag and the light colour. When the flag is false,
        // the motor bytes stay 0 even while an impact is pending.
        var haptics = new RashHaptics();
        EngineHost.PlugIn("dualsense");
        var pad = (DualSenseGamepadHID)Gamepad.current;
        // The first step sends a single 72-byte report with 2 at byte 47 and logs USB ready.
        haptics.Step(pad, .016f, true, Color.green);
        Assert.Single(pad.Commands);
        Assert.Equal(72, pad.Commands[0].Length);
        Assert.Equal(2, pad.Commands[0][47]);
        Assert.True(Logged("RASH_DUALSENSE_USB_READY"));
        // With no impact, both motor bytes are 0 and the light is green, 0, 255, 0. Byte 47 is 0
        // after the first report.
        haptics.Step(pad, .016f, true, Color.green);
        Assert.Equal(new byte[] { 0, 0, 0, 255, 0 }, pad.Commands[1].Skip(11).Take(2).Concat(pad.Commands[1].Skip(53).Take(3)));
        Assert.Equal(0, pad.Commands[1][47]);
        // An impact with low 0.5 and high 1 writes 255 at byte 11 and 128 (0.5 × 255, rounded up)
        // at byte 12.
        haptics.Impact(.5f, 1f, .1f);
        haptics.Step(pad, .016f, true, Color.green);
        Assert.Equal(new byte[] { 255, 128 }, pad.Commands.Last().Skip(11).Take(2));
        haptics.Impact(.5f, 1f, .1f);
        // With the flag false, the motors stay at 0 despite the impact, and the light follows the
        // colour argument, now blue.
        haptics.Step(pad, .016f, false, Color.blue);
        Assert.Equal(new byte[] { 0, 0, 0, 0, 255 }, pad.Commands.Last().Skip(11).Take(2).Concat(pad.Commands.Last().Skip(53).Take(3)));

        EngineHost.PlugIn("xbox");
        var xbox = Gamepad.current;
        // The 0.1 s impact on the Xbox pad is still at full strength after 0.05 s. Another 0.06 s
        // brings it to 0.11 s, and by the next step both motors read 0.
        haptics.Step(xbox, .016f, true, Color.green);
        haptics.Impact(.5f, 1f, .1f);
        haptics.Step(xbox, .05f, true, Color.green);
        Assert.Equal((.5f, 1f), (xbox.MotorLow, xbox.MotorHigh));
        haptics.Step(xbox, .06f, true, Color.green);
        haptics.Step(xbox, .016f, true, Color.green);
        Assert.Equal((0f, 0f), (xbox.MotorLow, xbox.MotorHigh));
        haptics.Impact(.5f, 1f, .1f);
        haptics.Step(xbox, .016f, true, Color.green);
        // Stop zeroes the motors even in the middle of an impact.
        haptics.Stop();
        Assert.Equal(0f, xbox.MotorLow);
    }

    [Fact]
    public void AttractIdleTimer()
    {
        // Traced from the calls below: steps of 1 fire once when the idle time reaches 20. A step
        // whose third argument is true, or whose second argument is false, restarts the count. The
        // step after firing returns false.
        var attract = new RashAttractMode();
        for (int i = 0; i < 19; i++) Assert.False(attract.MenuStep(1, true, false));
        Assert.False(attract.MenuStep(.5f, true, true));
        for (int i = 0; i < 19; i++) Assert.False(attract.MenuStep(1, true, false));
        Assert.False(attract.MenuStep(1, false, false));
        for (int i = 0; i < 19; i++) Assert.False(attract.MenuStep(1, true, false));
        Assert.True(attract.MenuStep(1, true, false));
        Assert.False(attract.MenuStep(1, true, false));
    }
}
