// Stands in for Mono.Android's Android.Content, Android.Content.PM and Android.Content.Res.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Device;

namespace Android.Content
{
	/// <summary>
	/// Imitates Android's content classes over shared World state. Context's getters return World's
	/// asset manager, resources, resolver and package manager. Intents just record their fields for
	/// World to route. Assets, colours and drawables come from the app's files.
	/// </summary>
	[Flags] public enum ActivityFlags { SingleTop = 0x20000000 }
	public enum DialogButtonType { Positive = -1, Negative = -2 }
	public class DialogClickEventArgs : EventArgs
	{
		internal DialogClickEventArgs (int which) { Which = which; }
		public int Which { get; private set; }
	}
	public class DialogKeyEventArgs : EventArgs
	{
		internal DialogKeyEventArgs (Android.Views.Keycode keyCode) { KeyCode = keyCode; }
		public Android.Views.Keycode KeyCode { get; private set; }
	}
	[AttributeUsage (AttributeTargets.Class)]
	public class BroadcastReceiverAttribute : Attribute { }
	public class ComponentName : Java.Lang.Object
	{
		public ComponentName (string className) { ClassName = className; }
		public string ClassName { get; private set; }
	}

	public abstract class Context : Java.Lang.Object
	{
		public const string AlarmService = "alarm";
		public const string NotificationService = "notification";
		public const string SensorService = "sensor";

