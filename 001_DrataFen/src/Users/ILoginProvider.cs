namespace DrataFen.Users
{
    /// <summary>
    /// The service a User signed in with.
    /// </summary>
    public interface ILoginProvider
    {
    }
}
