namespace Zalsavex.CallApplication.Model
{
    /// <summary>
    /// An environment of an application (for example test or production).
    /// </summary>
    public class Environment
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
