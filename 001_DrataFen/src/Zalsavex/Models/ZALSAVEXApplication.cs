namespace Zalsavex.CallApplication.Model
{
    /// <summary>
    /// An application a report is filed against, as the web service lists it.
    /// </summary>
    public class ZALSAVEXApplication
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
