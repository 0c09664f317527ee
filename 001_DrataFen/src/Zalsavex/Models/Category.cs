namespace Zalsavex.CallApplication.Model
{
    /// <summary>
    /// A report category; the priorities depend on it.
    /// </summary>
    public class Category
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
