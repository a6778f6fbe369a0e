namespace AlnoZa.Utils
{
    /// <summary>The log the host hands to its plug-ins and helpers.</summary>
    public interface ILogWriter
    {
        bool IsTraceEnabled { get; }
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsErrorEnabled { get; }
        void Trace(string message);
        void Debug(string message);
        void Info(string message);
        void Error(string message);
    }
}
