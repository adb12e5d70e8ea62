/*
 * Holds fixed combat tables: rider names with matching starting weapons, weapon labels, swing
 * times and damage. Damage and StrikeDamage map a weapon to a numeric id for NativeWeaponDamage.
 * That method does integer fixed-point arithmetic and turns the result into a percentage of
 * NativeMaxStamina.
 */
using UnityEngine;

public static class RashCombat
{
    public static readonly string[] Names = { "NATASHA","BELLADONNA","IKIRA","SERGIO","SCAB BOY","BIFF","PEARL","SVEN","JORG","RHONDA","AXLE","ODIE","LUCKY LUC","SLIM" };
    /// <summary>
    /// Parallel to Names: each index gives that rider's starting weapon, and both arrays hold 14
    /// entries.
    /// </summary>
    public static readonly RashWeapon[] Loadouts =
    {
        RashWeapon.None, RashWeapon.Club, RashWeapon.None, RashWeapon.Club,
        RashWeapon.Club, RashWeapon.None, RashWeapon.Chain, RashWeapon.Crowbar,
        RashWeapon.Chain, RashWeapon.None, RashWeapon.Chain, RashWeapon.Crowbar,
        RashWeapon.OilCan, RashWeapon.Club
    };
    public const float StealWindow = .12f;
    public const float WeaponImpactTime = 100f / 240f;
    /// <summary>
    /// Sizes the inventory arrays and sets the wraparound in RashInventory.Cycle.
    /// </summary>
    public const int WeaponCount = 8;
    /// <summary>
    /// strengthQ8 is a Q8 fixed-point value, where 256 means 1.0. Club at the default strength: cx
    /// = (-40*2048)&gt;&gt;8 = -320, then raw = (-320*208)&gt;&gt;8 = -260, which gives
    /// 260*400/2560 = 40.625 percent. Id 6 yields 0, and unknown ids use the default row, which
    /// gives 31.25.
    /// </summary>
    public static float NativeWeaponDamage(int weaponId, int strengthQ8 = DefaultStrengthQ8)
    {
        int ax, bx;
        switch (weaponId)
        {
            case 1: ax = 40; bx = 208; break; // club
            case 2: ax = 48; bx = 176; break; // chain
            case 3: ax = 40; bx = 256; break; // crowbar
            case 4: ax = 40; bx = 0; break;   // mace
            case 5: ax = 48; bx = 256; break; // nunchucks
            case 6: ax = 0; bx = 0; break;
            case 7: ax = 48; bx = 128; break; // cattle prod
            default: ax = 25; bx = 256; break;
        }
        // Shift binds looser than multiply, so the product is shifted. Right-shifting a negative
        // int floors, which rounds the magnitude up.
        int cx = -ax * strengthQ8 >> 8;
        int raw = cx * bx >> 8;
        // Negating raw makes the result positive. Scaling by 4 before dividing by max stamina
        // gives a percentage.
        return -raw * 4 * 100f / NativeMaxStamina;
    }

    /// <summary>
    /// These four names are drawn from Names, so they must match its spelling exactly.
    /// </summary>
    public static bool FemaleVoice(string name)
    {
        return name == "NATASHA" || name == "BELLADONNA" || name == "PEARL" || name == "RHONDA";
    }
    /// <summary>
    /// Limited weapons get a finite use count in RashInventory. The rest are stored as unlimited
    /// (-1).
    /// </summary>
    public static bool Limited(RashWeapon weapon)
    {
        return weapon == RashWeapon.Mace ||
               weapon == RashWeapon.CattleProd ||
               weapon == RashWeapon.OilCan;
    }
    public static bool Stuns(RashWeapon weapon)
    {
        return weapon == RashWeapon.Mace || weapon == RashWeapon.CattleProd;
    }
    public static float WeaponSwingDuration(RashWeapon weapon)
    {
        switch (weapon)
        {
            case RashWeapon.Nunchuks:
            case RashWeapon.Mace:
                return 0.8333333f;
            case RashWeapon.Chain:
                return 0.76666665f;
            case RashWeapon.OilCan:
                return 0.75f;
            default:
                return 1.1166667f;
        }
    }
    public static string WeaponName(RashWeapon weapon)
    {
        switch (weapon)
        {
            case RashWeapon.Club: return "BILLY CLUB";
            case RashWeapon.Chain: return "CHAIN";
            case RashWeapon.Crowbar: return "CROWBAR";
            case RashWeapon.CattleProd: return "CATTLE PROD";
            case RashWeapon.OilCan: return "OIL CAN";
            case RashWeapon.Nunchuks: return "NUNCHUCKS";
            case RashWeapon.Mace: return "MACE";
            default: return "NO WEAPON";
        }
    }
    /// <summary>
    /// A kick always does a flat 44. A backhand always uses club damage, whatever weapon is held.
    /// </summary>
    public static float StrikeDamage(RashStrike strike, RashWeapon weapon)
    {
        if (strike == RashStrike.Kick) return 44f;
        return Damage(strike == RashStrike.Backhand ? RashWeapon.Club : weapon);
    }
    public static float Damage(RashWeapon weapon)
    {
        switch (weapon)
        {
            case RashWeapon.Club: return NativeWeaponDamage(1, DefaultStrengthQ8);
            case RashWeapon.Chain: return NativeWeaponDamage(2, DefaultStrengthQ8);
            case RashWeapon.Crowbar: return NativeWeaponDamage(3, DefaultStrengthQ8);
            case RashWeapon.CattleProd: return NativeWeaponDamage(7, DefaultStrengthQ8);
            case RashWeapon.OilCan: return 0f;
            case RashWeapon.Mace: return NativeWeaponDamage(4, DefaultStrengthQ8);
            case RashWeapon.Nunchuks: return NativeWeaponDamage(5, DefaultStrengthQ8);
            // None and any unlisted weapon fall to id 0, which hits NativeWeaponDamage's default
            // row.
            default: return NativeWeaponDamage(0, DefaultStrengthQ8);
        }
    }

    public const int NativeMaxStamina = 2560;
    public const int DefaultStrengthQ8 = 2048;
    public const float StaminaRecoveryPerSecond = 2.34375f;
}
