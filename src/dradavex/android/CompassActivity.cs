/*
 * Shows a full-screen arrow that points from the device's location toward the point of the page
 * whose id comes in the intent. OnCreate starts location updates and builds CompassFrameLayout,
 * which listens to the orientation sensor. On each sensor event the layout may take a better
 * location fix, recompute the target's bearing, and rotate the image by bearing minus heading. A
 * tap anywhere closes the activity. Location updates follow OnCreate/OnResume and OnPause/OnStop;
 * the sensor listener is added in OnResume and removed in OnStop.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace dradavex.android
{
	[Activity(Label = "", Theme = "@android:style/Theme.Translucent.NoTitleBar.Fullscreen", ExcludeFromRecents = true)]
	public class CompassActivity : Activity
	{
		public static string COMPASS_ID_KEY = "comapss_id";

		private SensorManager mSensorManager;
		private float[] mValues;
		private CompassFrameLayout compassFrameLayout;

		private shared_base.PointInSpace poi;
		private PlayLocation playLocation;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			this.playLocation = new PlayLocation(this, true);
			playLocation.start();

			this.mSensorManager = (SensorManager)GetSystemService(Context.SensorService);
			// Without this id no content view is set, so the translucent activity shows nothing.
			string id = Intent.GetStringExtra(COMPASS_ID_KEY);
			if (id != null)
			{
				shared_base.PageModel pm = shared_base.AppModel.CurrentApp.lookupView(id);
				this.poi = pm.getPoint();

				compassFrameLayout = new CompassFrameLayout(this);
				SetContentView(this.compassFrameLayout);
			}
		}

		protected override void OnPause()
		{
			playLocation.stop();

			base.OnPause();
		}

		protected override void OnResume()
		{
			base.OnResume();

			playLocation.start();
			if (this.mSensorManager != null)
			{
				// Values[0] of the orientation sensor is the heading in degrees that
				// OnSensorChanged subtracts.
				Sensor sensor = mSensorManager.GetDefaultSensor(SensorType.Orientation);
				mSensorManager.RegisterListener(this.compassFrameLayout, sensor, SensorDelay.Ui);
			}
		}

		protected override void OnStop()
		{
			playLocation.stop();

			if (this.mSensorManager != null)
			{
				mSensorManager.UnregisterListener(this.compassFrameLayout);
			}
			base.OnStop();
		}

		private class CompassFrameLayout : FrameLayout, ISensorEventListener
		{
			private ImageView imageView;
			private CompassActivity compassActivity;
			/// <summary>
			/// The fix the current bearing was computed from; a later fix replaces it only if it is
			/// more accurate, or if its Accuracy is below 8.
			/// </summary>
			private shared_base.PointInSpace lastKnownReasonableLocation;

			public CompassFrameLayout(CompassActivity compassActivity) : base(compassActivity)
			{
				this.compassActivity = compassActivity;
				lastKnownReasonableLocation = shared_base.State.CurrentLocation;
				if (lastKnownReasonableLocation != null) compassActivity.poi.updateBearing(lastKnownReasonableLocation);
				this.Click += (sender, e) =>
				{
					compassActivity.Finish();
				};

				// Uses the app's own compass icon when one is configured, otherwise the built-in
				// arrow image.
				shared_base.ImageInfo ii = shared_base.AppModel.CurrentApp.hasCompassIcon() ? shared_base.ImageUtils.getImage(shared_base.AppModel.CurrentApp.getCompassIcon()) :
					shared_base.ImageUtils.getImage("internal:arrow.png");

				imageView = new ImageView(compassActivity);
				imageView.SetScaleType(ImageView.ScaleType.FitCenter);
				using (Bitmap bitmap = ii.asBitmap(-1, null))
				{
					imageView.SetImageBitmap(bitmap);
					DisplayMetrics displaymetrics = new DisplayMetrics();
					compassActivity.WindowManager.DefaultDisplay.GetMetrics(displaymetrics);
					// The image is shown square at the smallest of its width, its height and the
					// screen width; for example, an 800x600 bitmap on a 540-pixel-wide screen is
					// shown at 540x540.
					int imageSize = Math.Min(bitmap.Width, bitmap.Height);
					imageSize = Math.Min(imageSize, displaymetrics.WidthPixels);
					imageView.SetMaxWidth(imageSize);
					imageView.SetMaxHeight(imageSize);
					using (LayoutParams lp = new FrameLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent))
					{
						lp.Gravity = GravityFlags.Center;
						lp.Width = imageSize;
						lp.Height = imageSize;
						AddView(imageView, lp);
					}
				}
			}

			public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
			{
			}

			public void OnSensorChanged(SensorEvent e)
			{
				compassActivity.mValues = e.Values.ToArray();

				// Until a fix exists, the first available location is taken, whatever its
				// accuracy.
				if (lastKnownReasonableLocation == null)
				{
					lastKnownReasonableLocation = shared_base.State.CurrentLocation;
					if (lastKnownReasonableLocation != null) compassActivity.poi.updateBearing(lastKnownReasonableLocation);
				}

				shared_base.PointInSpace loc = shared_base.State.CurrentLocation;
				if (lastKnownReasonableLocation != null && loc != null && lastKnownReasonableLocation.HasAccuracy && loc.HasAccuracy && loc.Accuracy < lastKnownReasonableLocation.Accuracy)
				{
					//better measurement than we had
					lastKnownReasonableLocation = loc;
					compassActivity.poi.updateBearing(lastKnownReasonableLocation);
				}
				else if (loc != null && loc.HasAccuracy && loc.Accuracy < 8)
				{
					//else check if the standard accuracy is good enough anyway!
					lastKnownReasonableLocation = loc;
					compassActivity.poi.updateBearing(lastKnownReasonableLocation);
				}

				if (lastKnownReasonableLocation != null)
				{
					// Subtracting the heading and adding the bearing keeps the arrow on the target
					// as the device turns; for example, heading 30 and bearing 90 rotate the image
					// 60 degrees clockwise.
					float rotate = -compassActivity.mValues[0] + (float)compassActivity.poi.Bearing;
					imageView.Rotation = rotate;
				}
			}

		}
	}
}
