namespace Solvivia.SiliconCore.TeamsIntegration.Models
{
    /// <summary>
    /// Kind of file AddFile uploads; it chooses the extension (.png, .gif, .txt).
    /// </summary>
    public enum TeamFileType
    {
        Image,
        Gif,
        PlainText
    }
}
