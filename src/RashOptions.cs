using UnityEngine;

/// <summary>
/// The game options menu. Input changes the menu state and the profile directly, and returns an
/// action for the driver: "save", "load", "newgame", "profile", "sound", "money", "enterLevel",
/// "level", "exit" or "controller"; null when the driver has nothing to do.
/// </summary>
public sealed class RashOptions
{
    public enum View { Root, Name, Sound, RiderColor, BikeColor, Stats, Cheats, Level, Weapon, NewGame, Load }
    /// <summary>
    /// Entry 8 is drawn from the profile's vibration setting, so its label here is not shown.
    /// </summary>
    public static readonly string[] Items =
    {
        "SET NAME", "SET SOUND", "SET PLAYER COLOR", "SET BIKE COLOR", "LIFETIME STATS", "SAVE GAME",
        "LOAD GAME", "NEW GAME", "VIBRATION", "CONTROLS", "DEBUG CHEATS", "EXIT",
    };
    /// <summary>
    /// Index 0 is the art's own look; the others match RashRiderAppearance.ForPlayer.
    /// </summary>
    public static readonly string[] Colors = { "STANDARD", "RED", "BLUE", "YELLOW", "WHITE", "BLACK", "PURPLE" };
    /// <summary>
    /// One line per shop upgrade, in RashShop.UpgradeNames order.
    /// </summary>
    public static readonly string[] UpgradeDescriptions =
    {
        "MORE TOP SPEED AND PICKUP", "QUICKER LEAN AND RETURN", "MORE GRIP IN THE CORNERS", "LESS DAMAGE IN CRASHES",
    };
    /// <summary>
    /// The characters the name editor cycles through, all drawable by the menu and HUD fonts.
    /// </summary>
    const string NameChars = " ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789.-";
    public View Page { get; private set; }
    public int Cursor { get; private set; }
    public int Character { get; private set; }
    public string Draft { get; private set; } = "";
    public int CheatCursor { get; private set; }
    /// <summary>
    /// The YES/NO choice of both the load and the new game page. It starts on NO.
    /// </summary>
    public bool LoadYes { get; private set; }
    public string Message { get; set; } = "";
    /// <summary>
    /// A session setting, never saved.
    /// </summary>
    public bool UnlimitedMoney { get; set; }
    /// <summary>
    /// The music cannot be switched off: each attempt turns it down a quarter, and after the
    /// quietest step it comes back at full volume.
    /// </summary>
    public int MusicAttempts { get; private set; }
    public float MusicMultiplier => 1f - .25f * (MusicAttempts % 4);
    public int Country { get; set; }
    public int Level { get; set; } = 1;

    public void Open()
    {
        Page = View.Root; Cursor = 0; CheatCursor = 0; LoadYes = false; Message = "";
    }
    public string Input(RashPlayerProfile player, RashInventory inventory, int horizontal, int vertical, bool select, bool back)
    {
        // The driver writes Message after Input returns, so it is only cleared by the next input.
        if (horizontal != 0 || vertical != 0 || select || back) Message = "";
        switch (Page)
        {
            case View.Root: return RootInput(player, vertical, select, back);
            case View.Name: return NameInput(player, horizontal, vertical, select, back);
            case View.Sound:
                if (back) { Page = View.Root; return null; }
                if (select || horizontal != 0) { MusicAttempts++; return "sound"; }
                return null;
            case View.RiderColor:
            case View.BikeColor:
                if (select || back) { Page = View.Root; return null; }
                int step = vertical != 0 ? vertical : horizontal;
                if (step == 0) return null;
                if (Page == View.RiderColor) player.riderColor = (player.riderColor + step + Colors.Length) % Colors.Length;
                else player.bikeColor = (player.bikeColor + step + Colors.Length) % Colors.Length;
                return "profile";
            case View.Stats:
                if (select || back) Page = View.Root;
                return null;
            case View.Cheats: return CheatInput(vertical, select, back);
            case View.Level: return LevelInput(horizontal, vertical, select, back);
            case View.Weapon:
                if (select || back) { Page = View.Cheats; return null; }
                int turn = horizontal != 0 ? horizontal : vertical;
                // The setter grants the weapon; None just empties the hands.
                if (turn != 0) inventory.HeldWeapon = (RashWeapon)(((int)inventory.HeldWeapon + turn + RashCombat.WeaponCount) % RashCombat.WeaponCount);
                return null;
            default:
                if (horizontal != 0 || vertical != 0) LoadYes = !LoadYes;
                if (back || select && !LoadYes) { Page = View.Root; return null; }
                if (!select) return null;
                View confirmed = Page;
                Page = View.Root; LoadYes = false;
                return confirmed == View.NewGame ? "newgame" : "load";
        }
    }
    string RootInput(RashPlayerProfile player, int vertical, bool select, bool back)
    {
        if (back) return "exit";
        if (vertical != 0) Cursor = (Cursor + vertical + Items.Length) % Items.Length;
        if (!select) return null;
        switch (Cursor)
        {
            case 0:
                Page = View.Name; Character = 0;
                Draft = RashPlayerProfile.CleanName(player.name).PadRight(10);
                return null;
            case 1: Page = View.Sound; return null;
            case 2: Page = View.RiderColor; return null;
            case 3: Page = View.BikeColor; return null;
            case 4: Page = View.Stats; return null;
            case 5: return "save";
            case 6: Page = View.Load; LoadYes = false; return null;
            case 7: Page = View.NewGame; LoadYes = false; return null;
            case 8: player.vibrationDisabled = !player.vibrationDisabled; return "profile";
            case 9: return "controller";
            case 10: Page = View.Cheats; CheatCursor = 0; return null;
            default: return "exit";
        }
    }
    string NameInput(RashPlayerProfile player, int horizontal, int vertical, bool select, bool back)
    {
        if (back) { Page = View.Root; return null; }
        if (select)
        {
            player.name = RashPlayerProfile.CleanName(Draft);
            Page = View.Root;
            return "profile";
        }
        Character = Mathf.Clamp(Character + horizontal, 0, 9);
        if (vertical != 0)
        {
            // Up (-1) steps forward through the characters, down steps back.
            char[] text = Draft.PadRight(10).ToCharArray();
            int at = Mathf.Max(0, NameChars.IndexOf(text[Character]));
            text[Character] = NameChars[(at - vertical + NameChars.Length) % NameChars.Length];
            Draft = new string(text);
        }
        return null;
    }
    string CheatInput(int vertical, bool select, bool back)
    {
        if (back) { Page = View.Root; return null; }
        if (vertical != 0) CheatCursor = (CheatCursor + vertical + 4) % 4;
        if (!select) return null;
        switch (CheatCursor)
        {
            case 0: UnlimitedMoney = !UnlimitedMoney; return "money";
            case 1: Page = View.Level; return "enterLevel";
            case 2: Page = View.Weapon; return null;
            default: Page = View.Root; return null;
        }
    }
    /// <summary>
    /// Keeps Country on the chosen level's route, so "level" can apply both without a check.
    /// </summary>
    string LevelInput(int horizontal, int vertical, bool select, bool back)
    {
        if (back) { Page = View.Cheats; return null; }
        if (vertical != 0) Level = Mathf.Clamp(Level - vertical, 1, 5);
        if (horizontal != 0) Country = RashCampaignProgress.Next(Country, Level, horizontal);
        else if (!RashCampaignProgress.Available(Country, Level)) Country = RashCampaignProgress.Next(Country, Level, 1);
        if (!select) return null;
        Page = View.Cheats;
        return "level";
    }
}
