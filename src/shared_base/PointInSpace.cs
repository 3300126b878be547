using System;
using System.Collections.Generic;
using System.Globalization;

namespace shared_base
{
    /// <summary>
    /// A point on the earth in degrees, with the accuracy of the fix that gave it and the bearing
    /// last computed towards it.
    /// </summary>
    public class PointInSpace
    {
        private const double EARTH_RADIUS_METERS = 6371000.0;

        public PointInSpace(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public PointInSpace(double latitude, double longitude, double altitude) : this(latitude, longitude)
        {
            Altitude = altitude;
        }

        /// <summary>
        /// Content coordinates always use "." as the decimal separator.
        /// </summary>
        public PointInSpace(string latitude, string longitude)
            : this(Convert.ToDouble(latitude, CultureInfo.InvariantCulture), Convert.ToDouble(longitude, CultureInfo.InvariantCulture))
        {
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public double Altitude { get; private set; }

        public bool HasAccuracy { get; set; }
        public float Accuracy { get; set; }

        /// <summary>
        /// Degrees clockwise from north, from the point given to updateBearing towards this point.
        /// </summary>
        public double Bearing { get; private set; }

        /// <summary>
        /// Great-circle distance (haversine).
        /// </summary>
        public double getDistanceInMeters(PointInSpace other)
        {
            double lat1 = toRadians(Latitude);
            double lat2 = toRadians(other.Latitude);
            double dLat = lat2 - lat1;
            double dLng = toRadians(other.Longitude - Longitude);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 2 * EARTH_RADIUS_METERS * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }

        public void updateBearing(PointInSpace from)
        {
            double lat1 = toRadians(from.Latitude);
            double lat2 = toRadians(Latitude);
            double dLng = toRadians(Longitude - from.Longitude);
            double y = Math.Sin(dLng) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLng);
            Bearing = (Math.Atan2(y, x) * 180.0 / Math.PI + 360.0) % 360.0;
        }

        public string getDistanceInfo(PointInSpace other)
        {
            return getDistanceInfo(getDistanceInMeters(other));
        }

        /// <summary>
        /// German style: whole metres below one kilometre ("350 m"), else kilometres with one
        /// decimal ("1,2 km").
        /// </summary>
        public static string getDistanceInfo(double meters)
        {
            if (Math.Round(meters) < 1000)
            {
                return Math.Round(meters).ToString(CultureInfo.InvariantCulture) + " m";
            }
            return (meters / 1000.0).ToString("0.0", CultureInfo.GetCultureInfo("de-DE")) + " km";
        }

        /// <summary>
        /// Views with a point (and in poiFilter, when one is given) with their distance to the
        /// reference, nearest first. Lists (limitToNearthisCount) keep only the app's nearthis_count
        /// nearest; maps get all. No reference gives an empty list.
        /// </summary>
        public static List<Tuple<ViewModel, double>> getNearViews(PointInSpace reference, bool limitToNearthisCount, HashSet<string> poiFilter)
        {
            List<Tuple<ViewModel, double>> result = new List<Tuple<ViewModel, double>>();
            if (reference == null)
            {
                return result;
            }
            foreach (KeyValuePair<string, PageModel> entry in AppModel.CurrentApp.getModelMap())
            {
                ViewModel view = entry.Value as ViewModel;
                if (view == null || !view.hasPoint() || (poiFilter != null && !poiFilter.Contains(entry.Key)))
                {
                    continue;
                }
                result.Add(new Tuple<ViewModel, double>(view, reference.getDistanceInMeters(view.getPoint())));
            }
            result.Sort((a, b) => a.Item2.CompareTo(b.Item2));
            int max = AppModel.CurrentApp.getNearthisCount();
            if (limitToNearthisCount && result.Count > max)
            {
                result.RemoveRange(max, result.Count - max);
            }
            return result;
        }

        /// <summary>
        /// The first view whose point has exactly these coordinates, or null.
        /// </summary>
        public static ViewModel attemptToFindExactPOI(PointInSpace p)
        {
            foreach (PageModel pm in AppModel.CurrentApp.getModelMap().Values)
            {
                if (pm is ViewModel && pm.hasPoint() && pm.getPoint().Latitude == p.Latitude && pm.getPoint().Longitude == p.Longitude)
                {
                    return (ViewModel)pm;
                }
            }
            return null;
        }

        private static double toRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
