namespace MIRINOR.Common
{
    public enum DebugLogLevel
    {
        //     The most detailed log events. May include potentially sensitive information.
        ALL,
        //     Detailed trace logs for development-time diagnostics. Typically only enabled
        //     in pre-production environments.
        TRACE,
        //     Diagnostic logs for developers debugging a problem. May include diagnostic
        //     information.
        DEBUG,
        //     Informational messages. Tracks the life-cycle of your application. 
        INFO,
        //     Warnings that may not be errors but should be investigated.
        WARN,
        //     Errors relating the current activity failing, not necessarily the entire application.
        //     Typically an exception occurred that was not handled.
        ERROR,
        //     Critical errors indicating the failure of the entire application or system.
        FATAL,
        //     Disables the logger
        OFF
    }
    public interface IDebugLog
    {
        void InitializeListener(string filename, string ext);
        string GetLogFileBasePath();
    }
}
