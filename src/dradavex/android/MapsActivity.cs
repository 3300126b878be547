/*
 * Shows a map for the static Model: a red route line, cyan markers for points of interest, and a
 * details panel for the selected marker. The caller sets Model before starting the activity;
 * OnCreate then asks the map fragment for the map, and OnMapReady draws everything and frames the
 * camera. markerModelMap links each marker id back to its ViewModel, so marker clicks and
 * selectMarker can fill the panel. Tapping the panel ends the activity and returns the selected
 * item's action target as its result.
 */
using Android.App;
using Android.OS;
using Android.Gms.Common;
using System;
using shared_base;
using Android.Graphics;
using System.Collections.Generic;
using ZXing.Client.Result;
using ZXing.Net.Mobile.Android;
using Android.Webkit;
using Android.Gms.Maps;
using Android.Widget;
using Android.Views;
using Android.Util;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.App;
using Android.Content.PM;

namespace dradavex.android
{
    /// <summary>
    /// Orientation, keyboard and screen size changes are declared as handled, so rotating the
    /// device keeps this instance and its markers instead of recreating the activity.
    /// </summary>
    [Activity(Label = "", Theme = "@android:style/Theme.Holo.Light.NoActionBar.Fullscreen", ExcludeFromRecents = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
    public class MapsActivity : Activity, IOnMapReadyCallback, GoogleMap.IOnMarkerClickListener, View.IOnClickListener
    {
        public const int MAPS_ACTIVITY_REQUEST_CODE = 123;
        public static readonly string MAPS_ACTIVITY_NEXT_VIEW = "next_view_id";

        /// <summary>
        /// Static, so it is shared with whoever opens this activity and must be set before
        /// OnCreate; when it is null no map is requested and the screen stays empty.
        /// </summary>
        public static MapModel Model
        {
            get;
            set;
        }

        /// <summary>
        /// Maps a marker id to the ViewModel it was made from; filled in OnMapReady and read on
        /// every selection.
        /// </summary>
        private Dictionary<string, ViewModel> markerModelMap = new Dictionary<string, ViewModel>();
        private GoogleMap Map
        {
            get;
            set;
        }

        /// <summary>
        /// Item shown in the details panel; OnClick does nothing until a marker has been selected.
        /// </summary>
        private ListItemModel selectedItem;
        /// <summary>
        /// Every marker added, kept so selectMarker can recolor each of them.
        /// </summary>
        private List<Marker> markers = new List<Marker>();
        
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_maps);

            if (Model != null)
            {
                //find the default object in the resources
                var mapFrag = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.map);
                // The map is delivered later to OnMapReady, which needs Model to be set.
                mapFrag.GetMapAsync(this);
            }
        }

