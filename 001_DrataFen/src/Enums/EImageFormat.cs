namespace DrataFen.Enums
{
    /// <summary>
    /// Format still images are saved in. Stored as hex in the settings.
    /// </summary>
    public enum EImageFormat
    {
        PNG
    }
}
