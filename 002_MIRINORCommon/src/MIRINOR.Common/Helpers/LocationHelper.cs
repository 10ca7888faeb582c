/*
 * Great-circle distance between two coordinates by the spherical law of cosines, in kilometres,
 * nautical miles or, for any other unit letter, statute miles; a point at exactly 0,0 is treated
 * as unknown and yields -1.
 */
using System;

namespace MIRINOR.Common.Helpers
{
    public class LocationHelper
    {
        public static double distance(double lat1, double lon1, double lat2, double lon2, char unit = 'K')
        {
            if (lat1 == 0 && lon1 == 0)
            {
                return -1;
            }
            if (lat2 == 0 && lon2 == 0)
            {
                return -1;
            }
            double theta = lon1 - lon2;
            double dist = Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2)) + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * Math.Cos(deg2rad(theta));
            // Rounding can push the cosine just above 1, where Acos returns NaN.
            dist = Math.Acos(Math.Min(dist, 1));
            dist = rad2deg(dist);
            // Degrees times 60 gives nautical minutes, times 1.1515 statute miles: one degree is
            // about 69.09 miles, or 111.19 km.
            dist = dist * 60 * 1.1515;
            if (unit == 'K')
            {
                dist = dist * 1.609344;
            }
            else if (unit == 'N')
            {
                dist = dist * 0.8684;
            }
            return (dist);
        }
        private static double deg2rad(double deg)
        {
            return (deg * Math.PI / 180.0);
        }
        private static double rad2deg(double rad)
        {
            return (rad / Math.PI * 180.0);
        }
    }
}
