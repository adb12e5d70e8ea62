/*
 * xUnit tests that pin fixed rules of several game classes by calling them directly and checking
 * exact results: combat damage, weapon inventory, the exit prompt, restoring second-chance state,
 * importing legacy preferences, and controller light cues. Parallel test runs are turned off so
 * that tests run one at a time; the import test reads and writes the global PlayerPrefs store.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Rules of combat, inventory, exit prompt, second chance, legacy import and controller lights.</summary>
public class RuleTests
{
    [Fact]
    public void CombatDamageTable()
    {
        // Exact float values are pinned here, so any change to the damage table must update these
        // numbers.
        Assert.Equal(40.625f, RashCombat.NativeWeaponDamage(1));
        Assert.Equal(31.25f, RashCombat.Damage(RashWeapon.None));
        Assert.Equal(0f, RashCombat.Damage(RashWeapon.Mace));
        Assert.Equal(0f, RashCombat.Damage(RashWeapon.OilCan));
        // The strike type changes the result: a kick with a crowbar gives a flat 44, a backhand
        // gives the club's damage, and a punch gives the crowbar's own damage.
        Assert.Equal(44f, RashCombat.StrikeDamage(RashStrike.Kick, RashWeapon.Crowbar));
        Assert.Equal(RashCombat.Damage(RashWeapon.Club), RashCombat.StrikeDamage(RashStrike.Backhand, RashWeapon.Crowbar));
        Assert.Equal(RashCombat.Damage(RashWeapon.Crowbar), RashCombat.StrikeDamage(RashStrike.Punch, RashWeapon.Crowbar));
        Assert.True(RashCombat.Stuns(RashWeapon.CattleProd) && !RashCombat.Stuns(RashWeapon.Club));
    }

    [Fact]
    public void InventoryUsesCyclingAndRestore()
    {
        var inventory = new RashInventory();
        inventory.Acquire(RashWeapon.OilCan, 2);
        inventory.Acquire(RashWeapon.Chain);
        // Acquiring without a count reports -1 uses, while the oil can was given 2.
        Assert.Equal(-1, inventory.Uses(RashWeapon.Chain));
        // Starting from this inventory, the first cycle lands on the oil can and the second on no
        // weapon.
        Assert.True(inventory.Cycle());
        Assert.Equal(RashWeapon.OilCan, inventory.HeldWeapon);
        Assert.True(inventory.Cycle());
        Assert.Equal(RashWeapon.None, inventory.HeldWeapon);
        inventory.Equip(RashWeapon.OilCan);
        // With 2 uses, the first Use returns false and the second returns true, because that use
        // empties the weapon; it is then unheld and no longer owned.
        Assert.False(inventory.Use(RashWeapon.OilCan));
        Assert.True(inventory.Use(RashWeapon.OilCan));
        Assert.Equal(RashWeapon.None, inventory.HeldWeapon);
        Assert.False(inventory.Owns(RashWeapon.OilCan));
        Assert.False(inventory.Use(RashWeapon.Chain));

        var saved = inventory.Export();
        var restored = new RashInventory();
        // Restoring the exported array reproduces it exactly, and the first argument becomes the
        // held weapon.
        restored.Restore(RashWeapon.Chain, 0, false, saved, true);
        Assert.Equal(saved, restored.Export());
        Assert.Equal(RashWeapon.Chain, restored.HeldWeapon);
        // A count of 30 passed in for the mace reads back as 10 uses.
        restored.Restore(RashWeapon.Mace, 30, true, new int[3], true);
        Assert.Equal(10, restored.Uses(RashWeapon.Mace));
    }

    [Fact]
    public void ExitPromptTogglesAndConfirms()
    {
        var prompt = new RashExitPrompt();
        // Input to a prompt that is not open returns false.
        Assert.False(prompt.Input(1, true, false));
        prompt.Open();
        Assert.False(prompt.Input(0, true, false));
        Assert.False(prompt.Visible);
        prompt.Open();
        // Input of -1 moves the selection to Yes without confirming, and the later input of (0,
        // false, true) hides the prompt without returning true.
        Assert.False(prompt.Input(-1, false, false));
        Assert.True(prompt.Yes);
        Assert.False(prompt.Input(0, false, true));
        Assert.False(prompt.Visible);
        prompt.Open();
        // After reopening, input of (1, true, false) returns true.
        Assert.True(prompt.Input(1, true, false));
    }

    [Fact]
    public void SecondChanceStateIsValidatedOnRestore()
    {
        var chance = new RashSecondChance();
        chance.Restore(new RashSecondChance.Data { job = RashSecondChance.Job.Repo, phase = RashSecondChance.Phase.Racing, country = 2, level = 3, target = 5, secured = true, securedTime = 4 });
        // Restoring a racing phase comes back as Ready with secured cleared.
        Assert.Equal(RashSecondChance.Phase.Ready, chance.State.phase);
        Assert.False(chance.State.secured);
        chance.Restore(new RashSecondChance.Data { job = RashSecondChance.Job.Snitch, phase = RashSecondChance.Phase.Offer, country = 7 });
        // This record fails validation, so nothing is kept, while a default record passes.
        Assert.False(chance.Exists);
        Assert.True(RashSecondChance.Valid(new RashSecondChance.Data()));
    }

    [Fact]
    public void LegacyImportTakesRashKeysOnce()
    {
        Game.Boot();
        PlayerPrefs.SetString("RASH_KEPT", "mine");
        var source = new List<KeyValuePair<string, object>>
        {
            new KeyValuePair<string, object>("RASH_NAME_h12345", "RIDER\0"),
            new KeyValuePair<string, object>("RASH_LEVEL", 3),
            new KeyValuePair<string, object>("RASH_KEPT", "theirs"),
            new KeyValuePair<string, object>("OTHER_KEY", 1),
        };
        // Two keys are taken: the suffixed name key lands under RASH_NAME with its trailing NUL
        // removed, and RASH_LEVEL is copied. The existing RASH_KEPT is not overwritten, and the
        // non-RASH key is skipped.
        Assert.Equal(2, RashLegacyPreferences.Import(source, "RASH_TEST_MARKER"));
        Assert.Equal("RIDER", PlayerPrefs.GetString("RASH_NAME", ""));
        Assert.Equal(3, PlayerPrefs.GetInt("RASH_LEVEL", 0));
        Assert.Equal("mine", PlayerPrefs.GetString("RASH_KEPT", ""));
        Assert.False(PlayerPrefs.HasKey("OTHER_KEY"));
        // The marker key makes a second import take nothing.
        Assert.Equal(0, RashLegacyPreferences.Import(source, "RASH_TEST_MARKER"));
    }

    [Fact]
    public void ControllerLightCuesInPriority()
    {
        var lights = new RashControllerLights();
        lights.Step(.1f, true, 25, true, true, true, 1);
        // With every flag set, Crash wins first; after a further 0.4 s it gives way to Stun.
        Assert.Equal(RashControllerLights.Cue.Crash, lights.CurrentCue);
        Assert.Equal(Color.red, lights.CurrentColor);
        lights.Step(.4f, true, 25, true, true, true, 1);
        Assert.Equal(RashControllerLights.Cue.Stun, lights.CurrentCue);
        lights.Step(.1f, true, 25, true, false, true, 1);
        // Clearing the flags one at a time steps the cue down from Stun to Nitro to Police.
        Assert.Equal(RashControllerLights.Cue.Nitro, lights.CurrentCue);
        lights.Step(.1f, true, 25, true, false, false, 1);
        Assert.Equal(RashControllerLights.Cue.Police, lights.CurrentCue);
        lights.Step(.1f, true, 25, false, false, false, 1);
        Assert.Equal(Color.Lerp(Color.red, Color.yellow, .5f), lights.CurrentColor);
        lights.Step(.1f, true, 25, false, false, false, 0);
        lights.Step(.1f, false, 25, true, true, true, 3);
        // When the second argument is false, the color is Neutral whatever the other flags are.
        Assert.Equal(RashControllerLights.Neutral, lights.CurrentColor);
        lights.Step(.1f, true, 25, false, false, false, 3);
        Assert.Equal(RashControllerLights.Cue.Stamina, lights.CurrentCue);
    }
}
