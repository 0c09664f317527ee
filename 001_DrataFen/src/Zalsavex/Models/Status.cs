namespace Zalsavex.CallApplication.Model
{
    /// <summary>
    /// A report status, for example "Aangemeld".
    /// </summary>
    public class Status
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
