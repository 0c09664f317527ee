namespace DrataFen.Enums
{
    /// <summary>
    /// Recording quality, lowest to highest. The value is the index in the quality combo box and is
    /// stored as hex in the settings, so the order stays as it is.
    /// </summary>
    public enum RecordingQualityOption
    {
        Low,
        Normal,
        High
    }
}
