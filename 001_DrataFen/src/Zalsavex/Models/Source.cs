namespace Zalsavex.CallApplication.Model
{
    /// <summary>
    /// Where a report comes from, for example "CaptureTool" or "Email".
    /// </summary>
    public class Source
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