        public void OnMapReady(GoogleMap map)
        {
            Map = map;
            map.MyLocationEnabled = true;
            // Marker clicks go to OnMarkerClick.
            map.SetOnMarkerClickListener(this);

            // Collects the positions the camera must show; hasAny records whether anything was
            // included, because the bounds are only built when at least one point was added.
            LatLngBounds.Builder builder = new LatLngBounds.Builder();
            bool hasAny = false;
            if (Model.Route != null)
            {
                shared_base.AppModel.log("route " + Model.Route.Length);
                PolylineOptions options = new PolylineOptions();
                options.InvokeColor(Android.Graphics.Color.Red);
                foreach (PointInSpace p in Model.Route)
                {
                    options.Add(new LatLng(p.Latitude, p.Longitude));
                }
                map.AddPolyline(options);

                // Only the first and last route points go into the bounds, not the points between
                // them; a one-point route is drawn but adds no bound.
                if (Model.Route.Length >= 2)
                {
                    builder.Include(new LatLng(Model.Route[0].Latitude, Model.Route[0].Longitude));
                    builder.Include(new LatLng(Model.Route[Model.Route.Length - 1].Latitude, Model.Route[Model.Route.Length - 1].Longitude));
                    hasAny = true;
                }
            }
            else if (Model.Center != null)
            {
                // Without a route, an explicit center wins over the model's own point, and both
                // use zoom 17; bounds from POIs below still replace this camera.
                map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(Model.Center.Latitude, Model.Center.Longitude), 17));
                shared_base.AppModel.log("explicit center");
            }
            else if (Model.hasPoint())
            {
                shared_base.AppModel.log("point center");
                PointInSpace p = Model.getPoint();
                map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(p.Latitude, p.Longitude), 17));
            }

            if (Model.Pois != null)
            {
                markers.Clear();
                // Walks the POIs backwards so the first POI's marker is added last and selected at
                // i == 0. Example with three POIs: markers for indices 2, 1 and 0 are added in
                // that order and index 0 ends up red; if index 0 has no point, nothing is
                // selected.
                for (int i = Model.Pois.Length - 1; i >= 0; i--)
                {
                    ViewModel poi = Model.Pois[i];
                    if (poi.hasPoint())
                    {
                        PointInSpace p = poi.getPoint();
                        builder.Include(new LatLng(p.Latitude, p.Longitude));
                        hasAny = true;

                        MarkerOptions options = new MarkerOptions().SetPosition(new LatLng(p.Latitude, p.Longitude));
                        options = options.InvokeIcon(getIconDescriptor(false));

                        var marker = map.AddMarker(options);
                        // Keyed by marker id, the same key OnMarkerClick and selectMarker look up.
                        markerModelMap[marker.Id] = poi;
                        markers.Add(marker);

                        if (i == 0)
                        {
                            selectMarker(marker);
                        }
                    }
                }
            }

            if (hasAny)
            {
                var latLngBounds = builder.Build();
                int padding = 50;
                // Fits every collected point with 50 pixels of padding; passing the display size
                // lets the update apply even before the map view has been laid out.
                map.MoveCamera(CameraUpdateFactory.NewLatLngBounds(latLngBounds,
                    Resources.DisplayMetrics.WidthPixels,
                    Resources.DisplayMetrics.HeightPixels,
                    padding));
            }
        }

        /// <summary>
        /// Red marks the selected marker, cyan every other one.
        /// </summary>
        private BitmapDescriptor getIconDescriptor(bool selected)
        {
            if (selected) return BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueRed);
            else return BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueCyan);
        }

        /// <summary>
        /// Fills the details panel with the marker's item and recolors all markers; the marker's id
        /// must already be in markerModelMap, or the lookup throws.
        /// </summary>
        private void selectMarker(Marker marker)
        {
            // Uses MainActivity.CURRENT's inflater, so that activity must still exist.
            View listItemView = MainActivity.CURRENT.LayoutInflater.Inflate(Resource.Layout.apentry, null);

            selectedItem = markerModelMap[marker.Id].asListItemModel(null);//no view origin
            ApListAdapter.populateListItemView(listItemView, selectedItem);

            FrameLayout detailsContainer = (FrameLayout)FindViewById(Resource.Id.detailsView);
            detailsContainer.Visibility = ViewStates.Visible;
            // Old content is removed first so only the current item is shown.
            detailsContainer.RemoveAllViews();
            FrameLayout.LayoutParams p = new FrameLayout.LayoutParams(
                FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.WrapContent);
            p.Gravity = GravityFlags.CenterVertical;
            detailsContainer.AddView(listItemView, p);
            detailsContainer.SetBackgroundColor(new Android.Graphics.Color(GuiView.HoloLightBlue));
            listItemView.Clickable = true;
            // Taps on the item go to OnClick.
            listItemView.SetOnClickListener(this);

            foreach (Marker m in markers)
            {
                // Compared by id, so only the given marker turns red.
                m.SetIcon(getIconDescriptor(m.Id.Equals(marker.Id)));
            }

            FindViewById(Resource.Id.map).Invalidate();
        }

        public void OnClick(View v)
        {
            if (selectedItem != null)
            {
                // Reuses the intent that started this activity as the result, adding the next
                // view's target under MAPS_ACTIVITY_NEXT_VIEW.
                Intent intent = Intent;
                intent.PutExtra(MAPS_ACTIVITY_NEXT_VIEW, selectedItem.getActionTarget());
                SetResult(Result.Ok, intent);
                Finish();
            }
        }

        public bool OnMarkerClick(Marker marker)
        {
            shared_base.AppModel.log("on marker click");
            if (markerModelMap.ContainsKey(marker.Id)) {
                shared_base.AppModel.log("click: " + markerModelMap[marker.Id].getID());
                selectMarker(marker);
                Map.AnimateCamera(CameraUpdateFactory.NewLatLng(marker.Position));
            }
            // Returning true consumes the click, so the map's default marker behavior does not
            // run; the camera is moved here instead.
            return true;
        }
    }
}
