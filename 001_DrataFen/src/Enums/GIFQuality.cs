namespace DrataFen.Enums
{
    /// <summary>
    /// Encoding quality of GIF output. Stored as hex in the settings.
    /// </summary>
    public enum GIFQuality
    {
        Default
    }
}
