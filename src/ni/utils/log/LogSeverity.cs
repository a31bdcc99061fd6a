namespace ni.utils.log
{
    /// <summary>How serious a log line is; NILogger sends it to the matching Unity console call.</summary>
    public enum LogSeverity
    {
        Message,
        Warning,
        Error,
        Exception
    }
}
