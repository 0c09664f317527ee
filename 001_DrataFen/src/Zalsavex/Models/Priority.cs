namespace Zalsavex.CallApplication.Model
{
    /// <summary>
    /// A report priority, listed per category.
    /// </summary>
    public class Priority
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
