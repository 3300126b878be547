// Stands in for Google Play services (Android.Gms.*), Android.Locations and Android.Hardware: they deliver what the device is told.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.OS;
using Device;

namespace Android.Locations
{
	public class Location : Java.Lang.Object
	{
		float accuracy;
		public Location (string provider) { }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public bool HasAccuracy { get; private set; }
		public float Accuracy { get { return accuracy; } set { accuracy = value; HasAccuracy = true; } }
	}
	public class LocationChangedEventArgs : EventArgs { public Location Location { get; set; } }
	public class ProviderDisabledEventArgs : EventArgs { }
	public class ProviderEnabledEventArgs : EventArgs { }
	public class StatusChangedEventArgs : EventArgs { }
}

namespace Android.Hardware
{
	public enum SensorDelay { Ui = 2 }
	public enum SensorStatus { }
	public enum SensorType { Orientation = 3 }
	public sealed class Sensor : Java.Lang.Object { }
	public class SensorEvent : Java.Lang.Object { public IList<float> Values { get; internal set; } }
	public interface ISensorEventListener : Android.Runtime.IJavaObject
	{
		void OnAccuracyChanged (Sensor sensor, SensorStatus accuracy);
		void OnSensorChanged (SensorEvent e);
	}
	public abstract class SensorManager : Java.Lang.Object
	{
		internal class Impl : SensorManager { }
		internal readonly List<ISensorEventListener> listeners = new List<ISensorEventListener> ();
		/// <summary>
		/// This stub always returns a new Sensor; the real SensorManager returns null when the
		/// device has no sensor of that type.
		/// </summary>
		public Sensor GetDefaultSensor (SensorType type) { return new Sensor (); }
		public bool RegisterListener (ISensorEventListener listener, Sensor sensor, SensorDelay samplingPeriodUs)
		{
			if (listener != null && !listeners.Contains (listener)) listeners.Add (listener);
			return listener != null;
		}
		public void UnregisterListener (ISensorEventListener listener) { listeners.Remove (listener); }
	}
}

namespace Android.Gms.Common
{
	public class ConnectionResult : Java.Lang.Object
	{
		public const int Success = 0;
		public int ErrorCode { get; internal set; }
	}
	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability ();
		/// <summary>
		/// This stub always reports Success; the real check inspects the device and can return an
		/// error code.
		/// </summary>
		public int IsGooglePlayServicesAvailable (Context context) { return ConnectionResult.Success; }
		public bool IsUserResolvableError (int errorCode) { return errorCode != ConnectionResult.Success; }
		public Dialog GetErrorDialog (Activity activity, int errorCode, int requestCode)
		{
			var d = new AlertDialog ();
			d.SetTitle ("Google Play services error " + errorCode);
			return d;
		}
	}
}

namespace Android.Gms.Common.Apis
{
	public class Api : Java.Lang.Object { }
	public abstract class PendingResult : Java.Lang.Object { internal class Impl : PendingResult { } }
	public abstract class GoogleApiClient : Java.Lang.Object
	{
		public interface IConnectionCallbacks : Android.Runtime.IJavaObject
		{
			void OnConnected (Bundle connectionHint);
			void OnConnectionSuspended (int cause);
		}
		public interface IOnConnectionFailedListener : Android.Runtime.IJavaObject { void OnConnectionFailed (Android.Gms.Common.ConnectionResult result); }
		class Impl : GoogleApiClient { }
		IConnectionCallbacks callbacks;
		bool connecting;
		public bool IsConnected { get; private set; }
		// Connecting succeeds; the callback arrives on the UI queue, unless Disconnect came first.
		public void Connect ()
		{
			if (IsConnected) return;
			connecting = true;
			World.Post (() => {
				if (!connecting) return;
				connecting = false;
				IsConnected = true;
				callbacks.OnConnected (null);
			}, 0);
		}
		public void Disconnect () { connecting = false; IsConnected = false; }
		public sealed class Builder : Java.Lang.Object
		{
			readonly Impl client = new Impl ();
			/// <summary>
			/// This stub drops the context and the failure listener, so OnConnectionFailed is never
			/// called; the real client reports failed connections through it.
			/// </summary>
			public Builder (Context context, IConnectionCallbacks connectedListener, IOnConnectionFailedListener connectionFailedListener) { client.callbacks = connectedListener; }
			public Builder AddApi (Api api) { return this; }
			public GoogleApiClient Build () { return client; }
		}
	}
}

namespace Android.Gms.Location
{
	public interface ILocationListener : Android.Runtime.IJavaObject { void OnLocationChanged (Android.Locations.Location location); }
	public interface IFusedLocationProviderApi : Android.Runtime.IJavaObject
	{
		Android.Locations.Location GetLastLocation (GoogleApiClient client);
		PendingResult RemoveLocationUpdates (GoogleApiClient client, ILocationListener listener);
		PendingResult RequestLocationUpdates (GoogleApiClient client, LocationRequest request, ILocationListener listener);
	}
	class FusedLocation : Java.Lang.Object, IFusedLocationProviderApi
	{
		public Android.Locations.Location GetLastLocation (GoogleApiClient client) { return World.LastLocation; }
		public PendingResult RemoveLocationUpdates (GoogleApiClient client, ILocationListener listener)
		{
			World.LocationListeners.Remove (listener);
			return new PendingResult.Impl ();
		}
		public PendingResult RequestLocationUpdates (GoogleApiClient client, LocationRequest request, ILocationListener listener)
		{
			if (!World.LocationListeners.Contains (listener)) World.LocationListeners.Add (listener);
			return new PendingResult.Impl ();
		}
	}
	public sealed class LocationRequest : Java.Lang.Object
	{
		public const int PriorityHighAccuracy = 100;
		public const int PriorityBalancedPowerAccuracy = 102;
		public static LocationRequest Create () { return new LocationRequest (); }
		/// <summary>
		/// The interval, fastest interval and priority setters ignore their values here; the real
		/// LocationRequest records them for the provider.
		/// </summary>
		public LocationRequest SetFastestInterval (long millis) { return this; }
		public LocationRequest SetInterval (long millis) { return this; }
		public LocationRequest SetPriority (int priority) { return this; }
	}
	public class LocationServices : Java.Lang.Object
	{
		public static Api API { get; } = new Api ();
		public static IFusedLocationProviderApi FusedLocationApi { get; } = new FusedLocation ();
	}
}

