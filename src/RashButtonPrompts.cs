/// <summary>
/// Declares five enumerations for control schemes, display modes, input families, strike types and
/// weapons, with members numbered from zero.
/// </summary>
public enum RashControlScheme
{
    Modern,
    Classic,
    Custom,
}

public enum RashDisplayMode
{
    Normal,
    CRTFilter,
    Interlaced,
}

public enum RashInputFamily
{
    Keyboard,
    Xbox,
    PlayStation,
    Genesis,
}

public enum RashStrike
{
    Punch,
    Kick,
    Backhand,
    Weapon,
}

public enum RashWeapon
{
    /// <summary>
    /// None is zero, so it is the default value of an unassigned RashWeapon.
    /// </summary>
    None,
    Club,
    Chain,
    Crowbar,
    CattleProd,
    OilCan,
    Nunchuks,
    Mace,
}
