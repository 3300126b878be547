/*
 * A splash view: a black frame with the splash image scaled to the display and a progress bar at
 * the top. The image is decoded twice: once for bounds only, to work out a sample size from the
 * display size, and again for real with that sample size. setProgress clamps and throttles updates
 * and posts each change to the view's UI thread, so MainActivity's loading task can call it from
 * the background.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using shared_base;
using Point = Android.Graphics.Point;

namespace dradavex.android
{
	public class AndroidSplash: FrameLayout, ProgressReceiver
	{
		private ProgressBar progressBar;
		/// <summary>
		/// Starting at -1 means the first progress of 1 or more passes the +2 threshold; a progress
		/// of 0 never updates the bar.
		/// </summary>
		private int lastProgressChange = -1;

		public AndroidSplash (global::Android.App.Activity activity) :
			base (activity)
		{   
			SetBackgroundColor (Color.Black);
			using (ImageView iv = new ImageView (activity)) {
				iv.SetAdjustViewBounds (true);
				iv.SetScaleType (ImageView.ScaleType.FitCenter);
				Display display = activity.WindowManager.DefaultDisplay;
				using (Point size = new Point ()) {
					display.GetSize (size);
					int displayWidth = size.X;
					int displayHeight = size.Y;
			
					/** SCALE APPROACH */
					using (BitmapFactory.Options dbo = new BitmapFactory.Options ()) {
						dbo.InJustDecodeBounds = true; // important so we do not load the actual image
						dbo.InScaled = false;
						BitmapFactory.DecodeResource (activity.Resources, Resource.Drawable.splash, dbo);
						float height = dbo.OutHeight;
						float width = dbo.OutWidth;

						// The sample size comes from the bounds-only decode and the display size,
						// so the full decode loads a smaller bitmap.
						int inSampleSize = ImageInfo.calculateInSampleSize (dbo, displayWidth, displayHeight);
						if (Setup.DEV_APP) {
							AppModel.log ("dradavex: height '" + height + "'");
							AppModel.log ("dradavex: displayHeight '" + displayHeight + "'");
							AppModel.log ("dradavex: width '" + width + "'");
							AppModel.log ("dradavex: displayWidth '" + displayWidth + "'");
							AppModel.log ("dradavex: inSampleSize is '" + inSampleSize + "'");
						}
						dbo.InSampleSize = inSampleSize;

						// Decode bitmap with inSampleSize set
						dbo.InJustDecodeBounds = false;
						// RGB565 uses 2 bytes per pixel instead of the 4 used by ARGB8888.
						dbo.InPreferredConfig = Bitmap.Config.Rgb565;

						using (Bitmap resizedSplashBackground = BitmapFactory.DecodeResource (activity.Resources, Resource.Drawable.splash, dbo)) {
							// base image
							iv.SetImageBitmap (resizedSplashBackground);
							using (LayoutParams ivp = new FrameLayout.LayoutParams (FrameLayout.LayoutParams.FillParent, FrameLayout.LayoutParams.FillParent)) {
								this.AddView (iv, ivp);
							}

							// The bar is inflated with no parent, so its layout comes from pgp.
							progressBar = (ProgressBar)LayoutInflater.From (activity).Inflate (Resource.Layout.DefaultProgressBar, null);
							progressBar.Indeterminate = true;
							progressBar.Max = 100;
							using (LayoutParams pgp = new LayoutParams (FrameLayout.LayoutParams.FillParent, FrameLayout.LayoutParams.WrapContent)) {
								pgp.Gravity = GravityFlags.Top;
								this.AddView (progressBar, pgp);
							}
						}
					}
				}
			}
		}

		public void setProgress (int progress)
		{
			progress = progress < 0 ? 0 : progress;
			progress = progress > 100 ? 100 : progress;
			// The bar spins at 0, 1 and 100. Value updates need a rise of at least 2 over the last
			// shown value: after 49, 50 is skipped and 51 is shown.
			bool indeterminate = progress <= 1 || progress == 100;

			if (progressBar.Indeterminate != indeterminate) {
				Post (() => {
					progressBar.Indeterminate = indeterminate;
				});
			}

			if (progress >= lastProgressChange + 2) {
				lastProgressChange = progress;
				Post (() => {
					progressBar.Progress = progress;
				});
			}
		}
	}
}
