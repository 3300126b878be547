// Stands in for Mono.Android's Android.Graphics and Android.Graphics.Drawables: sizes only, no pixels.
using System;
using System.IO;
using Device;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;
		public Color (int argb) { this.argb = argb; }
		public int ToArgb () { return argb; }
		public static Color Argb (int alpha, int red, int green, int blue) { return new Color ((alpha << 24) | (red << 16) | (green << 8) | blue); }
		public static Color Black { get { return new Color (unchecked((int)0xFF000000)); } }
		public static Color Gray { get { return new Color (unchecked((int)0xFF888888)); } }
		public static Color Red { get { return new Color (unchecked((int)0xFFFF0000)); } }
		public static Color Transparent { get { return new Color (0); } }
		public static Color White { get { return new Color (-1); } }
		public static Color ParseColor (string s)
		{
			uint v = Convert.ToUInt32 (s.TrimStart ('#'), 16);
			// Only hex strings parse here; the real ParseColor also accepts colour names such as
			// "red".
			return new Color ((int)(s.Length <= 7 ? v | 0xFF000000 : v));
		}
		public static implicit operator int (Color c) { return c.argb; }
		public static bool operator == (Color a, Color b) { return a.argb == b.argb; }
		public static bool operator != (Color a, Color b) { return a.argb != b.argb; }
		public override bool Equals (object o) { return o is Color && ((Color)o).argb == argb; }
		public override int GetHashCode () { return argb; }
		public override string ToString () { return "#" + ((uint)argb).ToString ("X8"); }
	}

	public sealed class Bitmap : Java.Lang.Object
	{
		public sealed class CompressFormat : Java.Lang.Object
		{
			public static CompressFormat Jpeg { get; } = new CompressFormat ();
		}
		public sealed class Config : Java.Lang.Object
		{
			public static Config Argb8888 { get; } = new Config ();
			public static Config Rgb565 { get; } = new Config ();
		}
		internal Bitmap (int w, int h) { Width = w; Height = h; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public int Density { get; set; } = 160;
		/// <summary>
		/// The config is ignored; only the size is kept.
		/// </summary>
		public static Bitmap CreateBitmap (int width, int height, Config config) { return new Bitmap (width, height); }
		public static Bitmap CreateScaledBitmap (Bitmap src, int dstWidth, int dstHeight, bool filter) { return new Bitmap (dstWidth, dstHeight); }
		// Writes a JPEG header that carries the size (SOI, SOF0 with height and width, EOI): no pixel data.
		public bool Compress (CompressFormat format, int quality, Stream stream)
		{
			// The format and quality are ignored and no pixels are encoded, unlike the real
			// Compress.
			byte[] b = { 0xFF, 0xD8, 0xFF, 0xC0, 0, 11, 8, (byte)(Height >> 8), (byte)Height, (byte)(Width >> 8), (byte)Width, 1, 1, 0x11, 0, 0xFF, 0xD9 };
			stream.Write (b, 0, b.Length);
			return true;
		}
	}

	public class BitmapFactory : Java.Lang.Object
	{
		public class Options : Java.Lang.Object
		{
			public Bitmap.Config InPreferredConfig { get; set; }
			public bool InJustDecodeBounds { get; set; }
			public bool InPurgeable { get; set; }
			public bool InScaled { get; set; } = true;
			public int InDensity { get; set; }
			public int InSampleSize { get; set; }
			public int OutHeight { get; set; }
			public int OutWidth { get; set; }
		}

		public static Bitmap DecodeResource (Android.Content.Res.Resources res, int id, Options opts)
		{
			using (var s = File.OpenRead (World.DrawableFile (id)))
				return DecodeStream (s, null, opts);
		}

		// Reads the size from a PNG, GIF or JPEG header; anything else does not decode (null, size -1).
		public static Bitmap DecodeStream (Stream s, Rect outPadding, Options opts)
		{
			var ms = new MemoryStream ();
			s.CopyTo (ms);
			byte[] b = ms.ToArray ();
			int w = -1, h = -1;
			if (b.Length >= 24 && b [0] == 0x89 && b [1] == 'P') {
				w = BE (b, 16); h = BE (b, 20);
			} else if (b.Length >= 10 && b [0] == 'G' && b [1] == 'I') {
				w = b [6] | b [7] << 8; h = b [8] | b [9] << 8;
			} else if (b.Length >= 4 && b [0] == 0xFF && b [1] == 0xD8) {
				for (int pos = 2; pos + 9 < b.Length && b [pos] == 0xFF; pos += 2 + (b [pos + 2] << 8 | b [pos + 3])) {
					byte m = b [pos + 1];
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) {
						h = b [pos + 5] << 8 | b [pos + 6]; w = b [pos + 7] << 8 | b [pos + 8];
						break;
					}
				}
			}
			if (opts != null) {
				int sample = 1;
				while (sample * 2 <= opts.InSampleSize) sample *= 2;
				if (w > 0) { w = Math.Max (1, w / sample); h = Math.Max (1, h / sample); }
				opts.OutWidth = w; opts.OutHeight = h;
				if (opts.InJustDecodeBounds) return null;
			}
			return w > 0 && h > 0 ? new Bitmap (w, h) : null;
		}

		static int BE (byte[] b, int i) { return b [i] << 24 | b [i + 1] << 16 | b [i + 2] << 8 | b [i + 3]; }
	}
	public class Canvas : Java.Lang.Object
	{
		public Canvas () { }
		public Canvas (Bitmap bitmap) { }
		/// <summary>
		/// Drawing does nothing in this stub.
		/// </summary>
		public void DrawBitmap (Bitmap bitmap, float left, float top, Paint paint) { }
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2 }
	public class Typeface : Java.Lang.Object
	{
		public string Name { get; private set; }
		public TypefaceStyle Style { get; private set; }
		public static Typeface Default { get; } = new Typeface { Name = "sans" };
		public static Typeface DefaultBold { get; } = new Typeface { Name = "sans", Style = TypefaceStyle.Bold };
		public static Typeface DefaultFromStyle (TypefaceStyle style) { return new Typeface { Name = "sans", Style = style }; }
		// A font file from the app's assets (missing files throw, as on the device).
		public static Typeface CreateFromAsset (Android.Content.Res.AssetManager mgr, string path)
		{
			using (mgr.Open (path, Android.Content.Res.Access.Buffer)) { }
			return new Typeface { Name = path };
		}
		public override string ToString () { return Name + (Style != TypefaceStyle.Normal ? " " + Style.ToString ().ToLowerInvariant () : string.Empty); }
	}

	public class Paint : Java.Lang.Object
	{
		public sealed class Style : Java.Lang.Object
		{
			public static Style FillAndStroke { get; } = new Style ();
		}
		public Paint () { }
		public bool AntiAlias { get; set; }
		public Color Color { get; set; }
		public float TextSize { get; set; } = 42;
		public Typeface Typeface { get; set; }
		public Typeface SetTypeface (Typeface typeface) { Typeface = typeface; return typeface; }
		/// <summary>
		/// The style is ignored here.
		/// </summary>
		public void SetStyle (Style style) { }
		// A fixed advance of half the text size per character.
		public float MeasureText (string text) { return text.Length * TextSize / 2; }
		/// <summary>
		/// Only Right and Bottom are set, from the fixed advance; the real method measures the
		/// glyphs and also fills Top.
		/// </summary>
		public void GetTextBounds (string text, int start, int end, Rect bounds) { bounds.Right = (int)MeasureText (text.Substring (start, end - start)); bounds.Bottom = (int)TextSize; }
	}

	public class Point : Java.Lang.Object
	{
		public int X { get; set; }
		public int Y { get; set; }
	}

	public sealed class Rect : Java.Lang.Object
	{
		public int Left, Right, Bottom;
		public int Width () { return Right - Left; }
	}
}

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		internal string Name { get; set; }
		public void SetDither (bool dither) { }
		public override string ToString () { return Name ?? GetType ().Name; }
	}
	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable (Bitmap bitmap) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; private set; }
	}
	public class ColorDrawable : Drawable
	{
		public ColorDrawable (Color color) { Color = color; }
		public Color Color { get; private set; }
		public override string ToString () { return Color.ToString (); }
	}
	public class GradientDrawable : Drawable
	{
		public sealed class Orientation : Java.Lang.Object
		{
			public static Orientation TopBottom { get; } = new Orientation ();
		}
		/// <summary>
		/// The orientation is ignored.
		/// </summary>
		public GradientDrawable (Orientation orientation, int[] colors) { Colors = colors; }
		public int[] Colors { get; private set; }
	}
	public class InsetDrawable : Drawable
	{
		/// <summary>
		/// The insets are ignored; only the inner drawable is kept.
		/// </summary>
		public InsetDrawable (Drawable drawable, int insetLeft, int insetTop, int insetRight, int insetBottom) { Inner = drawable; }
		public Drawable Inner { get; private set; }
	}
	public class LayerDrawable : Drawable
	{
		public LayerDrawable (Drawable[] layers) { Layers = layers; }
		public Drawable[] Layers { get; private set; }
	}
	public class ShapeDrawable : Drawable
	{
		public ShapeDrawable (Shapes.Shape s) { }
		public Paint Paint { get; } = new Paint ();
		/// <summary>
		/// The intrinsic size setters do nothing here.
		/// </summary>
		public void SetIntrinsicHeight (int height) { }
		public void SetIntrinsicWidth (int width) { }
	}
	public class StateListDrawable : Drawable
	{
		public System.Collections.Generic.List<Tuple<int[], Drawable>> States { get; } = new System.Collections.Generic.List<Tuple<int[], Drawable>> ();
		public StateListDrawable () { }
		public void AddState (int[] stateSet, Drawable drawable) { States.Add (Tuple.Create (stateSet, drawable)); }
	}
}

namespace Android.Graphics.Drawables.Shapes
{
	public abstract class Shape : Java.Lang.Object { }
	public class RectShape : Shape { }
	public class OvalShape : RectShape { public OvalShape () { } }
}
