namespace DrataFen.Enums
{
    /// <summary>
    /// Format still images are saved in; the lower-case name is the file extension. Stored as hex
    /// in the settings.
    /// </summary>
    public enum EImageFormat
    {
        PNG,
        JPEG,
        GIF,
        BMP,
        TIFF
    }
}
