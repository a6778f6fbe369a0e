/*
 * Writes every log message to the console behind a level prefix padded to one width, and reports
 * every level as enabled, so callers that test the Is...Enabled flags log everything.
 */
using System;
using AlnoZa.Utils;

namespace Host
{
    /// <summary>The log the example programs hand in: everything goes to the console.</summary>
    public class ConsoleLog : ILogWriter
    {
        public bool IsTraceEnabled { get { return true; } }
        public bool IsDebugEnabled { get { return true; } }
        public bool IsInfoEnabled { get { return true; } }
        public bool IsErrorEnabled { get { return true; } }
        public void Trace(string message) { Console.WriteLine("TRACE " + message); }
        public void Debug(string message) { Console.WriteLine("DEBUG " + message); }
        public void Info(string message) { Console.WriteLine("INFO  " + message); }
        public void Error(string message) { Console.WriteLine("ERROR " + message); }
    }
}
