namespace DrataFen.Hotkey
{
    /// <summary>
    /// The actions a global hotkey can be set for. The value + 1 is the id the hotkey is
    /// registered with.
    /// </summary>
    public enum HotkeyType
    {
        Fullscreen,
        FullscreenRecording,
        RegionRecording,
        ActiveScreenRecording,
        Region,
        SelectWindow,
        ActiveWindow,
        ActiveScreen,
        Recording,
        Show,
        RecordingHotKeyType,
        StopRecordingHotKeyType,
        PauseRecordingHotKeyType,
        ShowHideHotKeyType
    }
}
