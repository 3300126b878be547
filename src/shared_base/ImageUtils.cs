/*
 * Loads images by name and builds Android state-dependent colors and drawables. getImage first
 * resolves a name through the current app's replacements. It then picks a source: a contact's
 * image-mail attachment, a file in the APK assets, or an entry in the current app's dat resources,
 * preferring an _xl variant when the name contains _sm. It returns an ImageInfo holding bytes or a
 * content URI, and ImageInfo.asBitmap decodes that into a Bitmap, downsampling or rescaling for a
 * target width. DummyView exposes View's state sets, which the color-list and drawable builders
 * map to focused or normal colors.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using dradavex.android;

namespace shared_base
{
	/// <summary>
	/// Image source plus decoding settings. When RawImage is set, createStream uses it in
	/// preference to ImageData.
	/// </summary>
	public class ImageInfo
	{
		public ImageInfo(byte[] data = null, bool xlImage = false) { 
			XlImage = xlImage;
			ImageData = data;
		}

		public string Name { get; set; }
		public bool XlImage { get; set; }
		public byte[] ImageData { get; set; }
		public Android.Net.Uri RawImage { get; set; }

		public Bitmap asBitmap(int scaleToWidth = -1, Bitmap.Config config = null) {
			if (config == null) {
				config = Bitmap.Config.Argb8888;
			}

			return doGetAsBitmap(config, scaleToWidth);
		}

		/// <summary>
		/// Opens a new stream on each call, because a bounds-only decode consumes one and the real
		/// decode needs a fresh one. Returns null when neither source is set.
		/// </summary>
		private System.IO.Stream createStream()
		{
			if (RawImage != null) {
				return MainActivity.CURRENT.ContentResolver.OpenInputStream(RawImage);
			} else if (ImageData != null) {
				return new System.IO.MemoryStream(ImageData);
			} else {
				return null;
			}
		}

		/// <summary>
		/// Picks the largest power of two that keeps both halved dimensions above the request.
		/// Example: a 4000x3000 image requested at 500x375 halves to 2000x1500. The loop doubles 1
		/// to 2 (2000&gt;500, 1500&gt;375), then to 4 (1000&gt;500, 750&gt;375), and stops because
		/// 500 is not above 500, giving 4.
		/// </summary>
		public static int calculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
		{
			// Raw height and width of image
			int height = options.OutHeight;
			int width = options.OutWidth;
			int inSampleSize = 1;

			if (height > reqHeight || width > reqWidth) {

				// Calculate ratios of height and width to requested height and width
				int halfHeight = height / 2;
				int halfWidth = width / 2;

				// Calculate the largest inSampleSize value that is a power of 2 and keeps both
				// height and width larger than the requested height and width.
				while ((halfHeight / inSampleSize) > reqHeight && (halfWidth / inSampleSize) > reqWidth) {
					inSampleSize *= 2;
				}
			}

			return inSampleSize;
		}

		private Bitmap doGetAsBitmap(Bitmap.Config config, int scaleToWidth = -1) {
			// Content URIs get a 320-pixel target width by default, so they always take the
			// downsampling path.
			if (RawImage != null && scaleToWidth == -1) {
				scaleToWidth = 320;
			}

			using (BitmapFactory.Options options = new BitmapFactory.Options())
			{
				options.InPurgeable = true;
				options.InPreferredConfig = config;

				// Every branch inside this block returns, so the InDensity setting below applies
				// only when no target width is set.
				if (scaleToWidth > 0) {
					// probe for dimensions BEFORE constructing the image
					options.InScaled = false;
					using (System.IO.Stream stream = createStream()) {
						if (RawImage != null) {
							options.InJustDecodeBounds = true;
							Bitmap imgProbe = BitmapFactory.DecodeStream(stream, null, options);
							float currW = options.OutWidth;
							float currH = options.OutHeight;
							// For URIs the requested size equals the target size, so only whole
							// powers of two are applied. Example: 3200x2400 at width 320 gives
							// scale 0.1 and a request of 320x240. calculateInSampleSize returns 8,
							// and the decode yields 400x300, which is not scaled down further.
							float scale = scaleToWidth / currW;

							options.InSampleSize = calculateInSampleSize(options, (int)(scale * currW), (int)(scale * currH));

							// re-run decode but at proper inSampleSize
							options.InJustDecodeBounds = false;
							using (System.IO.Stream decodeStream = createStream()) {
								return BitmapFactory.DecodeStream(decodeStream, null, options);
							}
						} else {
							options.InJustDecodeBounds = true;
							Bitmap imgProbe = BitmapFactory.DecodeStream(stream, null, options);
							float currW = options.OutWidth;
							float currH = options.OutHeight;
							// Scale can shrink or enlarge the image, and the cap below allows at
							// most double size. Example: a 160-wide image with target width 480
							// gives 3, capped to 2, so the result is 320 wide.
							float scale = scaleToWidth / currW;

							// prevent upscaling; we want it to look legible
							scale = Math.Min(scale, 2);

							// re-run decode but at proper density
							options.InJustDecodeBounds = false;
							using (System.IO.Stream decodeStream = createStream()) {
								// This equality holds only when the target width equals the image
								// width. Any other value decodes and then resamples.
								if (scale == 1) {
									return BitmapFactory.DecodeStream(decodeStream, null, options);
								} else {
									// AND apply desired scale
									using (Bitmap small = BitmapFactory.DecodeStream(decodeStream, null, options)) {
										Bitmap big = Bitmap.CreateScaledBitmap(small, (int)(scale * currW), (int)(scale * currH), true);
										// The resampled bitmap is tagged with the display density
										// so that it is drawn at its pixel size.
										big.Density = (int)MainActivity.CURRENT.Resources.DisplayMetrics.DensityDpi;
										return big;
									}
								}
							}
						}
					}
				}

				options.InDensity = XlImage ? 240 : 160;

				using (System.IO.Stream stream = createStream()) {
					return BitmapFactory.DecodeStream(stream, null, options);
				}
			}
		}
	}

	public class DummyView : View
	{
		/// <summary>
		/// View's state-set constants are protected, so only a subclass can read them. The static
		/// constructor copies each one into these public arrays for the drawable builders.
		/// </summary>
		public static int[] _PRESSED_ENABLED_STATE_SET;
		public static int[] _ENABLED_FOCUSED_STATE_SET;
		public static int[] _PRESSED_SELECTED_STATE_SET;
		public static int[] _PRESSED_FOCUSED_STATE_SET;
		public static int[] _FOCUSED_STATE_SET;
		public static int[] _SELECTED_STATE_SET;
		public static int[] _ENABLED_STATE_SET;
		public static int[] _EMPTY_STATE_SET;

		private DummyView() : base(null) {
		}

		static DummyView() {
			_PRESSED_ENABLED_STATE_SET = new int[PressedEnabledStateSet.Count];
			PressedEnabledStateSet.CopyTo(_PRESSED_ENABLED_STATE_SET, 0);
			_ENABLED_FOCUSED_STATE_SET = new int[EnabledFocusedStateSet.Count];
			EnabledFocusedStateSet.CopyTo(_ENABLED_FOCUSED_STATE_SET, 0);
			_PRESSED_SELECTED_STATE_SET = new int[PressedSelectedStateSet.Count];
			PressedSelectedStateSet.CopyTo(_PRESSED_SELECTED_STATE_SET, 0);
			_PRESSED_FOCUSED_STATE_SET = new int[PressedFocusedStateSet.Count];
			PressedFocusedStateSet.CopyTo(_PRESSED_FOCUSED_STATE_SET, 0);
			_FOCUSED_STATE_SET = new int[FocusedStateSet.Count];
			FocusedStateSet.CopyTo(_FOCUSED_STATE_SET, 0);
			_SELECTED_STATE_SET = new int[SelectedStateSet.Count];
			SelectedStateSet.CopyTo(_SELECTED_STATE_SET, 0);
			_ENABLED_STATE_SET = new int[EnabledStateSet.Count];
			EnabledStateSet.CopyTo(_ENABLED_STATE_SET, 0);
			_EMPTY_STATE_SET = new int[EmptyStateSet.Count];
			EmptyStateSet.CopyTo(_EMPTY_STATE_SET, 0);
		}
	}

	public class ImageUtils
	{
		public ImageUtils ()
		{
		}

		public static bool isTablet(Context context) {
			return (context.Resources.Configuration.ScreenLayout
				& Android.Content.Res.ScreenLayout.SizeMask)
					>= Android.Content.Res.ScreenLayout.SizeLarge;
		}

		public static int deviceUnits(int independentSize) {
			return (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, independentSize,
				MainActivity.CURRENT.Resources.DisplayMetrics);
		}

		/// <summary>
		/// Places top in the bottom-right corner, inset by rightmargin on both axes. Example: a
		/// 100x100 bottom, a 20x20 top and a margin of 5 draw top at (75, 75). The result uses RGB
		/// 565, so it has no alpha channel.
		/// </summary>
		public static Bitmap overlay(Bitmap bottom, Bitmap top, int rightmargin) {
			Bitmap bmOverlay = Bitmap.CreateBitmap(bottom.Width, bottom.Height, Bitmap.Config.Rgb565);
			using (Canvas canvas = new Canvas(bmOverlay))
			{
				using (Paint paint = new Paint())
				{
					canvas.DrawBitmap(bottom, 0, 0, paint); 
					canvas.DrawBitmap(top, bottom.Width - top.Width - rightmargin, bottom.Height - top.Height - rightmargin, paint);
					return bmOverlay;
				}
			}
		}

		public static int getPreferredListItemHeight(Context context) {
			using (Android.Util.TypedValue value = new Android.Util.TypedValue())
			{
				bool found = context.Theme.ResolveAttribute(Android.Resource.Attribute.ListPreferredItemHeight, value, true);
				return found ? (int)value.GetDimension(context.Resources.DisplayMetrics) : GuiView.FortyFourDip;
			}
		}

		public static ImageInfo getImage(String name) {
			if (AppModel.CurrentApp != null && AppModel.CurrentApp.hasImageReplacement(name)) {
				name = AppModel.CurrentApp.getImageReplacement(name);
			}

			// Starts as the not-found image, so every early return still carries displayable
			// bytes.
			ImageInfo ret = new ImageInfo(Setup.IMAGE_NOT_FOUND);
			ret.Name = name;

			if (name == null) {
				AppModel.log("null icon name provided!");
				return ret;
			}

			if (name.StartsWith("imagemail://")) { // special case of imagemails with different scheme
				name = name.Substring("imagemail://".Length);

				// The expected form after the scheme is contact:guid. The name is split on ':' and
				// the first two parts are used.
				String[] parts = name.Split(':');
				String contactName = parts[0];
				String imageGuid = parts[1];

				EmailInfoModel info = EmailInfos.lookup(AppModel.CurrentApp.getID(), contactName);
				object img = info.getImageByID(imageGuid);
				if (img != null) {
					// ImageData stays the not-found image. RawImage is set only when the lookup
					// returns a Uri, and createStream prefers it.
					ret.RawImage = img as Android.Net.Uri;
				}

				return ret;
			}

			String appID = AppModel.CurrentApp.getID();
			// A name containing _sm. asks for the _xl. variant first; for example, icon_sm.png
			// tries icon_xl.png before icon_sm.png.
			bool wantsXl = name.Contains("_sm.");

			bool hasXlResources = true;
			if (name.StartsWith("internal:")) {
				name = name.Substring("internal:".Length);

				// we can't switch intertwined app_default icons when internationalized, so let's do it here:
				if (AppModel.CurrentApp != null && AppModel.CurrentApp.hasImageReplacement(name)) {
					return getImage(AppModel.CurrentApp.getImageReplacement(name));
				}

				System.IO.Stream stream = null;
				AssetManager manager = MainActivity.CURRENT.Assets;
				List<string> path = new List<string>();
				// The _xl variant is used only if its name appears in this listing. The plain name
				// is opened without a check.
				string[] fileList = manager.List("/");
				foreach (string file in fileList) {
					path.Add(file);
				}

				if (wantsXl && hasXlResources) {
					string nameXL = name.Replace("_sm.", "_xl.");
					// since we don't know what's legal and where, let's scan for this file anywhere
					if (path.Contains(nameXL)) {
						using (stream = manager.Open(nameXL, Android.Content.Res.Access.Buffer))
						{
							System.IO.MemoryStream msXl = new System.IO.MemoryStream();
							stream.CopyTo(msXl, 4096);

							ret.ImageData = msXl.GetBuffer();
							ret.XlImage = true;
							return ret;
						}
					}
				}

				using (stream = manager.Open(name, Android.Content.Res.Access.Buffer))
				{
					System.IO.MemoryStream ms = new System.IO.MemoryStream();
					stream.CopyTo(ms, 4096);

					ret.ImageData = ms.GetBuffer();
					ret.XlImage = false;
					return ret;
				}
			}

			// Dat lookup order: the _xl variant wins when any dat holds it, then the plain name,
			// then the not-found image.
			if (wantsXl && hasXlResources) {
				String nameXl = name.Replace("_sm.", "_xl.");
				ret.ImageData = getImageData(nameXl);
				ret.XlImage = true;
				if (ret.ImageData != null) {
					return ret;
				}
			}
			ret.ImageData = getImageData(name);
			ret.XlImage = false;
			if (ret.ImageData != null) {
				return ret;
			}
			ret.ImageData = Setup.IMAGE_NOT_FOUND;
			return ret;
		}

		/// <summary>
		/// Dat entries store images under a .i extension, so .jpg and .png in all-lower or
		/// all-upper case are rewritten; for example, icon.png becomes icon.i. The first of the
		/// current app's dat resources that holds the entry supplies the bytes. A null result means
		/// none does.
		/// </summary>
		private static byte[] getImageData(string name)
		{
			name = name.Replace(".jpg", ".i");
			name = name.Replace(".png", ".i");
			name = name.Replace(".JPG", ".i");
			name = name.Replace(".PNG", ".i");

			foreach (DatResource resource in State.getState().getDatResourcesForCurrentApp()) {
				int len = resource.getFileLength(name);
				if (len < 0) {
					continue;
				}
				return resource.getFile(name);
			}

			return null;
		}

		public static ColorStateList createColorStateList(Color normal, Color focused)
		{
			// ColorStateList uses the first state set that matches, so the specific sets come
			// first and the empty set comes last as a catch-all.
			int[][] states = new int[][] {
				DummyView._PRESSED_ENABLED_STATE_SET,
				DummyView._ENABLED_FOCUSED_STATE_SET,
				DummyView._PRESSED_SELECTED_STATE_SET,
				DummyView._PRESSED_FOCUSED_STATE_SET,
				DummyView._FOCUSED_STATE_SET,
				DummyView._SELECTED_STATE_SET,
				DummyView._ENABLED_STATE_SET,
				DummyView._EMPTY_STATE_SET
			};

			int nc = normal.ToArgb();
			int fc = focused.ToArgb();

			// The six pressed, focused or selected sets get the focused color. Plain enabled and
			// the empty set get the normal color.
			int[] colors = new int[] {
				fc,
				fc,
				fc,
				fc,
				fc,
				fc,
				nc,
				nc
			};

			return new ColorStateList(states, colors);
		}

		public static Drawable createGradientDrawable(Android.Graphics.Color c)
		{
			return createGradientDrawable(c, c);
		}

		public static Drawable createGradientDrawable(Android.Graphics.Color[] c)
		{
			return createGradientDrawable(c[0], c[1]);
		}

		public static Drawable createGradientDrawable(Android.Graphics.Color bgColorBegin, Android.Graphics.Color bgColorEnd)
		{
			using (ColorDrawable focus = new ColorDrawable(Android.Graphics.Color.Transparent))
			{
				// Equal colors give a flat ColorDrawable, and different colors give a
				// top-to-bottom gradient. The focused state is transparent in both cases.
				if (bgColorBegin == bgColorEnd) {
					using (ColorDrawable color = new ColorDrawable(bgColorBegin))
					{
						return createStateDrawable(color, focus);
					}
				} else {
					using (GradientDrawable grad = new GradientDrawable(GradientDrawable.Orientation.TopBottom,
						new int[] { (int)bgColorBegin, (int)bgColorEnd }))
					{
						grad.SetDither(true);
						return createStateDrawable(grad, focus);
					}
				}
			}
		}

		public static Drawable createStateDrawable(Android.Graphics.Color normalColor, Android.Graphics.Color focusColor)
		{
			using (ColorDrawable normal = new ColorDrawable(normalColor))
			{
				using (ColorDrawable focus = new ColorDrawable(focusColor))
				{
					return createStateDrawable(normal, focus);
				}
			}
		}

		public static Drawable createStateDrawable(Drawable normal, Drawable focus)
		{
			// Uses the same order and color split as createColorStateList. StateListDrawable also
			// takes the first matching state, so the empty set must stay last.
			StateListDrawable states = new StateListDrawable();
			states.AddState(DummyView._PRESSED_ENABLED_STATE_SET, focus);
			states.AddState(DummyView._ENABLED_FOCUSED_STATE_SET, focus);
			states.AddState(DummyView._PRESSED_SELECTED_STATE_SET, focus);
			states.AddState(DummyView._PRESSED_FOCUSED_STATE_SET, focus);

			states.AddState(DummyView._FOCUSED_STATE_SET, focus);
			states.AddState(DummyView._SELECTED_STATE_SET, focus);
			states.AddState(DummyView._ENABLED_STATE_SET, normal);
			states.AddState(DummyView._EMPTY_STATE_SET, normal);

			return states;
		}
	}
}
