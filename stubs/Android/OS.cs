// Stands in for Mono.Android's Android.Runtime, Android.OS, Android.Util, Android.Net, Android.Provider and framework ids (Android.Resource).
using System;
using System.Collections.Generic;
using System.Text;
using Device;

namespace Android.Runtime
{
	public interface IJavaObject : IDisposable { }
	[AttributeUsage (AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public class GeneratedEnumAttribute : Attribute { }
	public class ResourceIdManager
	{
		/// <summary>
		/// UpdateIdValues does nothing here.
		/// </summary>
		public static void UpdateIdValues () { }
	}
}

namespace Android
{
	// Framework resource ids (android.R).
	public sealed class Resource
	{
		public sealed class Attribute { public const int ListPreferredItemHeight = 16842829; }
		public sealed class Color
		{
			public const int BackgroundLight = 17170446;
			public const int HoloBlueLight = 17170450;
			public const int HoloGreenLight = 17170452;
			public const int HoloOrangeLight = 17170456;
			public const int HoloRedLight = 17170454;
		}
		public sealed class Id { public const int Home = 16908332; }
		public sealed class Layout
		{
			public const int SimpleSpinnerItem = 17367048;
			public const int SimpleSpinnerDropDownItem = 17367049;
		}
	}
}

namespace Android.OS
{
	public interface IParcelable : Android.Runtime.IJavaObject { }
	public interface IBinder : Android.Runtime.IJavaObject { }
	public enum BuildVersionCodes { M = 23 }
	public class Build : Java.Lang.Object
	{
		public class VERSION : Java.Lang.Object
		{
			/// <summary>
			/// The SDK level is fixed at M (23) in this stub.
			/// </summary>
			public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.M; } }
		}
	}
	public sealed class Bundle : Java.Lang.Object, IParcelable { }
	public class Environment : Java.Lang.Object
	{
		public static string DirectoryDownloads { get { return "Download"; } }
		/// <summary>
		/// External storage always reports "mounted" here.
		/// </summary>
		public static string ExternalStorageState { get { return "mounted"; } }
		public static Java.IO.File GetExternalStoragePublicDirectory (string type)
		{
			return World.Dir (System.IO.Path.Combine ("external", type));
		}
	}
	// Posts go to the device's one UI queue (the main looper).
	public class Handler : Java.Lang.Object
	{
		public Handler () { }
		public bool PostDelayed (Action action, long delayMillis) { World.Post (action, delayMillis); return true; }
	}
	public sealed class SystemClock : Java.Lang.Object
	{
		public static long ElapsedRealtime () { return World.ElapsedRealtime (); }
	}
}

namespace Android.Util
{
	[Flags] public enum Base64Flags { }
	public class Base64 : Java.Lang.Object
	{
		/// <summary>
		/// The flags are ignored; the input is stripped of whitespace and '=' and padded again
		/// before decoding.
		/// </summary>
		public static byte[] Decode (byte[] input, Base64Flags flags)
		{
			var sb = new StringBuilder ();
			foreach (char c in Encoding.ASCII.GetString (input))
				if (!char.IsWhiteSpace (c) && c != '=') sb.Append (c);
			while (sb.Length % 4 != 0) sb.Append ('=');
			return Convert.FromBase64String (sb.ToString ());
		}
	}
	public enum ComplexUnitType { Dip = 1, Sp = 2 }
	public enum DisplayMetricsDensity { Xxhigh = 480 }
	public class DisplayMetrics : Java.Lang.Object
	{
		/// <summary>
		/// The display is fixed at 1080 by 1920 pixels at 480 dpi; Density is 480 / 160 = 3.
		/// </summary>
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 1920;
		public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.Xxhigh;
		public float Density { get { return (int)DensityDpi / 160f; } }
		public float ScaledDensity { get { return Density; } }
	}
	public sealed class Log : Java.Lang.Object
	{
		public static int Debug (string tag, string msg) { return World.Log ("D/" + tag + ": " + msg); }
		public static int Error (string tag, string msg) { return World.Log ("E/" + tag + ": " + msg); }
		public static int Error (string tag, Java.Lang.Throwable tr, string format, params object[] args)
		{
			return World.Log ("E/" + tag + ": " + string.Format (format, args) + " " + tr.Message);
		}
	}
	public class TypedValue : Java.Lang.Object
	{
		internal float value;
		public static float ApplyDimension (ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			return unit == ComplexUnitType.Dip ? value * metrics.Density : unit == ComplexUnitType.Sp ? value * metrics.ScaledDensity : value;
		}
		public float GetDimension (DisplayMetrics metrics) { return ApplyDimension (ComplexUnitType.Dip, value, metrics); }
	}
}

namespace Android.Net
{
	public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		class StringUri : Uri { }
		string text;
		public static Uri Parse (string uriString) { return new StringUri { text = uriString }; }
		public static Uri FromFile (Java.IO.File file) { return Parse ("file://" + System.IO.Path.GetFullPath (file.Path)); }
		public string Scheme { get { int i = text.IndexOf (':'); return i > 0 ? text.Substring (0, i) : null; } }
		public override string ToString () { return text; }
	}
}

namespace Android.Provider
{
	public sealed class CalendarContract : Java.Lang.Object
	{
		public sealed class Events : Java.Lang.Object
		{
			public static Android.Net.Uri ContentUri { get { return Android.Net.Uri.Parse ("content://com.android.calendar/events"); } }
		}
	}
	public sealed class MediaStore : Java.Lang.Object
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ExtraOutput = "output";
	}
}
