namespace DrataFen.Hotkey
{
    /// <summary>
    /// Outcome of the last RegisterHotKey call for a conf. Unregistered also covers a conf with
    /// no key and hotkeys that were never started.
    /// </summary>
    public enum Registration
    {
        Unregistered,
        Registered,
        Error
    }
}
