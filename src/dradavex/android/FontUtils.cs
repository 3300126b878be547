/*
 * Supplies text sizes and typefaces for header, subheader and content text from the current app's
 * settings. Each size is the app's factor for that level times a fixed base of 20, 16 or 14. Each
 * typeface is the platform default when the configured name is "system"; otherwise
 * FontLoader.LoadFont gets MainActivity.CURRENT's assets, the name and the matching default
 * typeface. Settings are read again on every call.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Graphics;
using Java.Lang;
using Android.Webkit;
using com.dradavex.ruegenapp;
using Com.Dlazaro66.Wheelindicatorview;
using Android.Telephony;
using Android.Media;
using Android.Provider;
using Java.IO;
using Android.Speech;
using Android.Hardware;
using Java.Interop;
using Android.Gms.Maps;
using ZXing.Net.Mobile.Android;
using SimpleFileDialog;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Hardware.Usb;
using Android.Support.V4.Graphics;
using Android.Support.V4.View;
using Apjava;
using Com.Tonicartos.Widget.Stickygridheaders;
using shared_base;

namespace dradavex.android
{
	public class FontUtils
	{
		private static float defaultSystemFontSizeHeader;
		private static float defaultSystemFontSizeSubheader;
		private static float defaultSystemFontSizeContent;

		/// <summary>
		/// Base sizes before scaling; for example, a header factor of 1.5 gives 30.
		/// </summary>
		static FontUtils()
		{
			defaultSystemFontSizeContent = 14;
			defaultSystemFontSizeSubheader = 16;
			defaultSystemFontSizeHeader = 20;
		}

		public static float getFontSizeHeader()
		{
			return AppModel.CurrentApp.getFontFactorHeader() * defaultSystemFontSizeHeader;
		}

		public static float getFontSizeSubheader()
		{
			return AppModel.CurrentApp.getFontFactorSubheader() * defaultSystemFontSizeSubheader;
		}

		public static float getFontSizeContent()
		{
			return AppModel.CurrentApp.getFontFactorContent() * defaultSystemFontSizeContent;
		}

		public static Typeface headerFont()
		{
			string headerFont = AppModel.CurrentApp.getFontHeader();
			// The match against "system" is case-sensitive, so a name such as "System" goes to
			// FontLoader.
			return headerFont.Equals("system") ? Typeface.DefaultBold : FontLoader.LoadFont(MainActivity.CURRENT.Assets, headerFont, Typeface.DefaultBold);
		}

		public static Typeface subheaderFont()
		{
			string subheaderFont = AppModel.CurrentApp.getFontSubheader();
			return subheaderFont.Equals("system") ? Typeface.DefaultBold : FontLoader.LoadFont(MainActivity.CURRENT.Assets, subheaderFont, Typeface.DefaultBold);
		}

		public static Typeface contentFont()
		{
			string contentFont = AppModel.CurrentApp.getFontContent();
			// Plain content text uses Typeface.Default, where the header, subheader and bold
			// variants use Typeface.DefaultBold.
			return contentFont.Equals("system") ? Typeface.Default : FontLoader.LoadFont(MainActivity.CURRENT.Assets, contentFont, Typeface.Default);
		}

		public static Typeface contentBoldFont()
		{
			string contentBoldFont = AppModel.CurrentApp.getFontContentBold();
			return contentBoldFont.Equals("system") ? Typeface.DefaultBold : FontLoader.LoadFont(MainActivity.CURRENT.Assets, contentBoldFont, Typeface.DefaultBold);
		}

		/// <summary>
		/// Created on the first call of contentItalicFont and reused after that.
		/// </summary>
		static Typeface defaultItalic;

		public static Typeface contentItalicFont()
		{
			if (defaultItalic == null)
			{
				defaultItalic = Typeface.DefaultFromStyle(TypefaceStyle.Italic);
			}

			string contentItalicFont = AppModel.CurrentApp.getFontContentItalic();
			return contentItalicFont.Equals("system") ? defaultItalic : FontLoader.LoadFont(MainActivity.CURRENT.Assets, contentItalicFont, defaultItalic);
		}
	}
}
