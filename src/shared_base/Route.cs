using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Java.Util;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using dradavex.android;

namespace shared_base
{
    /// <summary>
    /// A popup marker given through a route link's title, subtitle, coordinates and action
    /// parameters.
    /// </summary>
    public class RoutePoi
    {
        public RoutePoi()
        {
        }

        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Lng { get; set; }
        public string Lat { get; set; }
        public string ViewID { get; set; }

        public ViewModel asViewModel()
        {
            // An empty ViewID gives the id "not_clickable". Otherwise the id is the current app's
            // ID, "_" and the ViewID. A missing coordinate becomes "1" rather than being left
            // empty.
            FakeXmlNode node = new FakeXmlNode("view", string.Empty, new string[]{
                "id", (ViewID == null || ViewID.Length == 0) ? "not_clickable" : AppModel.CurrentApp.getID()+"_"+ViewID,
                "list_title", (Title == null ? string.Empty : Title),
                "list_subtitle", (SubTitle == null ? string.Empty : SubTitle),
                "latitude", (Lat == null || Lat.Length == 0 ? "1" : Lat),
                "longitude", (Lng == null || Lng.Length == 0 ? "1" : Lng)
            }, null);
            return new ViewModel(node, false);
        }
    }

    public class Route : DownloadCallback
    {

        /// <summary>
        /// The stream is filled by the download and read in downloadComplete, so it must outlive
        /// the request.
        /// </summary>
        private Download download;
        private System.IO.MemoryStream stream;
        private PointInSpace src;
        private PointInSpace dest;
        /// <summary>
        /// This is the view found from the text after '#' in the action, and it is handed to every
        /// MapModel this route builds.
        /// </summary>
        private PageModel previousViewModel;

        /// <summary>
        /// These are set only in processAction, so they are null if downloadComplete is reached
        /// without it.
        /// </summary>
        private ViewModel srcModel;
        private ViewModel destModel;

        private RoutePoi[] popups;

