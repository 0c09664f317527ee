namespace DrataFen.Enums
{
    /// <summary>
    /// File type a recording is saved as. The value is the index in the format combo box and is
    /// stored as hex in the settings, so the order stays as it is.
    /// </summary>
    public enum OutputType
    {
        MP4,
        Gif
    }
}
