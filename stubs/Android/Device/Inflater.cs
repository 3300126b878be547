// Layout inflation for the Android stand-in: builds views from the app's Resources/layout/*.xml.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Device
{
	// The view a map fragment shows: it lists the map's markers.
	internal class MapView : FrameLayout
	{
		public Android.Gms.Maps.GoogleMap map;
		public MapView (Context context) : base (context) { }
	}

	internal static class Inflater
	{
		static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

		public static View Inflate (Context context, int layout)
		{
			return Build (context, XDocument.Load (World.ResourceFile ("Layout", layout, ".xml")).Root);
		}

		static View Build (Context context, XElement e)
		{
			View v;
			// Every fragment element becomes a map view with a MapFragment, whatever class it
			// names, unlike Android, which builds the named fragment.
			if (e.Name.LocalName == "fragment") {
				var map = new MapView (context);
				var f = new Android.Gms.Maps.MapFragment { view = map };
				v = map;
				if (context is Activity a) a.FragmentManager.fragments [Id (e)] = f;
			} else {
				Type t = new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select (ns => typeof (View).Assembly.GetType (ns + e.Name.LocalName)).FirstOrDefault (x => x != null);
				if (t == null) throw new InvalidOperationException ("Binary XML file: Error inflating class " + e.Name.LocalName);
				v = (View)Activator.CreateInstance (t, context);
			}
			v.Id = Id (e);
			v.LayoutParameters = new ViewGroup.LayoutParams (Size ((string)e.Attribute (A + "layout_width")), Size ((string)e.Attribute (A + "layout_height")));
			string vis = (string)e.Attribute (A + "visibility");
			if (vis != null) v.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			if (v is TextView tv && e.Attribute (A + "text") != null) tv.Text = (string)e.Attribute (A + "text");
			if (v is LinearLayout ll) ll.Orientation = (string)e.Attribute (A + "orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
			string src = (string)e.Attribute (A + "src");
			if (v is ImageView iv && src != null && src.StartsWith ("@drawable/")) iv.SetImageResource (World.ResourceId ("Drawable", src.Substring (10)));
			if (v is ViewGroup g)
				foreach (var c in e.Elements ()) {
					var child = Build (context, c);
					g.AddView (child, child.LayoutParameters);
				}
			return v;
		}

		static int Id (XElement e)
		{
			string id = (string)e.Attribute (A + "id");
			return id == null ? -1 : World.ResourceId ("Id", id.Substring (id.IndexOf ('/') + 1));
		}

		static int Size (string s)
		{
			if (s == null || s == "wrap_content") return ViewGroup.LayoutParams.WrapContent;
			if (s == "match_parent" || s == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
			// Units are ignored, so "10px" or "12sp" count as 10 or 12 dp, unlike Android.
			float dp = float.Parse (new string (s.TakeWhile (ch => char.IsDigit (ch) || ch == '.').ToArray ()), System.Globalization.CultureInfo.InvariantCulture);
			return (int)Android.Util.TypedValue.ApplyDimension (Android.Util.ComplexUnitType.Dip, dp, World.Resources.DisplayMetrics);
		}
	}
}
