namespace Zalsavex.CallApplication.Model
{
    /// <summary>
    /// A report subcategory.
    /// </summary>
    public class Subcategory
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
