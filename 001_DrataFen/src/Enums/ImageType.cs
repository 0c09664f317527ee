namespace DrataFen.Enums
{
    /// <summary>
    /// Kind of capture a file name is made for; animated captures (recordings) go to the
    /// recordings folder.
    /// </summary>
    public enum ImageType
    {
        Animated
    }
}
