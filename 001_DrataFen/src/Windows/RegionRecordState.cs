namespace DrataFen.Windows
{
    /// <summary>
    /// States of a RegionRecordWindow. The window steps with State++ from Ready to Intermediate (the
    /// drag of the second corner) and from Intermediate to Selected, so these three keep this order.
    /// The last states tell the opener what to do with the recording once the window has closed.
    /// </summary>
    public enum RegionRecordState
    {
        Ready,
        Intermediate,
        Selected,
        Selecting,
        Recording,
        Paused,
        Recorded,
        Save,
        SaveAs,
        Copied,
        Share,
        TeamsShare,
        CreateNewZalsavexMelding,
        AddToExistingZalsavexMelding
    }
}