namespace Android.Gms.Maps
{
	public interface IOnMapReadyCallback : Android.Runtime.IJavaObject { void OnMapReady (GoogleMap googleMap); }
	public sealed class CameraUpdate : Java.Lang.Object { }
	public sealed class CameraUpdateFactory : Java.Lang.Object
	{
		public static CameraUpdate NewLatLng (LatLng latLng) { return new CameraUpdate (); }
		public static CameraUpdate NewLatLngBounds (LatLngBounds bounds, int width, int height, int padding) { return new CameraUpdate (); }
		public static CameraUpdate NewLatLngZoom (LatLng latLng, float zoom) { return new CameraUpdate (); }
	}
	public sealed class GoogleMap : Java.Lang.Object
	{
		public interface IOnMarkerClickListener : Android.Runtime.IJavaObject { bool OnMarkerClick (Marker marker); }
		internal readonly List<Marker> markers = new List<Marker> ();
		internal readonly List<Polyline> polylines = new List<Polyline> ();
		internal IOnMarkerClickListener markerClick;
		public bool MyLocationEnabled { get; set; }
		public Marker AddMarker (MarkerOptions options)
		{
			var m = new Marker ("m" + markers.Count, options.position, options.icon);
			markers.Add (m);
			return m;
		}
		public Polyline AddPolyline (PolylineOptions options) { var p = new Polyline { points = options.points.ToList () }; polylines.Add (p); return p; }
		/// <summary>
		/// Both camera calls do nothing in this stub; the real map moves the camera.
		/// </summary>
		public void AnimateCamera (CameraUpdate update) { }
		public void MoveCamera (CameraUpdate update) { }
		public void SetOnMarkerClickListener (IOnMarkerClickListener listener) { markerClick = listener; }
	}
	// The map fragment's view lists the markers for the device to tap.
	public class MapFragment : Fragment
	{
		internal GoogleMap map;
		public void GetMapAsync (IOnMapReadyCallback callback)
		{
			World.Post (() => {
				map = map ?? new GoogleMap ();
				(view as Device.MapView).map = map;
				callback.OnMapReady (map);
			}, 0);
		}
	}
}

namespace Android.Gms.Maps.Model
{
	public sealed class BitmapDescriptor : Java.Lang.Object { internal float hue; }
	public sealed class BitmapDescriptorFactory : Java.Lang.Object
	{
		public const float HueRed = 0f;
		public const float HueCyan = 180f;
		public static BitmapDescriptor DefaultMarker (float hue) { return new BitmapDescriptor { hue = hue }; }
	}
	public sealed class LatLng : Java.Lang.Object
	{
		public LatLng (double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
		public double Latitude { get; private set; }
		public double Longitude { get; private set; }
		public override string ToString () { return Latitude.ToString ("0.#####", System.Globalization.CultureInfo.InvariantCulture) + "," + Longitude.ToString ("0.#####", System.Globalization.CultureInfo.InvariantCulture); }
	}
	public sealed class LatLngBounds : Java.Lang.Object
	{
		public sealed class Builder : Java.Lang.Object
		{
			readonly List<LatLng> points = new List<LatLng> ();
			public Builder () { }
			public Builder Include (LatLng point) { points.Add (point); return this; }
			public LatLngBounds Build ()
			{
				if (points.Count == 0) throw new InvalidOperationException ("no included points");
				// The bounds built here hold no coordinates, whatever points were included; the
				// real builder spans them.
				return new LatLngBounds ();
			}
		}
	}
	public sealed class Marker : Java.Lang.Object
	{
		internal Marker (string id, LatLng position, BitmapDescriptor icon) { Id = id; Position = position; Icon = icon; }
		public string Id { get; private set; }
		public LatLng Position { get; private set; }
		internal BitmapDescriptor Icon { get; private set; }
		public void SetIcon (BitmapDescriptor icon) { Icon = icon; }
	}
	public sealed class MarkerOptions : Java.Lang.Object
	{
		internal LatLng position;
		internal BitmapDescriptor icon;
		public MarkerOptions () { }
		public MarkerOptions InvokeIcon (BitmapDescriptor icon) { this.icon = icon; return this; }
		public MarkerOptions SetPosition (LatLng position) { this.position = position; return this; }
	}
	public sealed class Polyline : Java.Lang.Object { internal List<LatLng> points; }
	public sealed class PolylineOptions : Java.Lang.Object
	{
		internal readonly List<LatLng> points = new List<LatLng> ();
		public PolylineOptions () { }
		public PolylineOptions Add (LatLng point) { points.Add (point); return this; }
		/// <summary>
		/// The colour is ignored here; the real options set the line colour.
		/// </summary>
		public PolylineOptions InvokeColor (int color) { return this; }
	}
}
