namespace Zalsavex.CallApplication.Model
{
    /// <summary>
    /// An existing report (call) that captures and a log text can be added to.
    /// </summary>
    public class Call
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
