/// <summary>
/// The levels of a log entry, lowest first: an entry below MinLogMessageLevel is not written.
/// </summary>
internal enum LogLevel
{
    Debug,
    Info,
    Warn,
    Error
}

/// <summary>
/// The logger's settings, which AppLogger reads from its config file.
/// </summary>
internal sealed class LogSettings
{
    public string LogLevelMessagesName { get; set; }
    public string LogSpecialCaseFilenames { get; set; }
    public string LogFileName { get; set; }
    public string LogDirectory { get; set; }
    public int LogMaxFiles { get; set; }
    public int LogMaxKilobytesPerFile { get; set; }
    public bool IncludeThreadsInLog { get; set; }
    public bool WriteToStdOut { get; set; }
    public LogLevel MinLogMessageLevel { get; set; }
    public string MessageKeyFile { get; set; }
    public bool LoggingEnabled { get; set; }
    public bool PlainTextAllowed { get; set; }
    public bool SpecialCase { get; set; }

    public bool IsLoggingEnabled
    {
        get { return LoggingEnabled; }
    }
}
