using System;
using UnityEngine;

/// <summary>
/// Money, the owned bike and its upgrades, the bike's performance, and race settlement. A garage
/// built with persistent true keeps its own copy in PlayerPrefs and writes it on every purchase,
/// payout and Store; one built with false never touches PlayerPrefs.
/// </summary>
public sealed class RashGarage
{
    const string Key = "RASH_GARAGE_V1";
    /// <summary>
    /// RashSecondChance rejects a saved cash value above this, so cash never goes higher.
    /// </summary>
    public const int MaxCash = 327670;
    /// <summary>
    /// The default values are a fresh career: $1000 and the stock bike without upgrades.
    /// </summary>
    [Serializable]
    public sealed class SaveData
    {
        public int cash = 1000, bike, upgrades;
        /// <summary>
        /// The ID of the last race settled, so a race is never paid twice.
        /// </summary>
        public string settledRace = "";
    }
    public sealed class Receipt
    {
        public string Label { get; }
        public int Delta { get; }
        public int Cash { get; }
        public Receipt(string label, int delta, int cash) { Label = label; Delta = delta; Cash = cash; }
    }
    /// <summary>
    /// What the owned bike and its upgrades do on the road. Every value is a multiplier around 1
    /// except MaxSpeed, Acceleration and Nitro.
    /// </summary>
    public sealed class Performance
    {
        public float MaxSpeed { get; }
        public float Steering { get; }
        public float Slip { get; }
        public float Response { get; }
        public float Centering { get; }
        public int Nitro { get; }
        readonly float launch;
        public Performance(RashBikeCatalog.Bike bike, int upgrades)
        {
            bool engine = (upgrades & 1) != 0, suspension = (upgrades & 2) != 0, tires = (upgrades & 4) != 0;
            MaxSpeed = bike.topSpeed * (engine ? 1.06f : 1f);
            launch = bike.acceleration * (engine ? 1.15f : 1f);
            Steering = bike.steering * (tires ? 1.1f : 1f);
            Slip = bike.slip * (tires ? .85f : 1f);
            Response = suspension ? 1.25f : 1f;
            Centering = suspension ? 1.25f : 1f;
            Nitro = bike.nitro;
        }
        /// <summary>
        /// The pull fades with speed: full from a standstill, 45% of it at top speed.
        /// </summary>
        public float Acceleration(float speed) => launch * (1f - .55f * Mathf.Clamp01(speed / MaxSpeed));
    }
    // Prize by finishing place 1..10 at level 1; it is multiplied by the level. Places 11 to 16
    // win nothing.
    static readonly int[] Prizes = { 1500, 1100, 800, 600, 450, 350, 250, 180, 120, 80 };

    readonly bool persistent;
    readonly SaveData data;
    Performance stats;

    public RashGarage(bool persistent) : this(persistent, null) { }
    /// <summary>
    /// Null data means the garage's own stored state for a persistent garage, or a fresh career
    /// otherwise. Given data is copied, so the caller's object is never changed.
    /// </summary>
    public RashGarage(bool persistent, SaveData data)
    {
        this.persistent = persistent;
        if (data == null && persistent)
        {
            try { data = JsonUtility.FromJson<SaveData>(PlayerPrefs.GetString(Key, "")); }
            catch (Exception) { data = null; }
        }
        this.data = Copy(data ?? new SaveData());
        this.data.cash = Mathf.Clamp(this.data.cash, 0, MaxCash);
        this.data.bike = Mathf.Clamp(this.data.bike, 0, RashBikeCatalog.Count - 1);
        this.data.upgrades &= 15;
        if (this.data.settledRace == null) this.data.settledRace = "";
    }
    static SaveData Copy(SaveData source) => JsonUtility.FromJson<SaveData>(JsonUtility.ToJson(source));

