/*
 * Formats log lines and writes them to the console when a message's level passes the configured
 * threshold, and rotates a file log by size. Init sets the threshold and, unless consoleOnly is
 * true, stores the IDebugLog once, asks it to set up its listener and then runs CheckFile. Every
 * public Log overload builds one text line from a class or operation name, a method name and an
 * optional message, and hands it to the private three-argument Log. That method applies the level
 * filter and adds a timestamp and a bracketed level letter. Entry logging also calls CheckFile, so
 * the size check runs at each traced method start.
 */
using System;
using System.IO;
namespace MIRINOR.Common
{
    /// <summary>
    /// The static DebugLog class is concerned with passing semi-formatted messages to a
    /// logging output medium, based on the specified log level.
    /// </summary>
    public class DebugLog
    {
        /// <summary>
        /// Set only by the first Init call made with consoleOnly false; while it is null, CheckFile
        /// does nothing.
        /// </summary>
        private static IDebugLog DLog;
        /// <summary>
        /// Threshold that each message's level is compared against; it starts at INFO and is
        /// overwritten by every Init call.
        /// </summary>
        private static DebugLogLevel LogLevel = DebugLogLevel.INFO;
        private const DebugLogLevel DefaultLogLevel = DebugLogLevel.DEBUG;
        private const string LogFileName = "WirelessSG";
        private const string LogFileExt = "log";
        private const string Indent = "     ";
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes; CheckFile rotates the log once the file reaches
        /// this size.
        /// </summary>
        private const int FileSizeLimit = (1024 * 1024 * 10);
        /// <summary>
        /// Initializes the Debug logging service with the specified DebugLogLevel.
        /// DebugLogLevel defaults to INFO.
        /// </summary>
        /// <param name="level">Use DebugLogLevel.ERROR for production</param>
        public static void Init(IDebugLog dLog, bool consoleOnly = true, DebugLogLevel level = DebugLogLevel.INFO)
        {
            // The level is applied even when consoleOnly is true or when a listener was already
            // set by an earlier call.
            LogLevel = level;

            if (!consoleOnly)
            {
                // Only the first IDebugLog is kept; later Init calls with consoleOnly false still
                // change the level but ignore their dLog argument.
                if (DLog == null)
                {
                    DLog = dLog;
                    try
                    {
                        DLog.InitializeListener(LogFileName, LogFileExt);

                        CheckFile();
                    }
                    catch (Exception ex)
                    {
                        // Goes through the console path at ERROR, so it prints only if ERROR
                        // passes the threshold that was just set.
                        Log($"Logging exception: {ex.Message}", DebugLogLevel.ERROR);
                    }

                }
            }
        }

        private static void CheckFile()
        {
            if (DLog != null)
            {
                // The folder comes from the IDebugLog implementation, so rotation happens wherever
                // that implementation says the log lives.
                string logDir = DLog.GetLogFileBasePath();

                if (!Directory.Exists(logDir))
                {
                    var directoryInfo = Directory.CreateDirectory(logDir);
                }
                FileInfo fileInfo = new FileInfo(Path.Combine(logDir, $"{LogFileName}.{LogFileExt}"));
                // At 10,485,760 bytes or more the current file is renamed to WirelessSG_ plus the
                // local time with dashes and an underscore, ending in .bak, so the stamp is valid
                // in a file name.
                if (fileInfo.Length >= FileSizeLimit)
                {
                    DateTime dt = DateTime.Now;
                    string ts = dt.ToString("yyyy-MM-dd_HH-mm-ss");

                    fileInfo.MoveTo(Path.Combine(logDir, $"{LogFileName}_{ts}.bak"));
                }
            }
        }


        /// <summary>
        /// Record an Entry to, or Exit from a method.
        /// </summary>
        /// <param name="isEntry"></param>
        /// <param name="obj"></param>
        /// <param name="methodName">Always use nameof(this.MethodName) in your code to derive correct assumption</param>
        /// <param name="messageLogLevel"></param>
        /// <param name="includeTimestamp"></param>
        public static void Log(bool isEntry, object obj, string methodName, DebugLogLevel messageLogLevel = DebugLogLevel.DEBUG, bool includeTimestamp = true)
        {
            // Entry lines start with '+' and exit lines with '-'; only entries trigger the size
            // check.
            string header = "+";
            if (!isEntry)
            {
                header = "-";
            }
            else
            {
                CheckFile();
            }
            // Passes indent false, so entry and exit lines are printed without the five-space
            // indent; for example Log(true, this, nameof(Start)) called from class Foo prints '+
            // Foo.Start' at DEBUG.
            Log($"{header} {GetClassName(obj)}", methodName, null, messageLogLevel, includeTimestamp, false);
        }


