/*
 * Starts App Center with analytics and crash reporting enabled, using the key passed to init, and
 * reports handled exceptions to its crash service; init must run first for addException reports to
 * be sent.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

namespace MIRINOR.Common.Helpers
{

    public class AppCenterHelper
    {
        public static void init(string code)
        {
            AppCenter.Start(code, typeof(Analytics), typeof(Crashes));
        }
        public static void addException(Exception ex, string location = "", string addinfo = "")
        {
            if (string.IsNullOrEmpty(location) && string.IsNullOrEmpty(addinfo))
            {
                Crashes.TrackError(ex);
            }
            else
            {
                // Only non-empty values become properties, so a location alone gives a dictionary
                // holding just that one key.
                var props = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(location))
                {
                    props.Add("location", location);
                }
                if (!string.IsNullOrEmpty(addinfo))
                {
                    props.Add("addinfo", addinfo);
                }
                Crashes.TrackError(ex, props);
            }
        }
    }
}