        public Route(string action, RoutePoi[] popups = null)
        {
            action = action.Substring("map://route=".Length);
            this.popups = popups;

            //split on # for a "going off this page" view id
            string[] split = action.Split('#');
            previousViewModel = AppModel.CurrentApp.lookupView(split[1]);

            string[] points = split[0].Split(',');

            //set up from and to POIs
            //"me" for source means current location
            if (points[0].Equals("me", StringComparison.OrdinalIgnoreCase) && points[1].Equals("me", StringComparison.OrdinalIgnoreCase))
            {
                src = State.CurrentLocation;
            }
            else
            {
                src = new PointInSpace(points[0], points[1]);
            }

            dest = new PointInSpace(points[2], points[3]);

            stream = new System.IO.MemoryStream();
            download = new Download(this, stream);
            download.setPost(false, null);

            //the server accepts requests from LatLng to LatLng
            if (src != null)
            {
                // Invariant formatting keeps '.' as the decimal separator on every device locale,
                // so the commas in the query stay unambiguous.
                download.setPath("getmap?route=" + src.Latitude.ToString(CultureInfo.InvariantCulture.NumberFormat)
                + "," + src.Longitude.ToString(CultureInfo.InvariantCulture.NumberFormat)
                + "," + dest.Latitude.ToString(CultureInfo.InvariantCulture.NumberFormat)
                + "," + dest.Longitude.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
        }

        public static bool processCustomRouteLinks(PageModel currentModel, string urlHost, string urlPath, string urlQuery, string rawUrl)
        {
            // Returning false leaves the URL to the caller's other handling.
            if (urlPath == null || urlHost == null)
            {
                return false;
            }
            List<string> contexts = AppModel.CurrentApp.getWebContexts();
            // Any path ending in ".ics" is handed to IcsSupport, whatever its host.
            if (urlPath.EndsWith(".ics"))
            {
                IcsSupport ics = new IcsSupport(rawUrl);
                ics.process();
                return true;
            }
            else if (urlHost != null && contexts.Contains(urlHost) && urlPath.Equals("/route") && urlQuery != null)
            {
                // Parameters are separated by commas, not '&'. For example,
                // "lat=1.5,lng=2.5,title0=Hall".
                string[] split = urlQuery.Split(',');
                string lat0 = string.Empty;
                string lat1 = string.Empty;
                string lng0 = string.Empty;
                string lng1 = string.Empty;

                string title0 = string.Empty;
                string subtitle0 = string.Empty;
                string action0 = string.Empty;
                string title1 = string.Empty;
                string subtitle1 = string.Empty;
                string action1 = string.Empty;

                // The indexed prefixes are tested before the bare "lat" and "lng". Otherwise
                // "lat0=12" would match "lat" and be cut after three characters plus '=', giving
                // "=12".
                foreach (string part in split)
                {
                    if (part.StartsWith("lat0"))
                    {
                        lat0 = part.Substring("lat0=".Length);
                    }
                    else if (part.StartsWith("lat1"))
                    {
                        lat1 = part.Substring("lat1=".Length);
                    }
                    else if (part.StartsWith("lng0"))
                    {
                        lng0 = part.Substring("lng0=".Length);
                    }
                    else if (part.StartsWith("lng1"))
                    {
                        lng1 = part.Substring("lng1=".Length);
                    }

                    else if (part.StartsWith("title0"))
                    {
                        title0 = part.Substring("title0=".Length);
                    }
                    else if (part.StartsWith("subtitle0"))
                    {
                        subtitle0 = part.Substring("subtitle0=".Length);
                    }
                    else if (part.StartsWith("action0"))
                    {
                        action0 = part.Substring("action0=".Length);
                    }
                    else if (part.StartsWith("title1"))
                    {
                        title1 = part.Substring("title1=".Length);
                    }
                    else if (part.StartsWith("subtitle1"))
                    {
                        subtitle1 = part.Substring("subtitle1=".Length);
                    }
                    else if (part.StartsWith("action1"))
                    {
                        action1 = part.Substring("action1=".Length);
                    }
                    else if (part.StartsWith("lat"))  //just provide source lat,lng
                    {
                        lat0 = part.Substring("lat=".Length);
                    }
                    else if (part.StartsWith("lng")) //just provide source lat,lng
                    {
                        lng0 = part.Substring("lng=".Length);
                    }
                }
                string routeAction;
                if (lat1.Length == 0 && lng1.Length == 0)
                {
                    routeAction = "map://route=me,me," + lat0 + "," + lng0;
                }
                else
                {
                    routeAction = "map://route=" + lat0 + "," + lng0 + "," + lat1 + "," + lng1;
                }
                // The current page id goes after '#' so the map can be linked back to the page
                // that opened it.
                routeAction += "#";
                routeAction += currentModel.getID();

                //extra popups to dislay on the map
                List<RoutePoi> pois = new List<RoutePoi>();
                // The first popup needs only a title, and its coordinates may be empty, in which
                // case asViewModel fills in "1". The second popup also needs both coordinates.
                if (title0.Length > 0)
                {
                    RoutePoi poi = new RoutePoi();
                    poi.Title = title0;
                    poi.SubTitle = subtitle0;
                    poi.Lat = lat0;
                    poi.Lng = lng0;
                    poi.ViewID = action0;
                    pois.Add(poi);
                }
                if (title1.Length > 0 && lat1.Length > 0 && lng1.Length > 0)
                {
                    RoutePoi poi = new RoutePoi();
                    poi.Title = title1;
                    poi.SubTitle = subtitle1;
                    poi.Lat = lat1;
                    poi.Lng = lng1;
                    poi.ViewID = action1;
                    pois.Add(poi);
                }
                // A null popup array, rather than an empty one, tells downloadComplete to add no
                // POIs.
                RoutePoi[] popups = pois.Count == 0 ? null : pois.ToArray();
                new Route(routeAction, popups).processAction();
                return true;
            }
            return false;
        }

        //do route from current location to a specified POI
        public void processAction()
        {
            // With no known source location, no download is made and a toast is shown instead.
            if (src == null)
            {
                Toast.toast(Strings.getString("map.route.unknown.location"), true);
            }
            else
            {
                ProgressDialog.show(Strings.getString("download.begin"), true);
                srcModel = PointInSpace.attemptToFindExactPOI(src);
                destModel = PointInSpace.attemptToFindExactPOI(dest);
                download.begin(false, true);
            }
        }

        public void downloadComplete(string errorMessage, int httpStatusCode)
        {
            // The progress dialog is hidden on both success and failure, and a non-null
            // errorMessage is what marks failure.
            ProgressDialog.hide(errorMessage, errorMessage != null);
            if (errorMessage == null)
            {
                // The response bytes are decoded as UTF-8 from the whole stream.
                string data = new UTF8Encoding(false).GetString(stream.ToArray());
                var settings = new JsonSerializerSettings()
                {
                    Culture = CultureInfo.InvariantCulture
                };
                var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(data, settings);
                // A response without a "route" key falls through to the "Server Error" toast.
                JArray points = dict.ContainsKey("route") ? (JArray)dict["route"] : null;
                if (points != null)
                {
                    // With an empty route, the map shows only the two endpoints, without the
                    // resolved POIs or the popups. It opens only when Play Services are available.
                    if (points.Count == 0) //no route found, show the map with just the start and end points
                    {
                        if (MainActivity.CURRENT.PlayServicesAvailable)
                        {
                            var pointsModel = new PointInSpace[] { new PointInSpace(src.Latitude, src.Longitude),
                                    new PointInSpace(dest.Latitude, dest.Longitude) };
                            Android.Content.Intent intent = new Android.Content.Intent();
                            dradavex.android.MapsActivity.Model = new MapModel(previousViewModel, pointsModel, null, null);
                            intent.SetClass(MainActivity.CURRENT, typeof(dradavex.android.MapsActivity));
                            MainActivity.CURRENT.StartActivityForResult(intent, dradavex.android.MapsActivity.MAPS_ACTIVITY_REQUEST_CODE);
                        }
                        else
                        {
                            Toast.toast(Strings.getString("google.play.services.not.avilable"), true);
                        }
                    }
                    else
                    { //got good data in the response, proceed to doing the map.
                        // The array is flat, alternating latitude and longitude. For example,
                        // [40.1,-75.2,40.3,-75.0] gives two points. With an odd count, the integer
                        // division below drops the last value.
                        double[] pointsArray = new double[points.Count];
                        for (int i = 0; i < pointsArray.Length; i++)
                        {
                            pointsArray[i] = (double)points[i];
                        }
                        //turn that into a list of points
                        var pointsModel = new PointInSpace[pointsArray.Length / 2];
                        for (int i = 0; i < pointsModel.Length; i++)
                        {
                            pointsModel[i] = new PointInSpace(pointsArray[i * 2], pointsArray[i * 2 + 1]);
                        }
                        //go to map
                        var routeData = new MapModel(previousViewModel, pointsModel, srcModel, destModel);
                        // Popups from the link are converted into view models and attached as map
                        // POIs.
                        if (popups != null)
                        {
                            var allPois = new ViewModel[popups.Length];
                            for (int i = 0; i < allPois.Length; i++)
                            {
                                allPois[i] = popups[i].asViewModel();
                            }
                            routeData.Pois = allPois;
                        }
                        State.getState().Gui.showModel(routeData);
                    }
                }
                else
                {
                    Toast.toast("Server Error", true);
                }
            }
        }
    }
}
