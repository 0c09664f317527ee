/*
 * Holds the fields sent to create a new report; ZalsavexSender passes App.CallAddViewModel to
 * CreateCallAsync.
 */
namespace ZALSAVEX.CallApplication.OutlookAddin.Models
{
    /// <summary>
    /// Request body that creates a new report.
    /// </summary>
    public class CallAddViewModel
    {
        public int ZALSAVEXApplicationId { get; set; }
        /// <summary>
        /// The nullable ids are optional choices; the plain int ids, such as category, status and
        /// priority, are always sent and are 0 when not set.
        /// </summary>
        public int? EnvironmentId { get; set; }
        public string Title { get; set; }
        public bool IsVisibleForMembers { get; set; }
        public int CategoryId { get; set; }
        public int? SubCategoryId { get; set; }
        public int StatusId { get; set; }
        public int? AssignedToUserId { get; set; }
        public int CreatedByUserId { get; set; }
        public int SourceId { get; set; }
        public int PriorityId { get; set; }
        public string Description { get; set; }
        public int? DetectedInFullVersionId { get; set; }
        public string InternalCommentZALSAVEX { get; set; }
        public string InternalCommentZALSAVEXSolvivia { get; set; }
    }
}
