/*
 * Wraps a GoogleApiClient using the fused location API and writes device positions into
 * State.CurrentLocation. start begins connecting, and the client later calls OnConnected.
 * OnConnected publishes the last known position, if any, and subscribes this object to updates.
 * OnLocationChanged then converts each fix to a PointInSpace on the UI thread. stop unsubscribes
 * and disconnects, and the started flag makes repeated start or stop calls no-ops.
 */
using shared_base;
using System;

using Android.App;
using Android.Gms.Common.Apis;
using Android.Gms.Common;
using Android.Gms.Location;
using Android.Locations;
using Android.OS;
using Android.Runtime;

namespace dradavex.android
{
	public class PlayLocation : Java.Lang.Object, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener, ILocationListener
	{
		public PlayLocation(Activity activity, bool veryGoodAccuracy = false)
		{
			this.activity = activity;
			this.started = false;
			this.Client = new GoogleApiClient.Builder(activity, this, this)
			   .AddApi(LocationServices.API).Build();
			
			// The accuracy flag picks both priority and timing. For example, true gives high
			// accuracy with a 30000 ms interval.
			this.Request = LocationRequest.Create();
			this.Request.SetPriority(veryGoodAccuracy ? LocationRequest.PriorityHighAccuracy : LocationRequest.PriorityBalancedPowerAccuracy);
			this.Request.SetInterval(veryGoodAccuracy ? 1000 * 30 : 1000 * 60 * 30); // every 30 seconds, or every 30 minutes;
			this.Request.SetFastestInterval(veryGoodAccuracy ? 1000 * 5 : 1000 * 60); // never faster than 5 seconds or one minute
		}
		private Activity activity;
		/// <summary>
		/// Set by start and cleared by stop, so neither acts twice in a row.
		/// </summary>
		private bool started;

		public GoogleApiClient Client { get; private set; }
		public LocationRequest Request { get; private set; }

		public void start()
		{
			if(!this.started)
			{
				this.started = true;

				// Connect only begins connecting; the location work happens later in OnConnected.
				if (!this.Client.IsConnected)
				{
					this.Client.Connect();
				}
				AppModel.log("connected location client");				
			}
		}
		/// <summary>
		/// Stops updates before disconnecting, because removing updates needs a connected client.
		/// Disconnecting a client that is still connecting cancels it, so OnConnected does not follow.
		/// </summary>
		public void stop()
		{
			if(this.started)
			{
				this.started = false;
				if (this.Client.IsConnected)
				{
					LocationServices.FusedLocationApi.RemoveLocationUpdates(this.Client, this);
				}
				this.Client.Disconnect();
				AppModel.log("disconnected location client");
			}
		}
		public void OnConnected(Bundle connectionHint)
		{
			AppModel.log("location callback OnConnected");
			// Returns null when no fix is known yet, which is logged and skipped.
			Android.Locations.Location location = LocationServices.FusedLocationApi.GetLastLocation(this.Client);
            if (location == null)
            {
                AppModel.log("unknown last location");
            }
            else
            {
                AppModel.log("known last location!");
                // Copied to shared state on the UI thread, as OnLocationChanged also does.
                this.activity.RunOnUiThread(() => {
                    shared_base.State.CurrentLocation = new shared_base.PointInSpace(location.Latitude, location.Longitude, 0.0);
                });
            }
			// Updates are requested only once connected; this object is the listener that receives
			// them.
			LocationServices.FusedLocationApi.RequestLocationUpdates(this.Client, this.Request, this);
		}

		/// <summary>
		/// Suspension and failure are only logged; nothing here retries.
		/// </summary>
		public void OnConnectionSuspended(int cause)
		{
			AppModel.log("OnConnectionSuspended " + cause);
		}

		public void OnConnectionFailed(ConnectionResult result)
		{
			AppModel.log("OnConnectionFailed " + result.ErrorCode);
		}

		public void OnLocationChanged(Android.Locations.Location location)
		{
			this.activity.RunOnUiThread(() =>
			{
				// Altitude is fixed at 0.0. Accuracy is copied only when the fix reports one.
				PointInSpace point = new PointInSpace(location.Latitude, location.Longitude, 0.0);
				point.HasAccuracy = location.HasAccuracy;
				if (point.HasAccuracy)
				{
					point.Accuracy = location.Accuracy;
				}				
				if(Setup.DEV_APP) Toast.toast("Location change! " + location.Latitude + " - " + location.Longitude + " " + location.Accuracy , false);					
				State.CurrentLocation = point;
			});
		}
	}
}
