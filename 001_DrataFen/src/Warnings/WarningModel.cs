namespace DrataFen.Warnings
{
    /// <summary>
    /// A notification for the main window: what went wrong and the text of the action that
    /// puts it right.
    /// </summary>
    public class WarningModel
    {
        public WarningType Type { get; }
        public string Message { get; }
        public string ActionText { get; }

        public WarningModel(WarningType type, string message, string actionText)
        {
            Type = type;
            Message = message;
            ActionText = actionText;
        }
    }
}
