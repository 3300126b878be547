// Stands in for Mono.Android's Java.* bindings (Java.Lang, Java.IO, Java.Net, Java.Util, Java.Text).
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Runtime;
using Device;

namespace Java.Lang
{
	public class Object : IJavaObject
	{
		// The app disposes views, params and bitmaps right after handing them over: nothing is freed.
		public void Dispose () { }
	}
	public interface ICharSequence : IJavaObject, IEnumerable<char> { }
	public interface IRunnable : IJavaObject { void Run (); }
	public sealed class Runnable : Object, IRunnable
	{
		readonly Action handler;
		public Runnable (Action handler) { this.handler = handler; }
		public void Run () { handler (); }
	}
	public class Throwable : System.Exception { public Throwable (string m) : base (m) { } }
	public class Exception : Throwable { public Exception (string m) : base (m) { } }
	public class Number : Object { }
	public sealed class Integer : Number
	{
		public int Value { get; private set; }
		public static Integer ValueOf (int i) { return new Integer { Value = i }; }
		public override string ToString () { return Value.ToString (); }
	}
	public sealed class String : Object, ICharSequence
	{
		readonly string s;
		public String (string s) { this.s = s ?? string.Empty; }
		public override string ToString () { return s; }
		public IEnumerator<char> GetEnumerator () { return s.GetEnumerator (); }
		IEnumerator IEnumerable.GetEnumerator () { return s.GetEnumerator (); }
	}
	public class Class : Object
	{
		/// <summary>
		/// The returned Class does not depend on the type passed in.
		/// </summary>
		public static Class FromType (Type type) { return new Class (); }
	}
	public sealed class JavaSystem : Object
	{
		public static long CurrentTimeMillis () { return World.NowMillis (); }
		// Ends the device's run (the launcher's process), not the test process.
		public static void Exit (int status) { World.Exit (status); }
		/// <summary>
		/// Gc does nothing here.
		/// </summary>
		public static void Gc () { }
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public string Path { get; private set; }
		public File (string path) { Path = path; }
		public File (File dir, string name) { Path = System.IO.Path.Combine (dir.Path, name); }
		public bool Exists () { return System.IO.File.Exists (Path) || System.IO.Directory.Exists (Path); }
		public string AbsolutePath { get { return System.IO.Path.GetFullPath (Path); } }
		public static File CreateTempFile (string prefix, string suffix, File directory)
		{
			System.IO.Directory.CreateDirectory (directory.Path);
			for (int i = 0; ; i++) {
				// Names use the prefix and a counter, with no check on prefix length; the real
				// CreateTempFile rejects prefixes under three characters and adds a random number.
				string p = System.IO.Path.Combine (directory.Path, prefix + i + (suffix ?? ".tmp"));
				if (!System.IO.File.Exists (p)) {
					System.IO.File.WriteAllBytes (p, new byte[0]);
					return new File (p);
				}
			}
		}
		/// <summary>
		/// Nothing is deleted at exit, unlike the real DeleteOnExit.
		/// </summary>
		public void DeleteOnExit () { }
		public override string ToString () { return Path; }
	}
	public class OutputStream : Java.Lang.Object
	{
		protected string path;
		public void Write (byte[] b)
		{
			using (var s = new System.IO.FileStream (path, System.IO.FileMode.Append))
				s.Write (b, 0, b.Length);
		}
	}
	public class FileOutputStream : OutputStream
	{
		public FileOutputStream (File f) { path = f.Path; System.IO.File.WriteAllBytes (path, new byte[0]); }
	}
}

namespace Java.Net
{
	public class URL : Java.Lang.Object
	{
		readonly Uri uri;
		public URL (string spec) { uri = new Uri (spec); }
		public string Host { get { return uri.Host; } }
		public string Path { get { return uri.AbsolutePath; } }
		public string Query { get { return uri.Query.Length > 0 ? uri.Query.Substring (1) : null; } }
	}
	public class URLEncoder : Java.Lang.Object
	{
		// form encoding: spaces become '+', as Java's URLEncoder does
		public static string Encode (string s, string enc) { return System.Net.WebUtility.UrlEncode (s); }
	}
}

namespace Java.Util
{
	public enum CalendarField { HourOfDay = 11 }
	public class Locale : Java.Lang.Object
	{
		public string Language { get; private set; }
		public static Locale Default { get { return new Locale { Language = World.Language }; } }
	}
	public abstract class Calendar : Java.Lang.Object
	{
		protected DateTime time;
		class Gregorian : Calendar { }
		public static Calendar GetInstance (Locale l) { return new Gregorian { time = DateTimeOffset.FromUnixTimeMilliseconds (World.NowMillis ()).LocalDateTime }; }
		public int Get (CalendarField field) { return field == CalendarField.HourOfDay ? time.Hour : 0; }
	}
}

namespace Java.Text
{
	public abstract class NumberFormat : Java.Lang.Object { }
}