        /// <summary>
        /// Only overload that lets the caller choose the indent; a null or whitespace message drops
        /// the ': message' part, so ('Foo', 'Bar') gives 'Foo.Bar'.
        /// </summary>
        public static void Log(string className, string methodName, string message = null, DebugLogLevel messageLogLevel = DebugLogLevel.DEBUG, bool includeTimestamp = true, bool indent = false)
        {
            string indentStr = Indent;
            if (!indent)
            {
                indentStr = "";
            }
            if (!string.IsNullOrWhiteSpace(message))
            {
                Log($"{indentStr}{className}.{methodName}: {message}", messageLogLevel, includeTimestamp);
            }
            else
            {
                Log($"{indentStr}{className}.{methodName}", messageLogLevel, includeTimestamp);
            }
        }

        /// <summary>
        /// Same output shape as the overload above, but always indented.
        /// </summary>
        public static void Log(string className, string methodName, string message = null, DebugLogLevel messageLogLevel = DebugLogLevel.DEBUG, bool includeTimestamp = true)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                Log($"{Indent}{className}.{methodName}: {message}", messageLogLevel, includeTimestamp);
            }
            else
            {
                Log($"{Indent}{className}.{methodName}", messageLogLevel, includeTimestamp);
            }
        }

        /// <summary>
        /// Takes the class name from the runtime type of obj, so an instance of a subclass logs
        /// under the subclass name.
        /// </summary>
        public static void Log(object obj, string methodName, string message = null, DebugLogLevel messageLogLevel = DebugLogLevel.DEBUG, bool includeTimestamp = true)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                Log($"{Indent}{GetClassName(obj)}.{methodName}: {message}", messageLogLevel, includeTimestamp);
            }
            else
            {
                Log($"{Indent}{GetClassName(obj)}.{methodName}", messageLogLevel, includeTimestamp);
            }

        }

        /// <summary>
        /// Log an operation name and an accompaning message, if any.
        /// </summary>
        /// <param name="operationName"></param>
        /// <param name="message"></param>
        /// <param name="messageLogLevel"></param>
        /// <param name="includeTimestamp"></param>
        public static void Log(string operationName, string message, DebugLogLevel messageLogLevel = DebugLogLevel.DEBUG, bool includeTimestamp = true)
        {
            // Whitespace-only messages count as absent, so only the operation name is printed.
            if (!string.IsNullOrWhiteSpace(message))
            {
                Log($"{Indent}{operationName}: {message}", messageLogLevel, includeTimestamp);
            }
            else
            {
                Log($"{Indent}{operationName}", messageLogLevel, includeTimestamp);
            }
        }

        /// <summary>
        /// Shorthand that logs at DEBUG with a timestamp.
        /// </summary>
        public static void Log(string log)
        {
            Log($"{Indent}{log}", DebugLogLevel.DEBUG, true);
        }

        public static void Log(string log, DebugLogLevel messageLogLevel)
        {
            Log($"{Indent}{log}", messageLogLevel, true);
        }


        /// <summary>
        /// Every overload ends here and output goes only to Console.WriteLine; an OFF threshold
        /// suppresses all output, whatever level a message carries.
        /// </summary>
        private static void Log(string log, DebugLogLevel messageLogLevel, bool includeTimestamp)
        {

            // Check if the log message type meets the message-type threshold 
            if (messageLogLevel >= LogLevel && LogLevel != DebugLogLevel.OFF)
            {
                // Get a date-time indicator of this transaction
                DateTime dateTime = DateTime.Now;
                // The stamp is local time with a signed two-digit hour offset from 'zz', for
                // example '+08' for a zone eight hours ahead of UTC.
                var ts = DateTime.SpecifyKind(dateTime, DateTimeKind.Local);
                var tsOffset = ts.ToString("yyyy-MM-dd HH:mm:sszz");
                string timestamp = string.Format("{0}", tsOffset);

                // With includeTimestamp false, the line starts directly with the level indicator,
                // such as '[W]', followed by the indented text.
                if (includeTimestamp)
                {
                    Console.WriteLine($"{timestamp } {GetLogMessageTypeIndicator(messageLogLevel)} {log}");
                }
                else
                {
                    Console.WriteLine($"{GetLogMessageTypeIndicator(messageLogLevel)} {log}");
                }
            }
        }

        private static string GetClassName(object obj)
        {
            // Throws NullReferenceException when obj is null, so callers must pass an instance.
            return obj.GetType().Name;
        }

        // [T], [D], [I], [W], [E] or [F]
        private static string GetLogMessageTypeIndicator(DebugLogLevel level)
        {
            // Any level outside the six cases, such as OFF, gets an empty indicator, which leaves
            // a leading space before the text.
            string indicator = string.Empty;
            string letter = null;
            switch (level)
            {
                case DebugLogLevel.TRACE:
                    letter = "T";
                    break;
                case DebugLogLevel.DEBUG:
                    letter = "D";
                    break;
                case DebugLogLevel.INFO:
                    letter = "I";
                    break;
                case DebugLogLevel.WARN:
                    letter = "W";
                    break;
                case DebugLogLevel.ERROR:
                    letter = "E";
                    break;
                case DebugLogLevel.FATAL:
                    letter = "F";
                    break;
            }
            if (!string.IsNullOrWhiteSpace(letter))
            {
                indicator = $"[{letter}]";
            }
            return indicator;
        }
    }
}
