/*
 * Tracks which weapons a rider owns and which one is held. Ownership lives in one array indexed by
 * weapon id. Each mutating method bumps Version when it changes state, so callers can poll for
 * changes cheaply. Restore rebuilds the whole state from saved data.
 */
using UnityEngine;

public sealed class RashInventory
{
    /// <summary>
    /// Per weapon id: 0 means not owned, -1 means unlimited, and a positive value is the uses left.
    /// Index 0 (None) is never written.
    /// </summary>
    readonly int[] uses = new int[RashCombat.WeaponCount];
    RashWeapon held;
    public int Version { get; private set; }
    public RashWeapon HeldWeapon
    {
        get { return held; }
        // Assigning None just unequips. Any other weapon is granted if it is missing, which
        // differs from Equip.
        set { if (value == RashWeapon.None) Equip(value); else Acquire(value); }
    }
    public int RemainingUses { get { return Uses(held); } }
    public int Uses(RashWeapon weapon)
    {
        return weapon > RashWeapon.None && (int)weapon < uses.Length ? uses[(int)weapon] : 0;
    }
    /// <summary>
    /// None counts as always owned, so unequipping can never fail.
    /// </summary>
    public bool Owns(RashWeapon weapon) { return weapon == RashWeapon.None || Uses(weapon) != 0; }
    public int[] Export() { return (int[])uses.Clone(); }
    public void Clear()
    {
        System.Array.Clear(uses, 0, uses.Length);
        held = RashWeapon.None;
        Version++;
    }
    public void Acquire(RashWeapon weapon, int remaining = -1)
    {
        int i = (int)weapon;
        // Out-of-range ids, None included, unequip instead of being granted.
        if (i <= 0 || i >= uses.Length) { Equip(RashWeapon.None); return; }
        // Only a weapon that is not yet owned gets a count, so picking one up again does not
        // refill it. Limited weapons default to 10 and are clamped to 1–10, so remaining 0 gives 1
        // and 15 gives 10.
        if (uses[i] == 0)
            uses[i] = RashCombat.Limited(weapon) ? Mathf.Clamp(remaining < 0 ? 10 : remaining, 1, 10) : -1;
        held = weapon;
        Version++;
    }
    public bool Equip(RashWeapon weapon)
    {
        if (!Owns(weapon)) return false;
        // Version changes only when the held weapon actually changes.
        if (held != weapon) { held = weapon; Version++; }
        return true;
    }
    public bool Cycle()
    {
        // Checks held+1 through held+7 modulo 8, which includes index 0 (None). So while armed
        // this always succeeds, falling back to None at worst. With None held and nothing owned,
        // it returns false.
        for (int k = 1; k < RashCombat.WeaponCount; k++)
        {
            RashWeapon next = (RashWeapon)(((int)held + k) % RashCombat.WeaponCount);
            if (Owns(next)) { Equip(next); return true; }
        }
        return false;
    }
    public bool Remove(RashWeapon weapon)
    {
        int i = (int)weapon;
        if (i <= 0 || i >= uses.Length || uses[i] == 0) return false;
        uses[i] = 0;
        if (held == weapon) held = RashWeapon.None;
        Version++;
        return true;
    }
    public void Restore(RashWeapon weapon, int remaining, bool tracked, int[] saved = null,
                        bool inventoryTracked = false)
    {
        Clear();
        // A saved array is used only when tracking is on and its length matches. The held weapon
        // is kept only if that array owns it.
        if (inventoryTracked && saved != null && saved.Length == uses.Length)
        {
            System.Array.Copy(saved, uses, uses.Length);
            held = Owns(weapon) ? weapon : RashWeapon.None;
            return;
        }
        // Without tracking, the saved count is ignored and the weapon gets the default 10 uses.
        if (weapon != RashWeapon.None) Acquire(weapon, tracked ? remaining : -1);
    }
    public bool Use(RashWeapon weapon)
    {
        // Owns keeps the index below in range, since a nonzero count implies a valid id.
        if (!Owns(weapon) || !RashCombat.Limited(weapon)) return false;
        // Returns true only when this use emptied the weapon. The weapon is then removed and
        // unequipped if held.
        if (--uses[(int)weapon] <= 0) { uses[(int)weapon] = 0; if (held == weapon) held = RashWeapon.None; Version++; return true; }
        Version++;
        return false;
    }
}
