namespace ZALSAVEX.CallApplication.OutlookAddin.Models
{
    /// <summary>
    /// A user of the web service, as listed for the reporter and assignee pickers.
    /// </summary>
    public class UserLookupModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
