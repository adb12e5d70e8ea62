/*
 * Walks the title, main menu, track select, bike shop and options screens with arrow, Return and
 * Escape presses, checking the driver's fields and the stored PlayerPrefs strings. Then it tests
 * the garage, campaign progress, save encoding and options classes on their own. Most menu tests
 * start from NewPlayer, which creates a decodable campaign save in a fresh folder. Restarting with
 * Game.Boot(false) after EngineHost.Quit shows what survived. The key sequences follow each menu's
 * item order and wrapping, so a change to any menu's layout changes the presses these tests need.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Title screen, new game, continue, main menu and quit, select track, bike shop and options,
/// then the rules of the menu, campaign and save classes that they rest on.
/// </summary>
public class MenuTests
{
    /// <summary>
    /// These shortcuts re-read the driver's fields on every access, so they follow a new boot.
    /// </summary>
    static RashGarage Garage => Game.Get<RashGarage>("garage");
    static RashOptions Options => Game.Get<RashOptions>("optionsMenu");
    static RashPlayerProfile Profile => Game.Get<RashPlayerProfile>("playerProfile");

    /// <summary>Presses a key the given number of times, with idle frames between presses.</summary>
    static void Press(string key, int times = 1)
    {
        // Two idle frames follow each press, so repeated presses of one key arrive as separate
        // presses and not as one held key.
        for (int i = 0; i < times; i++) Game.Run(key, "2");
    }

    /// <summary>A persistent player in a fresh folder: skips the intro and picks NEW GAME.</summary>
    static void NewPlayer()
    {
        Game.Boot();
        Game.Run("5");
        // The first Return skips the intro, and the second picks NEW GAME.
        Press("Return", 2);
    }

    static RashSaveGame.Snapshot Saved(string key = "RASH_CAMPAIGN_V1")
    {
        // Fails the test, instead of returning defaults, when the stored string is missing or does
        // not decode.
        Assert.True(RashSaveGame.Decode(PlayerPrefs.GetString(key, ""), out RashSaveGame.Snapshot save));
        return save;
    }

    [Fact]
    public void TitleScreenOffersContinueOnlyForADecodableSave()
    {
        Game.Boot();
        Game.Run("5");
        Assert.Equal("Opening", Game.Screen);
        // Five frames in, the intro is still playing.
        Assert.False(Game.Get<RashTitleIntro>("titleIntro").MenuReady);
        // A truncated JSON string is stored as the campaign save, so the next boot finds a save it
        // cannot decode.
        PlayerPrefs.SetString("RASH_CAMPAIGN_V1", "{\"garage\":{\"cash\":10");
        EngineHost.Quit();

        // An unreadable save: the intro is skipped, and the arrows find no CONTINUE to move to.
        Game.Boot(false);
        Game.Run("5");
        // Escape skips the intro.
        Press("Escape");
        Assert.True(Game.Get<RashTitleIntro>("titleIntro").MenuReady);
        Assert.Equal("Opening", Game.Screen);
        Assert.Equal(0, Game.Get<int>("openingIndex"));
        Press("DownArrow");
        Assert.Equal(0, Game.Get<int>("openingIndex"));
        // Return on index 0 starts a new game, which writes the decodable save used by the next
        // boot.
        Press("Return");
        Assert.Equal("MainMenu", Game.Screen);
        EngineHost.Quit();

        // The new game's save decodes, so the title starts on CONTINUE.
        Game.Boot(false);
        Game.Run("5");
        // This Return skips the intro, and the cursor already sits on index 1 without any arrow
        // press.
        Press("Return");
        Assert.Equal(1, Game.Get<int>("openingIndex"));
        Press("Return");
        Assert.Equal("MainMenu", Game.Screen);
        // A successful continue leaves no opening message.
        Assert.Equal("", Game.Get<string>("openingMessage"));
    }

    [Fact]
    public void NewGameStartsAFreshCampaign()
    {
        NewPlayer();
        Assert.Equal("MainMenu", Game.Screen);
        var save = Saved();
        // A new campaign starts with 1000 cash, bike 0, no upgrades, level 1 and country 0.
        Assert.Equal((1000, 0, 0, 1, 0), (save.garage.cash, save.garage.bike, save.garage.upgrades, save.level, save.country));

        // Options: vibration off, then the level-select cheat to level 2, then NEW GAME (YES).
        Press("DownArrow"); Press("RightArrow"); Press("Return");
        Press("UpArrow", 4); Press("Return");
        // These presses follow the options list order, so vibration is now off.
        Assert.True(Profile.vibrationDisabled);
        Press("DownArrow", 2); Press("Return"); Press("DownArrow"); Press("Return"); Press("UpArrow"); Press("Return"); Press("Escape");
        // The level cheat has set level 2 and that level's first country, index 1.
        Assert.Equal((2, 1), (Game.Get<int>("level"), Game.Get<int>("trackIndex")));
        // Up three times, Return, right and Return answer YES to NEW GAME from options. This
        // resets level, track, cash, bike and the vibration setting.
        Press("UpArrow", 3); Press("Return"); Press("RightArrow"); Press("Return");

        Assert.Equal("MainMenu", Game.Screen);
        Assert.Equal((1, 0, 1000, 0), (Game.Get<int>("level"), Game.Get<int>("trackIndex"), Garage.Cash, Garage.OwnedBike));
        Assert.False(Profile.vibrationDisabled);
        save = Saved();
        // The stored campaign matches the reset as well.
        Assert.Equal((1, 0, false), (save.level, save.country, save.player.vibrationDisabled));
    }

    [Fact]
    public void ContinueRestoresTheCampaign()
    {
        NewPlayer();
        // Buys the engine, then uses the cheats: level 2 (its first country, 1) and a weapon.
        Press("RightArrow"); Press("Return"); Press("DownArrow"); Press("Return", 3); Press("Escape", 2);
        Press("DownArrow"); Press("Return");
        Press("UpArrow", 2); Press("Return"); Press("DownArrow"); Press("Return"); Press("UpArrow"); Press("Return");
        Press("DownArrow"); Press("Return"); Press("RightArrow"); Press("Return");
        // The cheat gives some weapon, and the test only requires that one is held.
        RashWeapon weapon = Game.Get<RashInventory>("inventory").HeldWeapon;
        Assert.NotEqual(RashWeapon.None, weapon);
        Press("Escape", 2);
        // The quit writes the campaign. The reboot in the same folder then picks CONTINUE.
        EngineHost.Quit();

        Game.Boot(false);
        Game.Run("5");
        Press("Return", 2);
        Assert.Equal("MainMenu", Game.Screen);
        // The 1000 starting cash less the 550 engine leaves 450, with one upgrade, in both the
        // garage and the driver's own cash field.
        Assert.Equal((450, 1), (Garage.Cash, Garage.Upgrades));
        Assert.Equal(450, Game.Get<int>("cash"));
        Assert.Equal((2, 1), (Game.Get<int>("level"), Game.Get<int>("trackIndex")));
        // The cheat weapon comes back after the restart as well.
        Assert.Equal(weapon, Game.Get<RashInventory>("inventory").HeldWeapon);
    }

    [Fact]
    public void MainMenuGridAndQuitSaves()
    {
        NewPlayer();
        // menuIndex moves on a two-by-two grid. From 0, right gives 1, down gives 3, left gives 2
        // and up gives 0.
        int[] expected = { 1, 3, 2, 0 };
        string[] moves = { "RightArrow", "DownArrow", "LeftArrow", "UpArrow" };
        for (int i = 0; i < 4; i++)
        {
            Press(moves[i]);
            Assert.Equal(expected[i], Game.Get<int>("menuIndex"));
        }
        // Index 1 is the bike shop.
        Press("RightArrow"); Press("Return");
        Assert.Equal("BikeShop", Game.Screen);
        Press("Escape");
        Assert.Equal("MainMenu", Game.Screen);
        // A confirmed country is not saved until the quit.
        Press("DownArrow"); Press("LeftArrow"); Press("Return"); Press("RightArrow", 2); Press("Return");
        // The cursor goes from 1 down to 3 and left to 2 (track select), then two rights and
        // Return confirm country 2. The stored save still says 0.
        Assert.Equal(0, Saved().country);

        Press("Escape");
        // Escape on the main menu opens the exit prompt, and a second Escape closes it without
        // quitting.
        Assert.True(Game.Get<RashExitPrompt>("exitPrompt").Visible);
        Press("Escape");
        Assert.False(Game.Get<RashExitPrompt>("exitPrompt").Visible);
        Assert.False(EngineHost.QuitRequested);
        // Left and Return confirm the exit. That both requests the quit and writes the save, now
        // with country 2.
        Press("Escape"); Press("LeftArrow"); Press("Return");
        Assert.True(EngineHost.QuitRequested);
        Assert.Equal(2, Saved().country);
    }

    [Fact]
    public void SelectTrackRebuildsTheConfirmedCourse()
    {
        // A batch-mode boot reaches the main menu without the title steps, so no NewPlayer is
        // needed.
        Game.Boot(true, "-batchmode");
        Game.Run("5");
        Press("DownArrow"); Press("Return");
        Assert.Equal("TrackSelect", Game.Screen);
        // Left from country 0 wraps to the last country, index 4, so there are five countries.
        Press("LeftArrow");
        Assert.Equal(4, Game.Get<int>("trackIndex"));
        // Leaving with Escape confirms nothing, so the course stays on country 0.
        Press("Escape");
        Assert.Equal("MainMenu", Game.Screen);
        Assert.Equal(0, RashCourse.CountryIndex);

        // Return reopens track select with the kept index 4, and left gives 3.
        Press("Return"); Press("LeftArrow");
        Assert.Equal(3, Game.Get<int>("trackIndex"));
        Assert.Equal(0, RashCourse.CountryIndex);
        Press("Return");
        Assert.Equal("MainMenu", Game.Screen);
        // The course is rebuilt for the chosen country only when Return confirms it on track
        // select.
        Assert.Equal(3, RashCourse.CountryIndex);
    }

    [Fact]
    public void BikeShopBuysWithCashAndRefusesWithout()
    {
        NewPlayer();
        Press("RightArrow"); Press("Return");
        // Upgrades page: ENGINE for $550, confirmed with Select.
        Press("DownArrow"); Press("Return", 3);
        // 1000 less the 550 engine leaves 450 with one upgrade. A purchase is saved at once,
        // unlike a country choice.
        Assert.Equal((450, 1), (Garage.Cash, Garage.Upgrades));
        Assert.Equal(450, Game.Get<int>("cash"));
        Assert.Equal((450, 1), (Saved().garage.cash, Saved().garage.upgrades));
        Press("Return");
        // Buying an installed upgrade again is refused with a message.
        Assert.Equal("ALREADY INSTALLED", Game.Get<RashShop>("shopMenu").Message);

        // GATO 250 costs $2000 less the $500 trade-in: refused with $450.
        Press("Escape"); Press("UpArrow"); Press("Return"); Press("DownArrow"); Press("Return", 2);
        Assert.Equal("NOT ENOUGH CASH", Game.Get<RashShop>("shopMenu").Message);
        // A refused purchase changes neither the cash nor the owned bike, in memory or in the
        // save.
        Assert.Equal((450, 0), (Garage.Cash, Garage.OwnedBike));
        Assert.Equal(0, Saved().garage.bike);
    }

    [Fact]
    public void OptionsApplySaveAndLoad()
    {
        NewPlayer();
        // Down and then right reach main menu index 3, which opens the options screen.
        Press("DownArrow"); Press("RightArrow"); Press("Return");
        Assert.Equal("Options", Game.Screen);
        // LOAD GAME, YES, with no manual save.
        Press("DownArrow", 6); Press("Return"); Press("RightArrow"); Press("Return");
        Assert.Equal("NO VALID SAVED GAME", Options.Message);
        // One up reaches SAVE GAME at index 5, which saves at once with no prompt.
        Press("UpArrow"); Press("Return");
        Assert.Equal("GAME SAVED", Options.Message);
        // Manual saves go to their own key, separate from the campaign key.
        Assert.Equal("PLAYER A", Saved("RASH_MANUAL_SAVE_V1").player.name);

        // SET NAME: up turns the first letter P into Q; then VIBRATION off and BIKE COLOR red.
        Press("UpArrow", 5); Press("Return"); Press("UpArrow"); Press("Return");
        Press("DownArrow", 8); Press("Return");
        Press("UpArrow", 5); Press("Return"); Press("DownArrow"); Press("Return");
        Assert.Equal(("QLAYER A", true, 1), (Profile.name, Profile.vibrationDisabled, Profile.bikeColor));
        // Profile changes go straight into the campaign save and into the separate profile key.
        Assert.Equal("QLAYER A", Saved().player.name);
        Assert.Contains("\"vibrationDisabled\":true", PlayerPrefs.GetString("RASH_PROFILE_V1", ""));

        // Three downs from 3 return to LOAD GAME at 6. This time the manual save exists, so
        // loading brings back the name, vibration and colour it held.
        Press("DownArrow", 3); Press("Return"); Press("LeftArrow"); Press("Return");
        Assert.Equal("GAME LOADED", Options.Message);
        Assert.Equal(("PLAYER A", false, 0), (Profile.name, Profile.vibrationDisabled, Profile.bikeColor));
        Press("Escape");
        Assert.Equal("MainMenu", Game.Screen);
    }

    [Fact]
    public void GarageSettlesEachRaceOnce()
    {
        // With no saved data, the garage starts at 1000. A second place pays 1100, giving 2100.
        var garage = new RashGarage(false, null);
        garage.Settle("a", 2, 1, true, "");
        Assert.Equal((2100, "PRIZE", 1100), (garage.Cash, garage.LastReceipt.Label, garage.LastReceipt.Delta));
        // Settling race id "a" again, even with a better place, changes nothing, because each id
        // pays once.
        garage.Settle("a", 1, 1, true, "");
        Assert.Equal(2100, garage.Cash);
        // A penalty with an empty reason costs nothing here.
        Assert.Equal(0, garage.Penalty(3, ""));

        var busted = new RashGarage(false, new RashGarage.SaveData { cash = 500 });
        // The BUSTED penalty is at least the 500 held. Settling it leaves the cash at 0, not
        // below.
        Assert.True(busted.Penalty(1, "BUSTED") >= 500);
        busted.Settle("b", 16, 1, false, "BUSTED");
        Assert.Equal(0, busted.Cash);
        // Credit adds the amount and labels the receipt.
        busted.Credit(500, "COST WAIVED");
        Assert.Equal((500, "COST WAIVED"), (busted.Cash, busted.LastReceipt.Label));
    }

    [Fact]
    public void QualificationAndLevelAdvance()
    {
        var progress = new RashCampaignProgress();
        // Record takes the level, the country and the place. Fourth place does not qualify, and
        // third does.
        progress.Record(1, 0, 4);
        Assert.False(progress.Qualified(1, 0));
        progress.Record(1, 0, 3);
        Assert.True(progress.Qualified(1, 0));
        // Country 0 is already qualified, so the search from 0 on level 1 stops at 1. Once 1 to 3
        // are done, it stops at 4.
        Assert.Equal(1, progress.NextUnqualified(0, 1));
        foreach (int country in new[] { 1, 2, 3 }) progress.Record(1, country, 1);
        Assert.False(progress.Complete(1));
        Assert.Equal(4, progress.NextUnqualified(0, 1));
        progress.Record(1, 4, 2);
        // After country 4, all five of level 1's countries are qualified.
        Assert.True(progress.Complete(1));
        // Country 9 does not exist, and level 2 does not include country 0.
        Assert.False(RashCampaignProgress.Available(9, 1));
        Assert.False(RashCampaignProgress.Available(0, 2));
        // Restoring from null clears every record.
        progress.Restore(null, 0, 0);
        Assert.False(progress.Qualified(1, 0) || progress.Complete(1));
    }

    [Fact]
    public void SaveRoundTripAndBadSave()
    {
        var progress = new RashCampaignProgress();
        progress.Record(2, 3, 1);
        // Every field the decode checks below gets a value different from its default.
        var snapshot = new RashSaveGame.Snapshot
        {
            garage = new RashGarage.SaveData { cash = 1234, bike = 3, upgrades = 5 },
            player = new RashPlayerProfile { name = "ZED", riderColor = 2 }, country = 3, level = 2, weapon = 4,
            weaponUsesTracked = true, inventoryUses = new[] { 0, 1, 2 }, qualifications = progress.Export(), adviserGrudge = 2,
            assignment = new RashSecondChance.Data { beforeCash = 700 },
        };
        // Encode followed by Decode must give the same fields back.
        Assert.True(RashSaveGame.Decode(RashSaveGame.Encode(snapshot), out var read));
        Assert.Equal((1234, 3, 5), (read.garage.cash, read.garage.bike, read.garage.upgrades));
        Assert.Equal(("ZED", 2, 3, 2, 4, true), (read.player.name, read.player.riderColor, read.country, read.level, read.weapon, read.weaponUsesTracked));
        Assert.Equal(snapshot.inventoryUses, read.inventoryUses);
        Assert.Equal((2, 700), (read.adviserGrudge, read.assignment.beforeCash));
        // The exported qualifications survive the round trip.
        progress.Restore(read.qualifications, read.adviserGrudge, 0);
        Assert.True(progress.Qualified(2, 3));
        // An empty string, a non-JSON string and an empty object all fail to decode.
        foreach (string bad in new[] { "", "xx", "{}" }) Assert.False(RashSaveGame.Decode(bad, out _));
    }

    [Fact]
    public void OptionsActions()
    {
        var options = new RashOptions();
        var player = new RashPlayerProfile();
        var inventory = new RashInventory();
        // Pick sends one down move per call until the cursor is on the item, then selects it.
        // Confirm sends a right move for yes before selecting.
        string Pick(int item)
        {
            while (options.Cursor != item) options.Input(player, inventory, 0, 1, false, false);
            return options.Input(player, inventory, 0, 0, true, false);
        }
        string Confirm(bool yes)
        {
            if (yes) options.Input(player, inventory, 1, 0, false, false);
            return options.Input(player, inventory, 0, 0, true, false);
        }
        // SAVE GAME at index 5 returns its action at once. The vibration item at index 8 toggles
        // the profile and returns "profile".
        Assert.Equal("save", Pick(5));
        Assert.Equal("profile", Pick(8));
        Assert.True(player.vibrationDisabled);
        // LOAD at 6 and NEW GAME at 7 return null on the first select. A no answer returns null,
        // and a yes returns the action.
        Assert.Null(Pick(6));
        Assert.Equal("load", Confirm(true));
        Assert.Null(Pick(7));
        Assert.Null(Confirm(false));
        Assert.Null(Pick(7));
        Assert.Equal("newgame", Confirm(true));
        // Item 10 needs a second select, with no yes, to return "money" and switch unlimited money
        // on.
        Assert.Null(Pick(10));
        Assert.Equal("money", Confirm(false));
        Assert.True(options.UnlimitedMoney);
        // One down reaches the level item. A select enters level entry, a vertical -1 raises the
        // level to 2, and a select applies it.
        options.Input(player, inventory, 0, 1, false, false);
        Assert.Equal("enterLevel", Confirm(false));
        options.Input(player, inventory, 0, -1, false, false);
        Assert.Equal("level", Confirm(false));
        Assert.Equal(2, options.Level);
        Assert.True(RashCampaignProgress.Available(options.Country, 2));
        // The first back returns null, and only the second one exits the options.
        Assert.Null(options.Input(player, inventory, 0, 0, false, true));
        Assert.Equal("exit", options.Input(player, inventory, 0, 0, false, true));
    }
}