    public int Cash => data.cash;
    public int OwnedBike => data.bike;
    /// <summary>
    /// Bit i set means upgrade i (engine, suspension, tires, armor) is installed.
    /// </summary>
    public int Upgrades => data.upgrades;
    /// <summary>
    /// Half the price of the owned bike, credited when another bike is bought.
    /// </summary>
    public int TradeIn => RashBikeCatalog.Get(data.bike).price / 2;
    /// <summary>
    /// Changes whenever anything the shop screen shows changes.
    /// </summary>
    public int Version { get; private set; }
    /// <summary>
    /// A session setting, never stored: with it nothing is charged.
    /// </summary>
    public bool UnlimitedMoney
    {
        get { return unlimitedMoney; }
        set { if (unlimitedMoney != value) { unlimitedMoney = value; Version++; } }
    }
    bool unlimitedMoney;
    public Receipt LastReceipt { get; private set; }
    public Performance Stats => stats ?? (stats = new Performance(RashBikeCatalog.Get(data.bike), data.upgrades));
    /// <summary>
    /// Armor takes 30% off the bike damage of every crash.
    /// </summary>
    public float CrashDamageScale => (data.upgrades & 8) != 0 ? .7f : 1f;

    public SaveData Export() => Copy(data);
    public void Store()
    {
        if (!persistent) return;
        PlayerPrefs.SetString(Key, JsonUtility.ToJson(data));
        PlayerPrefs.Save();
    }
    void Changed() { stats = null; Version++; Store(); }
    void SetCash(int value) => data.cash = Mathf.Clamp(value, 0, MaxCash);

    public void Credit(int amount, string label)
    {
        SetCash(data.cash + amount);
        LastReceipt = new Receipt(label, amount, data.cash);
        Changed();
    }
    /// <summary>
    /// The cost of a game over: a fine when busted, repairs for a wreck, both growing with the
    /// level. A race without a game-over reason costs nothing.
    /// </summary>
    public int Penalty(int level, string gameOverReason)
    {
        if (string.IsNullOrEmpty(gameOverReason)) return 0;
        level = Mathf.Clamp(level, 1, 5);
        return gameOverReason == "BUSTED" ? 600 + 400 * level : 300 + 200 * level + RashBikeCatalog.Get(data.bike).price / 20;
    }
    /// <summary>
    /// Pays the prize for a finish, or charges the game-over cost, at most all the cash there is.
    /// Each race ID is settled once; a repeat is ignored.
    /// </summary>
    public void Settle(string raceId, int place, int level, bool finished, string gameOverReason)
    {
        if (!string.IsNullOrEmpty(raceId) && raceId == data.settledRace) return;
        data.settledRace = raceId ?? "";
        int delta;
        string label;
        if (finished)
        {
            delta = place >= 1 && place <= Prizes.Length ? Prizes[place - 1] * Mathf.Clamp(level, 1, 5) : 0;
            label = delta > 0 ? "PRIZE" : "NO PRIZE";
        }
        else
        {
            delta = unlimitedMoney ? 0 : -Mathf.Min(data.cash, Penalty(level, gameOverReason));
            label = gameOverReason == "BUSTED" ? "FINE" : "REPAIRS";
        }
        SetCash(data.cash + delta);
        LastReceipt = new Receipt(label, delta, data.cash);
        Changed();
    }
    /// <summary>
    /// Buys another bike: the price less the trade-in of the owned one. The new bike comes without
    /// upgrades. False when it is already owned or the cash does not cover it.
    /// </summary>
    public bool BuyBike(int index)
    {
        if (index < 0 || index >= RashBikeCatalog.Count || index == data.bike) return false;
        int after = data.cash - RashBikeCatalog.Get(index).price + TradeIn;
        if (!unlimitedMoney)
        {
            if (after < 0) return false;
            SetCash(after);
        }
        data.bike = index;
        data.upgrades = 0;
        Changed();
        return true;
    }
    /// <summary>
    /// False when the upgrade is already installed or the cash does not cover it.
    /// </summary>
    public bool BuyUpgrade(int upgrade)
    {
        if (upgrade < 0 || upgrade > 3 || (data.upgrades & 1 << upgrade) != 0) return false;
        int price = RashBikeCatalog.UpgradePrice(data.bike, upgrade);
        if (!unlimitedMoney)
        {
            if (data.cash < price) return false;
            SetCash(data.cash - price);
        }
        data.upgrades |= 1 << upgrade;
        Changed();
        return true;
    }
}
