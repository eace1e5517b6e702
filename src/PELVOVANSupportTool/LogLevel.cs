/// <summary>
/// The level of a log message; a logger drops messages below its minimum level.
/// </summary>
internal enum LogLevel
{
    Debug,
    Info,
    Warning,
    Error,
    Fatal
}
