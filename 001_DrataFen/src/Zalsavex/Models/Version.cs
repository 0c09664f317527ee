namespace Zalsavex.CallApplication.Model
{
    /// <summary>
    /// A released version of an application, optionally per environment.
    /// </summary>
    public class Version
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
