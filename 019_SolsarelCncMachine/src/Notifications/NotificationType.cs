namespace Solsarel.Cnc.Machine.Notifications
{
    /// <summary>
    /// None stands for no notification kind.
    /// </summary>
    public enum NotificationType
    {
        None,
        Error,
        Text,
        Display,
        Warning,

        // Another spelling callers use.
        Worning = Warning
    }
}
