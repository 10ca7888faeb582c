/*
 * Extension conversions between arbitrary values, DateTime and Unix seconds; whole-number text is
 * always treated as Unix seconds before any date parsing is tried.
 */
using System;

namespace MIRINOR.Common.Helpers
{
    public static class Helper
    {
        public static DateTime ToDateTime(this object obj)
        {
            long unixTime;
            // Whole numbers are seconds since the UTC epoch, returned in local time; 86400 gives
            // one day after the epoch in UTC.
            if (long.TryParse(obj.ToString(), out unixTime))
            {

                System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                DateTime res = dateTime.AddSeconds(unixTime);
                return res.ToLocalTime();
            }
            if (string.IsNullOrEmpty(obj.ToString()))
            {
                return default(DateTime);
            }
            DateTime outDate;
            // Day-first text is tried before the culture-dependent DateTime.Parse, which throws on
            // text it cannot read.
            if (DateTime.TryParseExact(obj.ToString(), "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.AssumeLocal, out outDate))
            {
                return outDate;
            }
            return DateTime.Parse(obj.ToString());
        }
        public static long ToUnixDate(this DateTime dt, bool useLocalTime = true)
        {
            DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            if (useLocalTime)
            {
                unixStart = unixStart.ToLocalTime();
            }

            // Subtraction ignores Kind, so with useLocalTime the epoch is shifted to local time
            // first; the cast truncates, so 90.9 seconds becomes 90.
            long unixTimeStampInTicks = (long)(dt - unixStart).TotalSeconds;

            return unixTimeStampInTicks;
        }
        public static long ToUnixDate(this object obj)
        {
            if (string.IsNullOrEmpty(obj.ToString())) { return 0; }

            long unixTime;
            if (long.TryParse(obj.ToString(), out unixTime))
            {
                return unixTime;
            }
            DateTime oDate;
            if (DateTime.TryParse(obj.ToString(), out oDate))
            {
                return oDate.ToUnixDate();
            }
            // -1 marks text that is neither a number nor a date.
            return -1;
        }
    }
}
