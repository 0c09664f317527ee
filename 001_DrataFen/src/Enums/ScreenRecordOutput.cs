namespace DrataFen.Enums
{
    /// <summary>
    /// What a screen recorder records with.
    /// </summary>
    public enum ScreenRecordOutput
    {
        FFmpeg
    }
}
