/*
 * Plays whole races through the booted game with scripted riding, then tests the race state,
 * traffic hit tests, nitro and off-road classes directly. Steer is the autopilot: each frame it
 * picks gas or brake from the crossing cars, a target lane that dodges standing obstacles, and,
 * after a fall, the arrows that walk the rider back to the bike. Ride and Play repeat it frame by
 * frame until a condition holds or a frame limit runs out. Qualify, GetBusted and BuySuperBike
 * chain menu presses and riding into the campaign steps the scenario tests build on. Running and
 * Step give the rule tests a started race advanced in 0.05 s ticks, with lifetime stats kept in
 * the shared static field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Race, combat, hazards, police, results, level clear, pause and second chance, and the race rules.</summary>
public class RaceTests
{
    /// <summary>
    /// These shortcuts re-read the driver's fields on every access, so they follow the current
    /// boot.
    /// </summary>
    static RashRaceState Race => Game.Get<RashRaceState>("race");
    static RashGarage Garage => Game.Get<RashGarage>("garage");
    /// <summary>
    /// False as soon as the race leaves the running phase or the screen changes, which is how the
    /// riding loops stop.
    /// </summary>
    static bool Riding => Game.Screen == "Racing" && Race.State == RashRaceState.Phase.Running;
    /// <summary>
    /// A road with no curve, at offset 0 for every distance.
    /// </summary>
    static readonly Func<float, float> Straight = z => 0f;

    static void Press(params string[] keys)
    {
        // Each key is held for one frame, followed by two idle frames.
        foreach (string key in keys) Game.Run(key, "2");
    }

    /// <summary>Plays frame by frame with the keys a player would hold for what is on screen.</summary>
    static void Play(Func<List<string>> keys, Func<bool> done, int max = 6000)
    {
        // keys is called once per frame, so the choice follows the race as it moves. done is
        // checked before every frame, and max bounds the loop, so a stuck race falls through to
        // the test's asserts.
        for (int f = 0; f < max && !done(); f++) EngineHost.Frame(keys().ToArray());
    }

    /// <summary>
    /// Gas, steering to the lane around a standing animal, braking for a car crossing ahead; after
    /// a fall the arrows walk the rider back to the bike.
    /// </summary>
    static List<string> Steer(float lane)
    {
        var race = Race;
        var keys = new List<string>();
        foreach (var a in Game.Get<RashRoadActors>("roadActors").Actors)
            if (a.Immovable && a.Enabled && a.Distance - race.PlayerDistance is > 0 and < 80 && Mathf.Abs(a.Lane - lane) < 3) lane = a.Lane + (a.Lane > 0 ? -3.5f : 3.5f);
        bool clear = true;
        foreach (var c in Game.Get<RashCrossTraffic>("crossTraffic").Cars)
            if (c.Active && !c.Wrecked && c.Distance - race.PlayerDistance is > 0 and < 90 && (race.PlayerLane - c.Lane) * c.Direction > -5) clear = false;
        // S is gas and A is brake in the keyboard layout these tests use.
        keys.Add(clear ? "S" : "A");
        Vector2 gap = race.BikePosition - race.FootPosition;
        // While down, the rider steers by the horizontal gap to the bike instead of the lane
        // error. 0.3 is the dead band on both axes.
        float error = race.PlayerDown > 0 ? gap.x : lane - race.PlayerLane;
        if (race.PlayerDown > 0 && Mathf.Abs(gap.y) > .3f) keys.Add(gap.y > 0 ? "UpArrow" : "DownArrow");
        if (Mathf.Abs(error) > .3f) keys.Add(error > 0 ? "RightArrow" : "LeftArrow");
        return keys;
    }

    static void Ride(float lane, float until, Action each = null) =>
        Play(() => { each?.Invoke(); return Steer(lane); }, () => !Riding || Race.PlayerDistance >= until);

    /// <summary>Select on the main menu's first entry, then the countdown.</summary>
    static void StartRace()
    {
        Press("Return");
        // Idles until the countdown leaves Ready.
        Play(() => new List<string>(), () => Race.State != RashRaceState.Phase.Ready);
    }

    /// <summary>Races this country until a top-3 finish (a few tries, as a player would), up to the results screen.</summary>
    /// <remarks>The police car rams from behind, so a try can end busted.</remarks>
    static void Qualify(Action each = null)
    {
        for (int attempt = 0; attempt < 4; attempt++)
        {
            // After a failed try, Return takes the results screen back to the main menu before the
            // race is started again.
            if (attempt > 0) Press("Return");
            StartRace();
            // float.MaxValue means riding until the race stops running.
            Ride(0, float.MaxValue, each);
            // Up to 900 idle frames let the finish rollout reach the results screen.
            Play(() => new List<string>(), () => Game.Screen == "Results", 900);
            Assert.Equal("Results", Game.Screen);
            // Only a finish at place 3 or better ends the loop early. After four tries, the
            // caller's asserts judge the last one.
            if (Race.State == RashRaceState.Phase.Finished && Race.Place <= 3) return;
        }
    }

    /// <summary>Rides up to the first police patrol, then stops beside the rider and waits for the arrest.</summary>
    static void GetBusted()
    {
        StartRace();
        // The assert below requires the police to be chasing by distance 620.
        Ride(0, 620);
        Assert.True(Game.Get<RashPolice>("police").Chasing);
        // Holding only the brake until the race ends lets the police make the arrest.
        Play(() => new List<string> { "A" }, () => !Riding, 900);
    }

    /// <summary>Options, debug cheats: unlimited money, then the shop's top super bike (6 nitro charges).</summary>
    static void BuySuperBike()
    {
        // Options, debug cheats, unlimited money. The second row enters the shop and buys the
        // bike.
        Press("DownArrow", "RightArrow", "Return", "UpArrow", "UpArrow", "Return", "Return", "Escape", "Escape");
        Press("UpArrow", "Return", "RightArrow", "RightArrow", "Return", "RightArrow", "DownArrow", "Return", "Return", "Escape", "Escape", "LeftArrow");
        // Owned bike 14 confirms the purchase. Unlimited money stays on afterwards.
        Assert.Equal(14, Garage.OwnedBike);
    }

    [Fact]
    public void RaceCountsDownRidesAndReportsResults()
    {
        Game.Boot(true, "-batchmode");
        // In a batch-mode boot, Return on the main menu starts a race at once.
        Game.Run("10", "Return");
        Assert.Equal("Racing", Game.Screen);
        // Gas and attack during the countdown do nothing.
        Game.Run("S*45", "D");
        Assert.Equal(RashRaceState.Phase.Ready, Race.State);
        // 18 is the start distance that every reset restores. Place 15 is last behind all 14
        // rivals.
        Assert.Equal(18f, Race.PlayerDistance);
        Assert.Null(Game.Get<string>("pendingAttack"));
        Assert.Equal(15, Race.Place);
        float miles = Race.MilesRemaining;
        var places = new HashSet<int>();
        // Every place seen is recorded while riding to the end.
        Play(() => { places.Add(Race.Place); return Steer(0); }, () => Game.Screen != "Racing");
        // More than three distinct places show that the ranking follows the riders.
        Assert.True(places.Count > 3, "place changed " + places.Count + " times");
        Assert.True(Race.MilesRemaining < miles - .3f);
        Assert.NotEqual(RashRaceState.Phase.Running, Race.State);
        // Exactly one results line is logged, and it begins with the race's final phase.
        string results = Assert.Single(Game.Log.FindAll(l => l.StartsWith("RASH_RESULTS: ")));
        Assert.StartsWith("RASH_RESULTS: " + Race.State + ", ", results);
        // A finished race first shows the rollout screen, before the results.
        Assert.Equal("FinishRollout", Game.Screen);
    }

    [Fact]
    public void CombatThrowsCyclesStrikesAndFellsRiders()
    {
        Game.Boot(true, "-batchmode");
        Game.Run("10");
        // Debug cheats, weapon: five steps right hand over a club on the way to the oil can.
        Press("DownArrow", "RightArrow", "Return", "UpArrow", "UpArrow", "Return", "DownArrow", "DownArrow", "Return");
        Press("RightArrow", "RightArrow", "RightArrow", "RightArrow", "RightArrow", "Return", "Escape", "Escape", "DownArrow", "LeftArrow");
        var inventory = Game.Get<RashInventory>("inventory");
        Assert.Equal(RashWeapon.OilCan, inventory.HeldWeapon);
        StartRace();
        // D throws the oil can: one can lies on the road and 9 uses are left.
        Game.Run("D", "12");
        Assert.Single(Game.Get<RashOilCans>("oilCans").Cans);
        Assert.Equal(9, inventory.Uses(RashWeapon.OilCan));
        // Up with Return cycles the held weapon from the oil can to none, with a notice, and then
        // to the club. It does not pause the race.
        Game.Run("30", "UpArrow+Return", "2");
        Assert.Equal(RashWeapon.None, inventory.HeldWeapon);
        Assert.True(Game.Get<float>("weaponNoticeTime") > 0);
        Game.Run("UpArrow+Return", "2");
        Assert.Equal(RashWeapon.Club, inventory.HeldWeapon);
        Assert.False(Game.Get<bool>("paused"));

        var attacks = new HashSet<string>();
        // An attack counts as landed when some recorded lastAttack starts with its name and does
        // not contain MISS.
        Func<string, bool> landed = name => attacks.Any(a => a.StartsWith(name) && !a.Contains("MISS"));
        int fallen = -1, frame = 0;
        bool ranBack = false, remounted = false;
        Play(() =>
        {
            attacks.Add(Game.Get<string>("lastAttack"));
            // The first rival seen down is remembered, then watched as it runs back in the Running
            // state and remounts with Down at 0.
            for (int i = 0; i < 14 && fallen < 0; i++) if (Race.Rivals[i].Down > 0) fallen = i;
            if (fallen >= 0 && Race.Rivals[fallen].RecoveryState == RashRaceState.Recovery.Running) ranBack = true;
            if (ranBack && Race.Rivals[fallen].Down == 0) remounted = true;
            var keys = Steer(0);
            // With a rider in reach: club swings, every other one a kick.
            bool reach = Array.Exists(Race.Rivals, r => r.Down == 0 && Mathf.Abs(r.Distance - Race.PlayerDistance) < 4 && Mathf.Abs(r.Lane - Race.PlayerLane) < 3);
            // ++frame runs only when an attack is sent, so D alone and DownArrow with D alternate
            // per attack and not per frame.
            if (reach && Game.Get<float>("attackTime") <= 0 && Race.PlayerDown == 0) keys.AddRange(++frame % 2 == 0 ? new[] { "D" } : new[] { "DownArrow", "D" });
            return keys;
        }, () => !Riding || remounted && Game.Log.Exists(l => l.StartsWith("RASH_PLAYER_HIT: ")) && landed("BILLY CLUB") && landed("KICK"));
        Assert.True(remounted, "a fallen rival ran back to its bike");
        Assert.True(landed("BILLY CLUB") && landed("KICK"), string.Join("|", attacks));
        Assert.Contains(Game.Log, l => l.StartsWith("RASH_PLAYER_HIT: ") && l.Contains(", damage "));
    }

    [Fact]
    public void HazardsCrashSlideAndJump()
    {
        Game.Boot(true, "-batchmode");
        Game.Run("10");
        StartRace();
        bool slid = false, jumped = false;
        Action watch = () =>
        {
            // Once set, each flag stays true: one for any hazard slide and one for any jump.
            slid |= Game.Get<RashHazardMotion>("playerHazards").Remaining > 0;
            jumped |= Game.Get<float>("playerJump") > 0;
        };
        // Each leg ends early if the race stops running.
        Ride(0, 740, watch);
        // Into the oncoming lane at the debris.
        Ride(-3, 800, watch);
        Ride(0, 1500, watch);
        Assert.True(slid && jumped);
        // The ride must include at least one fall and some bike damage.
        Assert.True(Race.PlayerFalls > 0);
        Assert.True(Race.BikeHealth < 100);
    }

    [Fact]
    public void PoliceArrestEndsTheRaceBusted()
    {
        Game.Boot(true, "-batchmode");
        Game.Run("10");
        GetBusted();
        // The arrest ends the race with GameOver and the reason BUSTED, and the results log says
        // so.
        Assert.Equal(RashRaceState.Phase.GameOver, Race.State);
        Assert.Equal("BUSTED", Race.GameOverReason);
        Assert.Contains(Game.Log, l => l.StartsWith("RASH_RESULTS: GameOver, BUSTED, "));
        // The level 1 fine (1000) takes all the cash.
        Assert.Equal(0, Garage.Cash);
        Assert.Equal("FINE", Garage.LastReceipt.Label);
        // Lifetime stats count the arrest.
        Assert.Equal(1, Game.Get<RashPlayerProfile>("playerProfile").stats.busted);
    }

    [Fact]
    public void FinishPaysThePrizeAndMovesToTheNextCountry()
    {
        Game.Boot(true, "-batchmode");
        Game.Run("10");
        // Buying through the cheat leaves unlimited money on, which the cash check below relies
        // on.
        BuySuperBike();
        var campaign = Game.Get<RashCampaignProgress>("campaign");
        // Prizes for places 1 to 10. Any place after 10 pays nothing.
        int[] prizes = { 1500, 1100, 800, 600, 450, 350, 250, 180, 120, 80 };
        int cash = Garage.Cash;
        var vehicles = Game.Get<RashPoliceVehicles>("policeVehicles");
        bool car = false, helicopter = false;
        // The watcher records, across all tries, whether the police car and the helicopter strike
        // ever appeared.
        Qualify(() => { car |= vehicles.GroundVehicleActive; helicopter |= vehicles.Striking; });
        // The police car chases from a third of the way, the helicopter makes strike passes later.
        Assert.True(car && helicopter);
        Assert.Equal(0, RashCourse.CountryIndex);
        Assert.Equal(RashRaceState.Phase.Finished, Race.State);
        Assert.InRange(Race.Place, 1, 3);
        // Unlimited money charges nothing for a failed try, so only the prize counts.
        Assert.Equal(cash + prizes[Race.Place - 1], Garage.Cash);
        Assert.True(campaign.Qualified(1, 0));
        Press("Return");
        Assert.Equal("MainMenu", Game.Screen);
        // Qualifying moves trackIndex on to the next country.
        Assert.Equal(1, Game.Get<int>("trackIndex"));

        // The next country: places 1 to 10 pay, the top 3 qualify and move on.
        cash = Garage.Cash;
        StartRace();
        // StartRace builds the course for the selected country, 1.
        Assert.Equal(1, RashCourse.CountryIndex);
        Ride(0, float.MaxValue);
        Play(() => new List<string>(), () => Game.Screen == "Results", 900);
        // There is only one try here, so any outcome is accepted, provided the payout and progress
        // match it. For example, a 5th place pays 450 and leaves trackIndex at 1.
        bool finished = Race.State == RashRaceState.Phase.Finished, qualified = finished && Race.Place <= 3;
        Assert.Equal(cash + (finished && Race.Place <= 10 ? prizes[Race.Place - 1] : 0), Garage.Cash);
        Assert.Equal(qualified, campaign.Qualified(1, 1));
        Press("Return");
        Assert.Equal(qualified ? 2 : 1, Game.Get<int>("trackIndex"));
    }

    [Fact]
    public void QualifyingEveryCountryClearsTheLevel()
    {
        Game.Boot();
        Game.Run("5");
        // Skips the intro and picks NEW GAME, which creates the save edited below.
        Press("Return", "Return");
        EngineHost.Quit();
        // A save with four of level 1's five countries qualified and the top super bike.
        Assert.True(RashSaveGame.Decode(PlayerPrefs.GetString("RASH_CAMPAIGN_V1", ""), out RashSaveGame.Snapshot save));
        save.qualifications = new[] { 15, 0, 0, 0, 0 };
        save.garage.bike = 14;
        // Country 4 is the one left, so the menu starts on it.
        save.country = 4;
        // The edited save is encoded and stored, and PlayerPrefs.Save writes it before the reboot
        // in the same folder.
        PlayerPrefs.SetString("RASH_CAMPAIGN_V1", RashSaveGame.Encode(save));
        PlayerPrefs.Save();

        Game.Boot(false);
        Game.Run("5");
        Press("Return", "Return");
        Assert.Equal("MainMenu", Game.Screen);
        Assert.Equal(4, Game.Get<int>("trackIndex"));
        Qualify();
        Assert.InRange(Race.Place, 1, 3);
        // The finish scene played the level clear through to its end.
        Assert.Equal(RashFinishScene.Outcome.LevelClear, Game.Get<RashFinishScene.Outcome>("finishOutcome"));
        Assert.True(Game.Get<RashCampaignProgress>("campaign").ClearSceneShown(1));
        Press("Return");
        Assert.Equal("MainMenu", Game.Screen);
        // Return after the level clear moves to level 2 and its first country, index 1. The save
        // records that level and one completed scene.
        Assert.Equal(2, Game.Get<int>("level"));
        Assert.Equal(1, Game.Get<int>("trackIndex"));
        Assert.True(RashSaveGame.Decode(PlayerPrefs.GetString("RASH_CAMPAIGN_V1", ""), out save));
        Assert.Equal(2, save.level);
        Assert.Equal(1, save.completedScenes);
    }

    [Fact]
    public void PauseResumesRestartsShowsControlsAndExits()
    {
        Game.Boot(true, "-batchmode");
        Game.Run("10");
        StartRace();
        // P pauses the race. While it is paused, held gas does not move the bike, and P resumes
        // it.
        Game.Run("S*30", "P", "30");
        Assert.True(Game.Get<bool>("paused"));
        float held = Race.PlayerDistance;
        Game.Run("S*30");
        Assert.Equal(held, Race.PlayerDistance);
        Press("P");
        Game.Run("S*10");
        Assert.True(Race.PlayerDistance > held);
        // Up from RESUME wraps to EXIT; down twice reaches RESTART RACE.
        Press("Return", "UpArrow");
        // Return during the race opens the pause menu, and up from RESUME at 0 wraps to EXIT at 3.
        // Two downs then wrap to RESTART RACE at 1.
        Assert.Equal(3, Game.Get<int>("pauseIndex"));
        Press("DownArrow", "DownArrow", "Return");
        // Restart returns the race to the countdown at the start distance and unpauses it.
        Assert.Equal(RashRaceState.Phase.Ready, Race.State);
        Assert.Equal(18f, Race.PlayerDistance);
        Assert.False(Game.Get<bool>("paused"));
        // Escape also opens the pause menu, and two downs reach CONTROLS at 2. Escape then closes
        // only the overlay, and one down reaches EXIT at 3.
        Press("Escape", "DownArrow", "DownArrow", "Return");
        Assert.True(Game.Get<bool>("pauseControls"));
        Press("Escape");
        Assert.False(Game.Get<bool>("pauseControls"));
        Assert.True(Game.Get<bool>("paused"));
        Press("DownArrow", "Return");
        Assert.Equal("MainMenu", Game.Screen);
    }

    [Fact]
    public void SecondChanceJobWaivesTheFeeOrResetsTheCampaign()
    {
        Game.Boot(true, "-batchmode");
        Game.Run("10");
        // The driver's job object. Its state is read after each phase.
        var assignment = Game.Get<RashSecondChance>("assignment");
        GetBusted();
        // After the arrest, idles until the rollout and the finish scene have passed.
        Play(() => new List<string>(), () => Game.Screen != "FinishRollout" && Game.Screen != "FinishScene", 600);
        Assert.Equal("MissionOffer", Game.Screen);
        Assert.Equal(RashSecondChance.Job.Snitch, assignment.State.job);
        // Right and Return accept the job, which gives the player the club.
        Press("RightArrow", "Return");
        Assert.Equal("MainMenu", Game.Screen);
        Assert.Equal(RashWeapon.Club, Game.Get<RashInventory>("inventory").HeldWeapon);
        StartRace();
        // The job picks the target's rival index. That rider is drawn with a yellow outfit.
        var target = Race.Rivals[assignment.State.target];
        var yellow = RashRiderAppearance.Make(Color.white, new Color32(0xFF, 0xDB, 0x00, 0xFF));
        Assert.Equal(yellow.OutfitMid, Game.Get<RashRiderPixels>("markedPixels").Appearance.OutfitMid);
        // Hunt the marked rider: keep level with it, close in sideways only when out of reach.
        int frame = 0;
        Play(() =>
        {
            // Gas while the target is ahead, brake when it is more than 4 behind, and coast in
            // between.
            float dz = target.Distance - Race.PlayerDistance, dx = target.Lane - Race.PlayerLane;
            var keys = new List<string>();
            if (dz > 0) keys.Add("S"); else if (dz < -4) keys.Add("A");
            // Pulls back toward the centre when more than 5 lanes out, and otherwise closes in
            // sideways only when the target is over 2.8 lanes away.
            float steer = Mathf.Abs(Race.PlayerLane) > 5 ? -Race.PlayerLane : Mathf.Abs(dx) > 2.8f ? dx : 0;
            if (Mathf.Abs(steer) > .3f) keys.Add(steer > 0 ? "RightArrow" : "LeftArrow");
            // ++frame advances only on frames that pass the range checks, so D goes out on every
            // fourth such frame.
            if (Mathf.Abs(dz) < 3 && Mathf.Abs(dx) < 3.2f && target.Down == 0 && ++frame % 4 == 0) keys.Add("D");
            return keys;
        }, () => Game.Screen != "Racing", 3000);
        Assert.Equal("MissionDebrief", Game.Screen);
        Assert.Equal(RashSecondChance.Phase.Success, assignment.State.phase);
        // Success waives the fine, so the cash is back at 1000 under the waiver label.
        Assert.Equal(1000, Garage.Cash);
        Assert.Equal("COST WAIVED", Garage.LastReceipt.Label);
        Press("Return");

        // Busted again, broke again: this time the job race ends without the target down.
        GetBusted();
        // Idles until the job offer appears, then accepts it.
        Play(() => new List<string>(), () => Game.Screen == "MissionOffer", 900);
        Press("RightArrow", "Return");
        // This job race also ends in an arrest, so the target is never downed. The job fails, the
        // club is taken back and the campaign returns to level 1 with 1000 cash.
        GetBusted();
        Assert.Equal("MissionDebrief", Game.Screen);
        Assert.Equal(RashSecondChance.Phase.Failure, assignment.State.phase);
        Assert.Equal(RashWeapon.None, Game.Get<RashInventory>("inventory").HeldWeapon);
        Assert.Equal(1000, Garage.Cash);
        Assert.Equal(1, Game.Get<int>("level"));
    }

    // ---- rules of the race classes ----

    static RashLifetimeStats stats;

    /// <summary>
    /// A course of length 3000 at level 1, past its 3 s countdown so the race is running. Lifetime
    /// stats go into the static field for the asserts.
    /// </summary>
    static RashRaceState Running(int level = 1)
    {
        var race = new RashRaceState(3000, new RashInventory());
        race.SetStageLevel(level);
        race.LifetimeStats = stats = new RashLifetimeStats();
        race.AdvanceCountdown(3);
        return race;
    }

    static void Step(RashRaceState race, float seconds, float speed = 0)
    {
        // Adds 0.05 s ticks until the seconds are covered. Each tick moves the player speed × 0.05
        // in the same lane on the straight road, and a speed of 0 keeps the player still.
        for (float t = 0; t < seconds; t += .05f) race.Step(.05f, race.PlayerDistance + speed * .05f, race.PlayerLane, speed, Straight);
    }

    [Fact]
    public void CountdownStrikesStunsAndRiderFalls()
    {
        var race = new RashRaceState(3000, new RashInventory());
        race.SetStageLevel(1);
        // 2.9 s leave the race in Ready, and another 0.1 s reaches 3 and starts it.
        race.AdvanceCountdown(2.9f);
        Assert.Equal(RashRaceState.Phase.Ready, race.State);
        race.AdvanceCountdown(.1f);
        Assert.Equal(RashRaceState.Phase.Running, race.State);

        var inventory = new RashInventory();
        race = new RashRaceState(3000, inventory);
        race.SetStageLevel(1);
        race.LifetimeStats = stats = new RashLifetimeStats();
        race.AdvanceCountdown(3);
        var r = race.Rivals;
        // A punch with argument 1 takes 31.25 health, sets a reaction of 0.5 and a hit cooldown of
        // 0.35, and counts a landed hit.
        Assert.True(race.StrikeRival(0, RashStrike.Punch, 1));
        Assert.Equal(100 - 31.25f, r[0].Health);
        Assert.Equal(.5f, r[0].Reaction);
        Assert.Equal(.35f, r[0].HitCooldown);
        Assert.Equal(1, stats.hitsLanded);
        race.StrikeRival(1, RashStrike.Kick, 1);
        // A kick takes 44 health and starts a 0.6 s slide with a nonzero roll.
        Assert.Equal(56f, r[1].Health);
        Assert.Equal(.6f, r[1].KickSlideTime);
        Assert.NotEqual(0f, RashRaceState.KickSlideRoll(r[1]));
        inventory.HeldWeapon = RashWeapon.CattleProd;
        race.StrikeRival(2, RashStrike.Weapon, 1);
        // A strike with the cattle prod stuns for 1.2.
        Assert.Equal(1.2f, r[2].Stun);
        inventory.HeldWeapon = RashWeapon.None;
        // Three punches leave 6.25 health. The fourth would give -25, so health is clamped to 0
        // and the rival is thrown.
        for (int i = 0; i < 4; i++) race.StrikeRival(3, RashStrike.Punch, -1);
        Assert.Equal(0f, r[3].Health);
        Assert.True(r[3].Down > 0);
        Assert.Equal(1, r[3].Falls);
        Assert.Equal(RashRaceState.Recovery.Thrown, r[3].RecoveryState);
        // A downed rival cannot be struck.
        Assert.False(race.StrikeRival(3, RashStrike.Punch, -1));
        // Up to 240 steps of 0.05 s, 12 s in all, for the rival to get up again with at least 60
        // health.
        for (int i = 0; i < 240 && r[3].Down > 0; i++) Step(race, .05f);
        Assert.Equal(0f, r[3].Down);
        Assert.True(r[3].Health >= 60);
        Assert.Equal(RashRaceState.Recovery.None, r[3].RecoveryState);
    }

    [Fact]
    public void PlayerCrashesRemountsAndWrecks()
    {
        var race = Running();
        // A crash of 40 takes the bike from 100 to 84.
        Assert.True(race.CrashPlayer(40));
        Assert.True(race.PlayerDown > 0);
        Assert.Equal(1, race.PlayerFalls);
        Assert.Equal(84f, race.BikeHealth);
        // A downed rider cannot crash again.
        Assert.False(race.CrashPlayer(40));
        // Left alone the rider walks back to the bike and remounts, safe for 1.5 s.
        for (int i = 0; i < 400 && race.PlayerDown > 0; i++) Step(race, .05f);
        Assert.Equal(0f, race.PlayerDown);
        Assert.Equal(RashRaceState.Recovery.None, race.PlayerRecovery);
        // Right after remounting, the rider cannot crash. 1.6 s later, past the 1.5 s window, a
        // crash counts again.
        Assert.False(race.CrashPlayer(40));
        Step(race, 1.6f);
        Assert.True(race.CrashPlayer(40));

        race = Running();
        // At scale 5, a crash of 50 wrecks the bike. The race ends WRECKED and a wreck is counted.
        race.BikeCrashDamageScale = 5;
        race.CrashPlayer(50);
        Assert.Equal(RashRaceState.Phase.GameOver, race.State);
        Assert.Equal("WRECKED", race.GameOverReason);
        Assert.Equal(1, stats.wrecks);
    }

    [Fact]
    public void PlaceCountsRidersAheadAndTheFinishEndsTheRace()
    {
        var race = Running();
        Assert.Equal(15, race.Place);
        // Jumping the player to 500 in one step leaves every rival behind, so the place is 1.
        race.Step(.01f, 500, 0, 50, Straight);
        Assert.Equal(1, race.Place);
        race.Rivals[5].Finished = true;
        // A finished rival counts as ahead whatever its distance, so the place is 2.
        race.Step(.01f, 501, 0, 50, Straight);
        Assert.Equal(2, race.Place);
        // Reaching 3000, the length given to the constructor, finishes the race and counts it.
        race.Step(.01f, 3000, 0, 50, Straight);
        Assert.Equal(RashRaceState.Phase.Finished, race.State);
        Assert.Equal(1, stats.racesCompleted);
        Assert.Equal(0f, race.MilesRemaining);
    }

    [Fact]
    public void TrafficHitTestSweepsRiderAgainstCar()
    {
        // The rider sweeps from 90 to 100 onto a car standing at 100. Contact comes at about 0.535
        // of the sweep, near 95.3, roughly 4.7 units short of the car.
        var car = new RashTraffic.Car { PreviousDistance = 100, Distance = 100, Lane = 0 };
        Assert.True(RashTraffic.HitTime(car, 90, 0, 100, 0, out float contact));
        Assert.InRange(contact, .53f, .54f);
        // With both rider and car in lane 3, the same sweep does not hit. A rider already at the
        // car hits at contact 0.
        Assert.False(RashTraffic.HitTime(car, 90, 3, 100, 3, out _));
        Assert.True(RashTraffic.HitTime(car, 100, 0, 101, 0, out contact));
        Assert.Equal(0f, contact);
        // A car moving up to a rider standing still.
        var moving = new RashTraffic.Car { PreviousDistance = 90, Distance = 100, Lane = 1 };
        // The car sweeps from 90 to 100 in lane 1 onto a rider standing at 96 in lane 0.
        Assert.True(RashTraffic.HitTime(moving, 96, 0, 96, 0, out contact));
        Assert.InRange(contact, .1f, .2f);
        // A crossing car moves along the lanes at a junction.
        var cross = new RashCrossTraffic.Car { Active = true, Distance = 200, PreviousLane = -10, Lane = -5 };
        // The crossing car sweeps from lane -10 to -5 at distance 200. A rider passing 199 to 201
        // in lane -5 is hit, one in lane 5 is not, and an inactive car hits nobody.
        Assert.True(RashCrossTraffic.HitTime(cross, 199, -5, 201, -5, out _));
        Assert.False(RashCrossTraffic.HitTime(cross, 199, 5, 201, 5, out _));
        cross.Active = false;
        Assert.False(RashCrossTraffic.HitTime(cross, 199, -5, 201, -5, out _));
    }

    [Fact]
    public void SetStageLevelResetsEveryCounter()
    {
        var race = Running();
        // These steps change every counter the reset must clear: hits, falls, a finished rival, a
        // weapon, movement and a wreck.
        race.StrikeRival(0, RashStrike.Kick, 1);
        for (int i = 0; i < 3; i++) race.StrikeRival(1, RashStrike.Kick, 1);
        race.Rivals[2].Finished = true;
        race.Rivals[3].Weapon = RashWeapon.Mace;
        Step(race, 1, 30);
        race.BikeCrashDamageScale = 9;
        race.CrashPlayer(60);
        Assert.Equal("WRECKED", race.GameOverReason);
        race.SetStageLevel(2);
        Assert.Equal(RashRaceState.Phase.Ready, race.State);
        Assert.Equal(3f, race.Countdown);
        Assert.Equal(0, race.PlayerFalls);
        // Event versions restart at 0, and a PlayerAttacker of -1 means nobody is attacking.
        Assert.Equal(0, race.BumpEventVersion + race.WeaponEventVersion);
        Assert.Equal(-1, race.PlayerAttacker);
        Assert.Equal("", race.GameOverReason);
        Assert.Equal(100f, race.PlayerHealth);
        Assert.Equal(100f, race.BikeHealth);
        Assert.Equal(18f, race.PlayerDistance);
        Assert.Equal(0f, race.PlayerDown + race.Elapsed);
        for (int i = 0; i < 14; i++)
        {
            var r = race.Rivals[i];
            Assert.Equal(0, r.Falls);
            Assert.Equal(0f, r.Down);
            Assert.False(r.Finished);
            Assert.Equal(100f, r.Health);
            // Each rival gets back its own entry from RashCombat.Loadouts, replacing the Mace
            // given to rival 3.
            Assert.Equal(RashCombat.Loadouts[i], r.Weapon);
        }
    }

    [Fact]
    public void NitroDoubleTapAndOffRoadDrag()
    {
        var nitro = new RashNitro();
        // Reset(2) gives two charges. A single tap starts nothing.
        nitro.Reset(2);
        nitro.Step(.1f, true, true, false, true, false, true);
        Assert.Equal(0f, nitro.Remaining);
        nitro.Step(.1f, false, true, false, true, false, true);
        // A second tap 0.2 s after the first starts a boost and spends one charge.
        nitro.Step(.1f, true, true, false, true, false, true);
        Assert.True(nitro.Started && nitro.Remaining > 0);
        Assert.Equal(1, nitro.Charges);
        // With the third flag set, the boost ends at once.
        nitro.Step(.1f, false, true, true, true, false, true);
        Assert.Equal(0f, nitro.Remaining);
        // Taps further apart than 0.3 s start nothing.
        nitro.Step(.1f, true, true, false, true, false, true);
        for (int i = 0; i < 4; i++) nitro.Step(.1f, false, true, false, true, false, true);
        nitro.Step(.1f, true, true, false, true, false, true);
        Assert.Equal(0f, nitro.Remaining);

        // Off road, a speed of 50 drops to 46 in 0.1 s, while 20 is left unchanged.
        Assert.Equal(46f, RashOffRoad.Step(50, .1f));
        Assert.Equal(20f, RashOffRoad.Step(20, .1f));
    }
}
