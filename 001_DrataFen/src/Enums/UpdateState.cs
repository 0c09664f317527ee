namespace DrataFen.Enums
{
    /// <summary>
    /// Outcome of an update check.
    /// </summary>
    public enum UpdateState
    {
        UpdateAvailable,
        NoUpdateAvailable,
        NoInternetAvailable
    }
}
