// The device controls: the phone the Host and the tests drive (launch, pump, screen, input, system events).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;

namespace Device
{
	public class Phone
	{
		static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
		int toastsShown, externalsShown, crashesShown;

		public Phone (string dataDir = null)
		{
			DataDir = dataDir ?? Path.Combine (Path.GetTempPath (), "phone-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (DataDir);
			World.Reset (DataDir);
		}

		public string DataDir { get; private set; }
		/// <summary>Milliseconds with nothing posted before the device counts as idle (results of downloads come back in that time).</summary>
		public int QuietMillis { get; set; } = 250;
		public int TimeoutMillis { get; set; } = 60000;
		/// <summary>Why the app did not start, or null.</summary>
		public string Problem { get; private set; }
		public bool Running { get { return World.Stack.Count > 0; } }
		public int? ExitStatus { get { return World.ExitStatus; } }
		public IList<Exception> Crashes { get { return World.Crashes; } }
		public IList<string> Log { get { return World.LogLines; } }
		public IList<string> Toasts { get { return World.Toasts; } }
		public IEnumerable<string> Notifications { get { return World.Notifications.Select (n => n.Item2.ToString ()); } }
		public IEnumerable<string> ExternalIntents { get { return World.Externals.Select (e => e.Intent.ToString ()); } }
		public Activity TopActivity { get { return World.Top; } }

		public void SetTime (DateTime local) { World.SetTime (local); }
		public void SetLanguage (string language) { World.Language = language; }

		/// <summary>Installs the app's Assets into the data folder, reads the manifest and launches its launcher activity.</summary>
		public bool Start (string appAssembly = "dradavex")
		{
			try {
				World.AppAssembly = Assembly.Load (appAssembly);
			} catch (Exception e) {
				Problem = "no app: " + e.Message;
				return false;
			}
			World.AppDir = Path.GetDirectoryName (World.AppAssembly.Location);
			string assets = Path.Combine (World.AppDir, "Assets");
			if (Directory.Exists (assets))
				foreach (string f in Directory.GetFiles (assets, "*", SearchOption.AllDirectories)) {
					string to = Path.Combine (DataDir, "assets", Path.GetRelativePath (assets, f));
					Directory.CreateDirectory (Path.GetDirectoryName (to));
					File.Copy (f, to, true);
				}
			Directory.CreateDirectory (Path.Combine (DataDir, "assets"));
			string manifest = Path.Combine (World.AppDir, "Properties", "AndroidManifest.xml");
			if (!File.Exists (manifest)) { Problem = "no manifest"; return false; }
			var root = XDocument.Load (manifest).Root;
			World.Package = (string)root.Attribute ("package") ?? "app";
			string launcher = root.Descendants ("activity").Where (a => a.Descendants ("action").Any (x => (string)x.Attribute (A + "name") == Intent.ActionMain) &&
				a.Descendants ("category").Any (x => (string)x.Attribute (A + "name") == Intent.CategoryLauncher)).Select (a => (string)a.Attribute (A + "name")).FirstOrDefault ();
			World.Launcher = launcher == null ? null : World.AppTypes ().FirstOrDefault (t => t.FullName == launcher);
			if (World.Launcher == null) { Problem = "no launcher" + (launcher == null ? string.Empty : ": " + launcher + " is not in the app"); return false; }
			World.Post (() => World.Launch (new Intent (Intent.ActionMain).AddCategory (Intent.CategoryLauncher).SetClass (null, World.Launcher), null, -1), 0);
			return Pump ();
		}

		/// <summary>Runs the UI queue until the device is idle; false on timeout.</summary>
		public bool Pump () { return World.Pump (QuietMillis, TimeoutMillis); }

		/// <summary>Runs app code on the UI thread as a user action does (what it starts is tracked), then pumps.</summary>
		public bool Run (Action a) { return Act (a); }

		bool Act (Action a) { World.Run (a); World.Touch (); Pump (); return true; }

		/// <summary>Taps the view showing TEXT (or with that id name or type name, "image N" for the Nth picture shown, a link in a text, a map marker, a link in the web view).</summary>
		public bool Tap (string text) { return Press (text, false); }
		public bool LongTap (string text) { return Press (text, true); }

		bool Press (string text, bool longPress)
		{
			Pump ();
			var root = World.Top?.content;
			if (root == null) return false;
			var all = Visible (root).ToList ();
			var v = FindView (all, text);
			if (v != null) {
				for (var x = v; x != null; x = x.parent) {
					if (!x.Enabled) return false;
					if (x is Spinner sp && !longPress) return Act (() => ChooseFrom (sp));
					if (x.HasClick && !longPress) return Act (() => x.PerformClick ());
					if (x.parent is AdapterView av) {
						int pos; long id;
						if (av.RowOf (x, out pos, out id) && (longPress ? av.HasItemLongClick : av.HasItemClick))
							return Act (() => { if (longPress) av.RaiseItemLongClick (x, pos, id); else av.RaiseItemClick (x, pos, id); });
					}
				}
				// a container with nothing to tap above it: the first tappable view inside it
				var inner = Visible (v).Skip (1).FirstOrDefault (x => x.HasClick && x.Enabled);
				if (inner != null && !longPress) return Act (() => inner.PerformClick ());
			}
			// a link inside a text with nothing tappable around it
			foreach (var tv in all.OfType<TextView> ().Where (t => t.MovementMethod != null && t.TextFormatted is SpannableString)) {
				var s = (SpannableString)tv.TextFormatted;
				var span = s.spans.Where (p => p.Item1 is ClickableSpan && s.text.Substring (p.Item2, p.Item3 - p.Item2) == text).Select (p => (ClickableSpan)p.Item1).FirstOrDefault ();
				if (span != null && !longPress) return Act (() => span.OnClick (tv));
			}
			foreach (var m in all.OfType<MapView> ().Where (m => m.map?.markerClick != null)) {
				var marker = m.map.markers.FirstOrDefault (k => k.Id == text);
				if (marker != null) return Act (() => m.map.markerClick.OnMarkerClick (marker));
			}
			var web = all.OfType<Android.Webkit.WebView> ().FirstOrDefault ();
			string link = web?.LinkTo (text);
			if (link != null && !longPress) return Act (() => web.FollowLink (link));
			return false;
		}

		void ChooseFrom (Spinner sp)
		{
			var items = sp.ItemTexts ().ToArray ();
			new AlertDialog.Builder (sp.Context).SetItems (items, (s, e) => sp.Select (e.Which)).Show ();
		}

		static IEnumerable<View> Visible (View v)
		{
			if (v.Visibility != ViewStates.Visible) yield break;
			yield return v;
			foreach (var c in v.Children.ToList ())
				foreach (var d in Visible (c)) yield return d;
		}

		// The first visible view of type T on the top activity's screen, or null.
		static T Shown<T> () where T : View
		{
			var root = World.Top?.content;
			return root == null ? null : Visible (root).OfType<T> ().FirstOrDefault ();
		}

		static View FindView (List<View> all, string text)
		{
			Func<View, string> shown = v => v is TextView t ? t.Text : null;
			return all.FirstOrDefault (v => shown (v) == text)
				?? all.FirstOrDefault (v => v.Id != -1 && (World.ResourceName ("Id", v.Id) == text || "#" + v.Id == text))
				?? all.FirstOrDefault (v => shown (v)?.Split ('\n') [0] == text)
				?? all.FirstOrDefault (v => !string.IsNullOrEmpty (text) && shown (v)?.Contains (text) == true)
				?? all.FirstOrDefault (v => v.GetType ().Name == text) // a view with neither text nor id, by the type the screen shows
				?? (text.StartsWith ("image ") && int.TryParse (text.Substring (6), out int n) ? all.OfType<ImageView> ().Where (i => i.Bitmap != null).ElementAtOrDefault (n - 1) : null);
		}

		/// <summary>Types into the open dialog's text field, the expanded search view (and submits), or the focused or only text field.</summary>
		public bool Type (string text)
		{
			Pump ();
			var dialogField = World.Dialogs.OfType<AlertDialog> ().Reverse ().Select (d => d.view == null ? null : Visible (d.view).OfType<EditText> ().FirstOrDefault ()).FirstOrDefault (e => e != null);
			if (dialogField != null) return Act (() => dialogField.Text = text);
			var search = World.Top?.menu.Items.FirstOrDefault (i => i.Expanded)?.ActionView as SearchView;
			if (search != null) return Act (() => search.SetQuery (text, true));
			var root = World.Top?.content;
			if (root == null) return false;
			var fields = Visible (root).OfType<EditText> ().ToList ();
			var field = fields.Contains (World.Focused) ? (EditText)World.Focused : fields.Count == 1 ? fields [0] : null;
			if (field == null) return false;
			return Act (() => field.Text = text);
		}

		/// <summary>Sets the visible seek bar (the only one, or the first) to a value.</summary>
		public bool Seek (int value)
		{
			Pump ();
			var bar = Shown<SeekBar> ();
			if (bar == null || !bar.Enabled) return false;
			return Act (() => bar.Progress = value);
		}

		/// <summary>Pulls the visible pull-to-refresh layout down.</summary>
		public bool Pull ()
		{
			Pump ();
			var l = Shown<Android.Support.V4.Widget.SwipeRefreshLayout> ();
			bool pulled = false;
			if (l != null) Act (() => pulled = l.Pull ());
			return pulled;
		}

		/// <summary>Swipes the visible pager to page N.</summary>
		public bool Swipe (int page)
		{
			Pump ();
			var p = Shown<Android.Support.V4.View.ViewPager> ();
			if (p == null || p.Adapter == null || page < 0 || page >= p.Adapter.Count) return false;
			return Act (() => p.Swipe (page));
		}

		/// <summary>The back key: the open dialog, a running scan, the expanded search, else the top activity's OnKeyDown.</summary>
		public bool Back ()
		{
			Pump ();
			var d = World.Dialogs.LastOrDefault ();
			if (d != null) return Act (() => d.Back ());
			if (World.CancelScan ()) return Pump ();
			var a = World.Top;
			if (a == null) return false;
			var expanded = a.menu.Items.FirstOrDefault (i => i.Expanded);
			if (expanded != null) return Act (() => Collapse (expanded));
			return Act (() => {
				a.backTracked = false;
				a.OnKeyDown (Keycode.Back, new KeyEvent (Keycode.Back));
				if (a.backTracked) a.Finish ();
			});
		}

		static void Collapse (MenuItemImpl item)
		{
			item.Expanded = false;
			(item.ActionView as SearchView)?.OnActionViewCollapsed ();
		}

		/// <summary>Selects action-bar tab N (0 is the first); the selected tab is reselected.</summary>
		public bool Tab (int n)
		{
			Pump ();
			var bar = World.Top?.ActionBar;
			if (bar == null || n < 0 || n >= bar.tabs.Count) return false;
			return Act (() => bar.SelectTab (bar.tabs [n]));
		}

		/// <summary>Taps a menu item by title or icon name ("up" is the home button); an item with an action view expands or collapses it.</summary>
		public bool Menu (string text)
		{
			Pump ();
			var a = World.Top;
			if (a == null) return false;
			if (text == "up" && a.ActionBar.homeAsUp)
				return Act (() => a.OnMenuItemSelected (0, new MenuItemImpl { ItemId = Android.Resource.Id.Home }));
			var item = a.menu.Items.FirstOrDefault (i => i.Label == text);
			if (item == null) return false;
			return Act (() => {
				if (item.Listener == null || !item.Listener.OnMenuItemClick (item)) a.OnMenuItemSelected (0, item);
				if (item.ActionView != null && (item.Show & ShowAsAction.CollapseActionView) != 0) {
					if (item.Expanded) Collapse (item);
					else { item.Expanded = true; (item.ActionView as SearchView)?.OnActionViewExpanded (); }
				}
			});
		}

		/// <summary>Presses a button or item of the open dialogs (the newest first).</summary>
		public bool Button (string text)
		{
			Pump ();
			var d = World.Dialogs.AsEnumerable ().Reverse ().FirstOrDefault (x => x is AlertDialog ad && (ad.buttons.Values.Any (b => b.Item1 == text) || ad.items?.Contains (text) == true));
			if (d == null) return false;
			return Act (() => d.Press (text));
		}

		/// <summary>A location fix: it becomes the last location and goes to the location listeners.</summary>
		public void Location (double latitude, double longitude, float accuracy = 5)
		{
			var l = new Android.Locations.Location ("fused") { Latitude = latitude, Longitude = longitude, Accuracy = accuracy };
			World.LastLocation = l;
			foreach (var listener in World.LocationListeners.ToList ()) World.Post (() => listener.OnLocationChanged (l), 0);
			Pump ();
		}

		/// <summary>A system dialog over the top activity, then gone: it pauses and resumes without stopping.</summary>
		public bool Pause () { return World.Top != null && Act (() => { World.Top.DoPause (); World.Top.DoResume (); }); }

		/// <summary>An orientation sensor reading (azimuth in degrees).</summary>
		public void Heading (float degrees)
		{
			var e = new Android.Hardware.SensorEvent { Values = new[] { degrees, 0f, 0f } };
			foreach (var listener in World.Sensors.listeners.ToList ()) World.Post (() => listener.OnSensorChanged (e), 0);
			Pump ();
		}

		/// <summary>The scanner reads TEXT (now, or at its next scan).</summary>
		public void Scan (string text) { World.ScanResult (text); Pump (); }

		/// <summary>Fires the alarms that are due by the device clock; returns how many.</summary>
		public int FireAlarms ()
		{
			int n = 0;
			World.Run (() => n = World.FireDueAlarms ());
			Pump ();
			return n;
		}

		/// <summary>Reboots the device (the app stops; alarms and notifications are gone) and sends BOOT_COMPLETED.</summary>
		public void Boot () { Pump (); World.Run (World.Reboot); World.Broadcast (new Intent (Intent.ActionBootCompleted)); Pump (); }

		/// <summary>Opens a link: a view intent with that data to the launcher activity (a new intent if it runs, else a fresh start), when its intent filter takes the link's scheme.</summary>
		public bool Link (string url)
		{
			if (World.Launcher == null) return false;
			string scheme = Android.Net.Uri.Parse (url).Scheme;
			if (!World.Launcher.GetCustomAttributes<IntentFilterAttribute> ().Any (f => f.Actions.Contains (Intent.ActionView) && f.DataScheme == scheme)) return false;
			var intent = new Intent (Intent.ActionView, Android.Net.Uri.Parse (url)).SetClass (null, World.Launcher);
			var running = World.Stack.LastOrDefault (a => a.GetType () == World.Launcher);
			World.Post (() => { if (running != null && World.Stack.Contains (running)) running.DoNewIntent (intent); else World.Launch (intent, null, -1); }, 0);
			return Pump ();
		}

		/// <summary>Taps notification N (0 is the oldest shown).</summary>
		public bool TapNotification (int n)
		{
			if (n < 0 || n >= World.Notifications.Count) return false;
			var note = World.Notifications [n];
			if (note.Item2.autoCancel) World.Notifications.Remove (note);
			note.Item2.contentIntent?.Send ();
			return Pump ();
		}

		/// <summary>Answers the waiting picker or camera request with FILE.</summary>
		public bool Pick (string file)
		{
			var w = World.Waiting;
			if (w == null || !File.Exists (file)) return false;
			World.Waiting = null;
			var target = w.Intent.Action == Intent.ActionChooser ? (Intent)w.Intent.Extras [Intent.ExtraIntent] : w.Intent;
			Intent data = null;
			object output;
			if (target.Extras.TryGetValue (Android.Provider.MediaStore.ExtraOutput, out output) && output is Android.Net.Uri uri)
				File.Copy (file, new Uri (uri.ToString ()).LocalPath, true);
			else
				data = new Intent ().SetData (Android.Net.Uri.FromFile (new Java.IO.File (Path.GetFullPath (file))));
			World.Post (() => { if (World.Stack.Contains (w.From)) w.From.DoResult (w.RequestCode, Result.Ok, data); }, 0);
			return Pump ();
		}

		/// <summary>What the screen shows: action bar, content views (one a line), dialogs, new toasts, notifications, new external intents.</summary>
		public string Screen ()
		{
			Pump ();
			var sb = new StringBuilder ();
			var a = World.Top;
			if (World.ExitStatus != null) sb.AppendLine ("(exited " + World.ExitStatus + ")");
			else if (a == null) sb.AppendLine ("(no activity)");
			else {
				sb.AppendLine ("activity " + a.GetType ().Name);
				var bar = a.ActionBar;
				if (bar.tabs.Count > 0)
					sb.AppendLine ("tabs: " + string.Join (" | ", bar.tabs.Select ((t, i) => t == bar.selected ? "[" + t.Text + "]" : t.Text)));
				var items = a.menu.Items.Select (i => i.Label + (i.Expanded ? " (expanded)" : string.Empty)).ToList ();
				if (bar.homeAsUp) items.Insert (0, "up");
				if (items.Count > 0) sb.AppendLine ("menu: " + string.Join (" | ", items));
				if (a.content != null) Print (sb, a.content, 0);
			}
			foreach (var d in World.Dialogs.ToList ()) {
				foreach (string line in d.Lines ()) sb.AppendLine (line);
				if (d is AlertDialog ad && ad.view != null) Print (sb, ad.view, 1);
			}
			lock (World.Toasts) {
				foreach (var t in World.Toasts.Skip (toastsShown)) sb.AppendLine ("toast: " + t);
				toastsShown = World.Toasts.Count;
			}
			for (int i = 0; i < World.Notifications.Count; i++) sb.AppendLine ("notification " + i + ": " + World.Notifications [i].Item2);
			foreach (var e in World.Externals.Skip (externalsShown)) sb.AppendLine ("external: " + e.Intent);
			externalsShown = World.Externals.Count;
			if (World.Waiting != null) sb.AppendLine ("waiting for a file: " + World.Waiting.Intent.Action);
			foreach (var c in World.Crashes.Skip (crashesShown)) sb.AppendLine ("crash: " + c.GetType ().Name + ": " + c.Message);
			crashesShown = World.Crashes.Count;
			return sb.ToString ();
		}

		static void Print (StringBuilder sb, View v, int depth)
		{
			if (v.Visibility != ViewStates.Visible) return;
			var line = new StringBuilder (new string (' ', depth * 2));
			line.Append (v.GetType ().Name);
			if (v.Id != -1) line.Append (" #" + (World.ResourceName ("Id", v.Id) ?? v.Id.ToString ()));
			if (v is TextView tv) {
				if (tv.Text.Length > 0) line.Append (" \"" + tv.Text.Replace ("\n", "\\n") + "\"");
				if (v is EditText && tv.Hint != null) line.Append (" hint=\"" + tv.Hint + "\"");
				if (tv.TextFormatted is SpannableString ss && ss.spans.Count > 0) line.Append (" " + Spans (ss));
			}
			if (v is CompoundButton cb) line.Append (cb.Checked ? " on" : " off");
			if (v is ProgressBar pb) line.Append (pb.Indeterminate ? " (busy)" : " " + pb.Progress + "/" + pb.Max);
			if (v is ImageView iv && iv.Drawable != null && iv.Drawable.ToString () != null && !(iv.Drawable is Android.Graphics.Drawables.ShapeDrawable)) line.Append (" image=" + iv.Drawable);
			if (v is ImageView iv2 && iv2.Bitmap != null) line.Append (" image " + iv2.Bitmap.Width + "x" + iv2.Bitmap.Height);
			if (v is ImageView iv3 && iv3.Drawable is Android.Graphics.Drawables.ShapeDrawable dot) line.Append (" dot " + dot.Paint.Color);
			if (v.Rotation != 0) line.Append (" rotation=" + v.Rotation.ToString ("0.#", CultureInfo.InvariantCulture));
			if (v is SearchView sv && sv.Query.Length > 0) line.Append (" query=\"" + sv.Query + "\"");
			if (v is Spinner sp) line.Append (" items: " + string.Join (" | ", sp.ItemTexts ()));
			if (v.LayoutParameters is GridLayout.LayoutParams gp && gp.ColumnSpec != null && gp.RowSpec != null) line.Append (" cell " + gp.ColumnSpec.start + "," + gp.RowSpec.start + " " + gp.ColumnSpec.size + "x" + gp.RowSpec.size);
			string described = v.Describe ();
			if (described != null) line.Append (" " + described);
			if (!v.Enabled) line.Append (" (disabled)");
			if (v.HasClick) line.Append (" [tap]");
			if (v.parent is AdapterView av && av.HasItemClick && av.RowOf (v, out int pos, out long id) && id >= 0) line.Append (" [tap]" + (av.HasItemLongClick ? " [longtap]" : string.Empty));
			sb.AppendLine (line.ToString ());
			if (v is MapView mv && mv.map != null) {
				foreach (var m in mv.map.markers) sb.AppendLine (new string (' ', depth * 2 + 2) + "marker " + m.Id + " " + m.Position + (m.Icon?.hue == Android.Gms.Maps.Model.BitmapDescriptorFactory.HueRed ? " (selected)" : string.Empty) + (mv.map.markerClick != null ? " [tap]" : string.Empty));
				foreach (var p in mv.map.polylines) sb.AppendLine (new string (' ', depth * 2 + 2) + "route " + string.Join (" ", p.points));
			}
			if (v is Android.Webkit.WebView wv)
				foreach (var l in wv.Links) sb.AppendLine (new string (' ', depth * 2 + 2) + "link \"" + l.Item1 + "\" " + l.Item2 + " [tap]");
			foreach (var c in v.Children.ToList ()) Print (sb, c, depth + 1);
		}

		static string Spans (SpannableString s)
		{
			return "{" + string.Join (", ", s.spans.Select (p => SpanName (p.Item1) + " " + p.Item2 + "-" + p.Item3)) + "}";
		}
		static string SpanName (Java.Lang.Object span)
		{
			switch (span) {
			case URLSpan u: return "link " + u.URL;
			case ClickableSpan _: return "link";
			case ForegroundColorSpan f: return "color " + f.ForegroundColor;
			case UnderlineSpan _: return "underline";
			case AlignmentSpanStandard al: return "align " + al.Alignment;
			case LeadingMarginSpanStandard lm: return "indent " + lm.First + "/" + lm.Rest;
			case MetricAffectingSpan m:
				var tp = new TextPaint ();
				m.UpdateMeasureState (tp);
				return "font " + tp.Typeface;
			}
			return span.GetType ().Name;
		}
	}
}
