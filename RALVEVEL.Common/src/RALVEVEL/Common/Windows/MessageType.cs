namespace RALVEVEL.Common.Windows
{
    /// <summary>
    /// Kind of dialog message. A plain message shows only OK; names written in two ways share one
    /// value.
    /// </summary>
    public enum MessageType
    {
        message,
        confirmation,
        Confirmation = confirmation,
        Error,
        ERROR = Error,
        Question,
        Information,
        INFORMATION = Information,
        Warning,
        Delete,
        YESNO,
        Yes_No = YESNO
    }
}
