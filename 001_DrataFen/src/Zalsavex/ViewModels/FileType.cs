namespace DrataFen.Zalsavex.ViewModels
{
    /// <summary>
    /// Kind of capture an ImageWithFileName holds: a screenshot, a GIF recording or an MP4 recording.
    /// </summary>
    public enum FileType
    {
        Image,
        Gif,
        Mp4
    }
}