		public virtual AssetManager Assets { get { return World.AssetManager; } }
		public virtual Resources Resources { get { return World.Resources; } }
		public virtual ContentResolver ContentResolver { get { return World.ContentResolver; } }
		public virtual Context ApplicationContext { get { return World.Application; } }
		public virtual PackageManager PackageManager { get { return World.PackageManager; } }
		public virtual Resources.Theme Theme { get { return World.Resources.theme; } }
		public virtual Java.IO.File FilesDir { get { return World.Dir ("files"); } }
		public virtual Java.IO.File GetExternalFilesDir (string type)
		{
			return World.Dir (System.IO.Path.Combine ("external", "Android", "data", World.Package, "files", type ?? string.Empty));
		}
		public virtual Java.Lang.Object GetSystemService (string name) { return World.SystemService (name); }
		public virtual void StartActivity (Intent intent) { World.StartActivity (this as Activity, intent, -1); }
		public virtual ComponentName StartService (Intent service) { return World.StartService (service); }
	}
	public class ContextWrapper : Context { }

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public BroadcastReceiver () { }
		public abstract void OnReceive (Context context, Intent intent);
	}

	public abstract class ContentResolver : Java.Lang.Object
	{
		// file:// Uris (what the device hands back from a picker or camera) are read from disk.
		public Stream OpenInputStream (Android.Net.Uri uri)
		{
			// Any Uri is opened as a local file path, so content: Uris are not served through a
			// provider as Android's ContentResolver serves them.
			return new FileStream (new System.Uri (uri.ToString ()).LocalPath, FileMode.Open, FileAccess.Read);
		}
	}

	public class Intent : Java.Lang.Object, Android.OS.IParcelable
	{
		public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionInsert = "android.intent.action.INSERT";
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		public Intent () { }
		public Intent (string action) { Action = action; }
		public Intent (string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent (Context packageContext, Type type) { Component = type; }
		internal Intent (Intent o)
		{
			Action = o.Action; Data = o.Data; Type = o.Type; Component = o.Component; Flags = o.Flags;
			Categories.AddRange (o.Categories);
			foreach (var e in o.Extras) Extras [e.Key] = e.Value;
		}

		internal string Action { get; private set; }
		public Android.Net.Uri Data { get; private set; }
		internal string Type { get; private set; }
		internal Type Component { get; private set; }
		internal ActivityFlags Flags { get; private set; }
		internal List<string> Categories { get; } = new List<string> ();
		internal Dictionary<string, object> Extras { get; } = new Dictionary<string, object> ();

		public Intent AddCategory (string category) { Categories.Add (category); return this; }
		public Intent AddFlags (ActivityFlags flags) { Flags |= flags; return this; }
		public Intent PutExtra (string name, Android.OS.IParcelable value) { Extras [name] = value; return this; }
		public Intent PutExtra (string name, long value) { Extras [name] = value; return this; }
		public Intent PutExtra (string name, string value) { Extras [name] = value; return this; }
		public Intent PutExtra (string name, string[] value) { Extras [name] = value; return this; }
		public Intent SetAction (string action) { Action = action; return this; }
		public Intent SetClass (Context packageContext, Type type) { Component = type; return this; }
		public Intent SetData (Android.Net.Uri data) { Data = data; Type = null; return this; }
		public Intent SetDataAndType (Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
		public Intent SetType (string type) { Type = type; Data = null; return this; }
		public bool HasExtra (string name) { return Extras.ContainsKey (name); }
		public string GetStringExtra (string name) { object o; return Extras.TryGetValue (name, out o) ? o as string : null; }
		// The phone has an app for every kind of intent.
		public ComponentName ResolveActivity (PackageManager pm) { return new ComponentName (Component != null ? Component.FullName : Action); }
		public static Intent CreateChooser (Intent target, string title)
		{
			var i = new Intent (ActionChooser);
			i.Extras [ExtraIntent] = target;
			i.Extras [ExtraTitle] = title;
			return i;
		}

		/// <summary>
		/// The text differs from Android's Intent { act=... } form. It gives the action or the
		/// target type's short name, then the data, the type and each extra as key=value.
		/// </summary>
		public override string ToString ()
		{
			var s = Action ?? Component?.Name;
			if (Data != null) s += " " + Data;
			if (Type != null) s += " type=" + Type;
			foreach (var e in Extras)
				s += " " + e.Key + "=" + (e.Value is string[] a ? string.Join (",", a) : e.Value is Intent n ? "{" + n + "}" : e.Value);
			return s;
		}
	}
}

namespace Android.Content.PM
{
	[Flags] public enum ConfigChanges { Orientation = 128, KeyboardHidden = 32, ScreenSize = 1024 }
	public abstract class PackageManager : Java.Lang.Object { }
}

namespace Android.Content.Res
{
	public enum Access { Buffer = 3 }
	[Flags] public enum ScreenLayout { SizeMask = 15, SizeNormal = 2, SizeLarge = 3 }

	// The app's Assets, installed into the device's data folder.
	public sealed class AssetManager : Java.Lang.Object
	{
		internal string root;
		public Stream Open (string fileName, Access accessMode)
		{
			// The access mode is ignored and the whole file is read into memory. A missing asset
			// throws System.IO.FileNotFoundException, not Java.IO's as on Android.
			return new MemoryStream (File.ReadAllBytes (System.IO.Path.Combine (root, fileName.TrimStart ('/'))));
		}
		public string[] List (string path)
		{
			string dir = System.IO.Path.Combine (root, path.Trim ('/'));
			if (!Directory.Exists (dir)) return new string[0];
			return Directory.GetFileSystemEntries (dir).Select (f => System.IO.Path.GetFileName (f)).OrderBy (f => f, StringComparer.Ordinal).ToArray ();
		}
	}
	public class ColorStateList : Java.Lang.Object
	{
		public ColorStateList (int[][] states, int[] colors) { States = states; Colors = colors; }
		public int[][] States { get; private set; }
		public int[] Colors { get; private set; }
		// the colour for no particular state (the last entry, whose state set is empty, by convention)
		public int DefaultColor { get { return Colors.Length > 0 ? Colors [Colors.Length - 1] : 0; } }
	}
	public class Configuration : Java.Lang.Object
	{
		public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal;
	}
	public class Resources : Java.Lang.Object
	{
		public sealed class Theme : Java.Lang.Object
		{
			public bool ResolveAttribute (int resid, Android.Util.TypedValue outValue, bool resolveRefs)
			{
				// Only listPreferredItemHeight resolves, to the bare number 64. Every other
				// attribute gives false and resolveRefs is ignored, whereas Android resolves any
				// attribute the theme defines.
				if (resid != Android.Resource.Attribute.ListPreferredItemHeight) return false;
				outValue.value = 64;
				return true;
			}
		}
		public class NotFoundException : Java.Lang.Exception { public NotFoundException (string m) : base (m) { } }

		internal Theme theme = new Theme ();
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics ();
		public Configuration Configuration { get; } = new Configuration ();

		static readonly Dictionary<int, uint> framework = new Dictionary<int, uint> {
			{ Android.Resource.Color.BackgroundLight, 0xFFFFFFFF }, { Android.Resource.Color.HoloBlueLight, 0xFF33B5E5 },
			{ Android.Resource.Color.HoloGreenLight, 0xFF99CC00 }, { Android.Resource.Color.HoloOrangeLight, 0xFFFFBB33 },
			{ Android.Resource.Color.HoloRedLight, 0xFFFF4444 },
		};

		// App colours come from Resources/values/*.xml (<color name="...">#AARRGGBB</color>).
		public Color GetColor (int id)
		{
			uint v;
			if (framework.TryGetValue (id, out v)) return new Color ((int)v);
			string name = World.ResourceName ("Color", id);
			foreach (string f in World.ResourceFiles ("values", "*.xml"))
				foreach (var e in System.Xml.Linq.XDocument.Load (f).Root.Elements ("color"))
					if ((string)e.Attribute ("name") == name)
						return Color.ParseColor (e.Value.Trim ());
			throw new NotFoundException ("Resource ID #0x" + id.ToString ("x"));
		}
		public Drawable GetDrawable (int id)
		{
			// This always gives a BitmapDrawable, where Android returns the type the resource
			// defines, such as a shape or a state list.
			return new BitmapDrawable (BitmapFactory.DecodeResource (this, id, null)) { Name = World.ResourceName ("Drawable", id) };
		}
	}
}
