/*
 * Static logging entry points that all funnel into OnlineLog with a message, an optional exception
 * and a fatal flag.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MIRINOR.Common.Helpers
{
    public class Logger
    {
        public Logger() { }

        public static void Log(string message, bool isFatal = false)
        {
            OnlineLog(message, null, isFatal);
        }
        public static void Log(string message, Exception e, bool isFatal = false)
        {
            OnlineLog(message, e, isFatal);
        }
        public static void Log(Exception e, bool isFatal = false)
        {
            string message = string.Empty;
            // With a null exception the message stays empty rather than failing on e.Message.
            if (e != null) { message = e.Message; }
            OnlineLog(message, e, isFatal);
        }
        /// <summary>
        /// Being async void, callers cannot await it and exceptions inside it are not returned to
        /// them.
        /// </summary>
        public static async void OnlineLog(string message, Exception e, bool isFatal = false)
        {
            string json = string.Empty;
            Dictionary<string, string> props = new Dictionary<string, string>();

            if (e != null)
            {
                var ex = e.StackTrace;
                var ex1 = e.Data;
            }

        }
        public static async void LogDebug(string message, Exception ex = null)
        {
        }
    }
}
