/// <summary>
/// Yes/no confirmation starting on No, where any direction flips the choice; select closes it and
/// returns the choice, and back closes it returning false.
/// </summary>
public sealed class RashExitPrompt
{
    public bool Visible { get; private set; }
    public bool Yes { get; private set; }
    public void Open() { Visible = true; Yes = false; }
    public void Close() { Visible = Yes = false; }
    public bool Input(int direction, bool select, bool back)
    {
        if (!Visible) return false;
        if (back) { Close(); return false; }
        if (direction != 0) Yes = !Yes;
        if (!select) return false;
        bool result = Yes; Close(); return result;
    }
}
