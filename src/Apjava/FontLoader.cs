using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.Graphics;

namespace Apjava
{
	/// <summary>
	/// Typefaces from the app's assets, each loaded once.
	/// </summary>
	public class FontLoader
	{
		private static Dictionary<string, Typeface> fonts = new Dictionary<string, Typeface> ();

		/// <summary>
		/// The font at the asset path fontName, or fallback when the assets do not hold it.
		/// </summary>
		public static Typeface LoadFont (AssetManager assets, string fontName, Typeface fallback)
		{
			lock (fonts) {
				if (!fonts.ContainsKey (fontName)) {
					try {
						fonts [fontName] = Typeface.CreateFromAsset (assets, fontName);
					} catch (Exception) {
						fonts [fontName] = null;
					}
				}
				return fonts [fontName] ?? fallback;
			}
		}
	}
}
