/// <summary>
/// The results-screen comment. The level's adviser (roster slot 0 of RashCampaignRules) speaks;
/// the text depends on the outcome and on whether the adviser holds a grudge (2 or more).
/// </summary>
public static class RashPostRaceDialogue
{
    public sealed class Comment
    {
        public string portrait, name;
        public string[] lines;
    }
    static readonly string[] Outcomes = { "qualified", "loss", "wrecked", "busted" };
    /// <summary>
    /// Per outcome, the friendly lines then the grudging ones. {0} is the country, {1} the level.
    /// Lines stay within 23 characters.
    /// </summary>
    static readonly string[][] Lines =
    {
        new[] { "NICE RIDE IN {0}.", "YOU MADE THE CUT.", "LEVEL {1} IS GETTING", "SMALLER BEHIND YOU." },
        new[] { "SO YOU QUALIFIED.", "DON'T GET COMFORTABLE.", "I REMEMBER EVERY HIT", "YOU GAVE ME." },
        new[] { "{0} WAS TOUGH.", "TOP THREE QUALIFIES.", "COME BACK FASTER", "AND HIT HARDER." },
        new[] { "HA! TOO SLOW FOR", "{0}, HUH?", "THAT'S WHAT YOU GET", "FOR CROSSING ME." },
        new[] { "YOU LEFT HALF YOUR", "BIKE ON THE ROAD", "IN {0}.", "REPAIRS AREN'T FREE." },
        new[] { "WRECKED AGAIN.", "I'D SAY SORRY,", "BUT I'M NOT.", "PAY UP, HOTSHOT." },
        new[] { "THE COPS GOT YOU", "IN {0}.", "KEEP MOVING NEXT", "TIME. FINES HURT." },
        new[] { "BUSTED! I SAW IT ALL.", "MAYBE I TIPPED THEM.", "MAYBE I DIDN'T.", "ENJOY THE FINE." },
    };
    /// <summary>
    /// Null for an unknown outcome: the screen then draws no comment.
    /// </summary>
    public static Comment Select(string country, string outcome, int level, int adviserGrudge)
    {
        int kind = System.Array.IndexOf(Outcomes, outcome);
        if (kind < 0) return null;
        string[] template = Lines[kind * 2 + (adviserGrudge >= 2 ? 1 : 0)];
        var lines = new string[template.Length];
        for (int i = 0; i < lines.Length; i++) lines[i] = string.Format(template[i], country, level);
        return new Comment { portrait = "adviser", name = RashCampaignRules.Get(level).riders[0].name, lines = lines };
    }
}
