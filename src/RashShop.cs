/// <summary>
/// The bike shop: a home page (three bike classes, upgrades, exit), a bikes page per class, an
/// upgrades page and a yes/no confirmation. Buying goes through the garage.
/// </summary>
public sealed class RashShop
{
    /// <summary>
    /// Page numbers as RashMenuGraphics compares them.
    /// </summary>
    const int HomePage = 0, BikesPage = 1, UpgradesPage = 2;
    public static readonly string[] UpgradeNames = { "ENGINE", "SUSPENSION", "TIRES", "ARMOR" };
    public int Page { get; private set; }
    /// <summary>
    /// The bike class shown on the bikes page: 0 rat, 1 sport, 2 super.
    /// </summary>
    public int Category { get; private set; }
    public int Cursor { get; private set; }
    /// <summary>
    /// The last home entry (0 to 3) hovered or chosen, previewed while the cursor is on EXIT.
    /// </summary>
    public int HomeSelection { get; private set; }
    public bool Confirm { get; private set; }
    /// <summary>
    /// The confirmation starts on YES, as its prompt says Select buys; an arrow toggles NO.
    /// </summary>
    public bool Yes { get; private set; }
    public string Message { get; private set; } = "";
    public int SelectedBike { get; private set; }
    /// <summary>
    /// True only for the one Input call that completed a purchase.
    /// </summary>
    public bool Purchased { get; private set; }

    public void Open()
    {
        Page = HomePage; Cursor = 0; HomeSelection = 0; Category = 0; SelectedBike = 0;
        Confirm = Yes = Purchased = false; Message = "";
    }
    /// <summary>
    /// Grid position of a home or upgrades entry: slots 0 to 2 are the top row, 3 and 4 the
    /// bottom row. The upgrades page puts ENGINE, ARMOR and TIRES on top and SUSPENSION and EXIT
    /// below. The mapping is its own inverse, so it also turns a slot back into an entry.
    /// </summary>
    public static int GridSlot(int item, bool upgradesPage)
    {
        if (!upgradesPage || item < 0 || item > 4) return item;
        return item == 1 ? 3 : item == 3 ? 1 : item;
    }
    /// <summary>
    /// Returns true when the player leaves the shop (EXIT, or Back on the home page).
    /// </summary>
    public bool Input(RashGarage garage, int horizontal, int vertical, bool select, bool back)
    {
        Purchased = false;
        if (horizontal != 0 || vertical != 0 || select || back) Message = "";
        if (Confirm)
        {
            if (horizontal != 0 || vertical != 0) Yes = !Yes;
            if (back || select && !Yes) Confirm = false;
            else if (select) Buy(garage);
            return false;
        }
        if (Page == BikesPage)
        {
            // Two columns of three: slots 0 to 2 on the left, 3 to 5 on the right, 5 is EXIT.
            int row = Cursor % 3, column = Cursor / 3;
            if (vertical != 0) row = (row + vertical + 3) % 3;
            if (horizontal != 0) column = 1 - column;
            Cursor = column * 3 + row;
            if (Cursor < 5) SelectedBike = Category * 5 + Cursor;
            if (back || select && Cursor == 5) { Page = HomePage; Cursor = HomeSelection = Category; }
            else if (select)
            {
                if (SelectedBike == garage.OwnedBike) Message = "YOU ALREADY OWN IT";
                else { Confirm = true; Yes = true; }
            }
            return false;
        }
        bool upgrades = Page == UpgradesPage;
        int slot = GridSlot(Cursor, upgrades);
        if (horizontal != 0) slot = (slot + horizontal + 5) % 5;
        if (vertical != 0) slot = slot < 3 ? System.Math.Min(slot + 3, 4) : slot - 3;
        Cursor = GridSlot(slot, upgrades);
        if (upgrades)
        {
            if (back || select && Cursor == 4) { Page = HomePage; Cursor = HomeSelection = 3; }
            else if (select)
            {
                if ((garage.Upgrades & 1 << Cursor) != 0) Message = "ALREADY INSTALLED";
                else { Confirm = true; Yes = true; }
            }
            return false;
        }
        if (Cursor < 4) HomeSelection = Cursor;
        if (back || select && Cursor == 4) return true;
        if (select && Cursor == 3) { Page = UpgradesPage; Cursor = 0; }
        else if (select) { Page = BikesPage; Category = Cursor; Cursor = 0; SelectedBike = Category * 5; }
        return false;
    }
    void Buy(RashGarage garage)
    {
        Confirm = false;
        Purchased = Page == BikesPage ? garage.BuyBike(SelectedBike) : garage.BuyUpgrade(Cursor);
        Message = Purchased ? (Page == BikesPage ? "SOLD! ENJOY THE RIDE" : "UPGRADE INSTALLED") : "NOT ENOUGH CASH";
    }
}
