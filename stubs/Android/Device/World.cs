// The device behind the Android stand-in: clock, UI queue, activities, services, alarms and what is shown.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Views;

namespace Device
{
	internal class External
	{
		public Intent Intent;
		public Activity From;
		public int RequestCode;
	}
	internal class Alarm
	{
		public AlarmType Type;
		public long At, Interval;
		public PendingIntent Operation;
	}
	internal class ExitException : Exception { }

	// Counts the tasks the app starts (new Task (...).Start () inside device callbacks runs here).
	internal class Tracker : TaskScheduler
	{
		public int Running;
		protected override void QueueTask (Task task)
		{
			Interlocked.Increment (ref Running);
			ThreadPool.UnsafeQueueUserWorkItem (_ => {
				try { TryExecuteTask (task); } finally { Interlocked.Decrement (ref Running); World.Touch (); }
			}, null);
		}
		protected override bool TryExecuteTaskInline (Task task, bool taskWasPreviouslyQueued) { return !taskWasPreviouslyQueued && TryExecuteTask (task); }
		protected override IEnumerable<Task> GetScheduledTasks () { return null; }
	}

	internal static class World
	{
		class Item { public long Due, Seq; public Action Action; }

		public static string DataDir, AppDir, Package = "app", Language = "de";
		public static Assembly AppAssembly;
		public static Type Launcher;
		public static Application Application;
		public static AssetManager AssetManager;
		public static Resources Resources = new Resources ();
		public static ContentResolver ContentResolver = new ContentResolverImpl ();
		public static Android.Content.PM.PackageManager PackageManager = new PackageManagerImpl ();
		public static IWindowManager WindowManager = new WindowManagerImpl ();
		class ContentResolverImpl : ContentResolver { }
		class PackageManagerImpl : Android.Content.PM.PackageManager { }

		public static readonly List<Activity> Stack = new List<Activity> ();
		public static readonly List<Dialog> Dialogs = new List<Dialog> ();
		public static readonly List<string> Toasts = new List<string> ();
		public static readonly List<Tuple<int, Notification>> Notifications = new List<Tuple<int, Notification>> ();
		public static readonly List<External> Externals = new List<External> ();
		public static readonly List<Alarm> Alarms = new List<Alarm> ();
		public static readonly List<PendingIntent> Pending = new List<PendingIntent> ();
		public static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service> ();
		public static readonly List<Android.Gms.Location.ILocationListener> LocationListeners = new List<Android.Gms.Location.ILocationListener> ();
		public static readonly List<string> LogLines = new List<string> ();
		public static readonly List<Exception> Crashes = new List<Exception> ();
		public static Android.Locations.Location LastLocation;
		public static View Focused;
		public static External Waiting;
		public static int? ExitStatus;
		static AlarmManager alarmManager;
		static NotificationManager notificationManager;
		static Android.Hardware.SensorManager sensorManager;
		static string scanText;
		static TaskCompletionSource<ZXing.Result> scan;

		static readonly List<Item> queue = new List<Item> ();
		static long uiClock, seq, lastTouch, baseMillis, bootMillis;
		static readonly Stopwatch watch = Stopwatch.StartNew ();
		static readonly Tracker tracker = new Tracker ();
		static Thread uiThread;

		public static void Reset (string dataDir)
		{
			Stack.Clear (); Dialogs.Clear (); Toasts.Clear (); Notifications.Clear (); Externals.Clear (); Alarms.Clear ();
			Pending.Clear (); Services.Clear (); LocationListeners.Clear (); LogLines.Clear (); Crashes.Clear ();
			lock (queue) queue.Clear ();
			LastLocation = null; Focused = null; Waiting = null; ExitStatus = null; scanText = null; scan = null; Language = "de";
			alarmManager = new AlarmManager (); notificationManager = new NotificationManager (); sensorManager = new Android.Hardware.SensorManager.Impl ();
			Resources = new Resources ();
			Application = new Application ();
			DataDir = dataDir;
			AssetManager = new AssetManager { root = Path.Combine (dataDir, "assets") };
			baseMillis = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds () - watch.ElapsedMilliseconds;
			bootMillis = NowMillis ();
			uiThread = Thread.CurrentThread;
		}

		// Clock: the device time runs on from the time it was set to. Setting it forward counts as time passing
		// (uptime moves on with it); setting it back leaves uptime where it was, as on a real device.
		public static long NowMillis () { return baseMillis + watch.ElapsedMilliseconds; }
		/// <summary>
		/// Android's elapsedRealtime ignores wall-clock changes in both directions, but here a
		/// forward change also raises ElapsedRealtime, because bootMillis stays put while
		/// baseMillis grows.
		/// </summary>
		public static void SetTime (DateTime local)
		{
			long delta = new DateTimeOffset (local).ToUnixTimeMilliseconds () - NowMillis ();
			baseMillis += delta;
			if (delta < 0) bootMillis += delta;
		}
		public static long ElapsedRealtime () { return Math.Max (0, NowMillis () - bootMillis); }

		/// <summary>
		/// Always returns 0, unlike android.util.Log, whose methods return the number of bytes
		/// written.
		/// </summary>
		public static int Log (string line) { lock (LogLines) LogLines.Add (line); return 0; }
		public static void Toast (string text) { lock (Toasts) Toasts.Add (text); }
		public static Java.IO.File Dir (string relative)
		{
			string p = Path.Combine (DataDir, relative);
			Directory.CreateDirectory (p);
			return new Java.IO.File (p);
		}

		// The UI queue.
		public static void Touch () { Interlocked.Exchange (ref lastTouch, watch.ElapsedMilliseconds); }
		public static void Post (Action action, long delay)
		{
			lock (queue) queue.Add (new Item { Due = uiClock + Math.Max (0, delay), Seq = seq++, Action = action });
			Touch ();
		}
		public static void RunOnUiThread (Action action)
		{
			if (Thread.CurrentThread == uiThread) action ();
			else Post (action, 0);
		}
		public static void Background (Action action) { new Task (action).Start (tracker); }
		public static bool Busy { get { return tracker.Running > 0 || Requesting; } }

		// HTTP requests the app sends (HttpWebRequest runs on HttpClient, which reports each one to the
		// "System.Net.Http" activity source) count as running until their answer is in, for at most 5 s,
		// so a server that never answers leaves the app's progress dialog on the screen to cancel.
		static readonly System.Collections.Concurrent.ConcurrentDictionary<System.Diagnostics.Activity, long> requests = new System.Collections.Concurrent.ConcurrentDictionary<System.Diagnostics.Activity, long> ();
		static bool Requesting { get { long now = watch.ElapsedMilliseconds; return requests.Values.Any (t => now - t < 5000); } }
		static readonly System.Diagnostics.ActivityListener http = Listen ();
		static System.Diagnostics.ActivityListener Listen ()
		{
			var l = new System.Diagnostics.ActivityListener {
				ShouldListenTo = s => s.Name == "System.Net.Http",
				Sample = (ref System.Diagnostics.ActivityCreationOptions<System.Diagnostics.ActivityContext> o) => System.Diagnostics.ActivitySamplingResult.AllData,
				ActivityStarted = a => requests [a] = watch.ElapsedMilliseconds,
				ActivityStopped = a => { long t; requests.TryRemove (a, out t); Touch (); }
			};
			System.Diagnostics.ActivitySource.AddActivityListener (l);
			return l;
		}

		// Runs app code as the UI thread does; what it starts with new Task (...).Start () is tracked.
		public static void Run (Action action)
		{
			var t = new Task (action);
			t.RunSynchronously (tracker);
			if (t.IsFaulted) {
				var e = t.Exception.InnerException;
				if (!(e is ExitException)) { Crashes.Add (e); Log ("crash: " + e); }
			}
		}

		// Pumps until the queue is idle, no tracked task runs and nothing was posted for a quiet period;
		// delayed posts run in their order without real sleeping. Then a screen pass; repeated while it posts work.
		public static bool Pump (int quietMillis, int timeoutMillis)
		{
			uiThread = Thread.CurrentThread;
			long deadline = watch.ElapsedMilliseconds + timeoutMillis;
			int passes = 0;
			while (ExitStatus == null) {
				if (watch.ElapsedMilliseconds > deadline) return false;
				Item it = null;
				lock (queue) {
					it = queue.Where (i => i.Due <= uiClock).OrderBy (i => i.Due).ThenBy (i => i.Seq).FirstOrDefault ();
					if (it != null) queue.Remove (it);
				}
				if (it != null) { Run (it.Action); Touch (); continue; }
				if (Busy || watch.ElapsedMilliseconds - Interlocked.Read (ref lastTouch) < quietMillis) { Thread.Sleep (5); continue; }
				lock (queue) {
					if (queue.Count > 0) { uiClock = queue.Min (i => i.Due); continue; }
				}
				if (passes++ >= 10) return true;
				long before = Interlocked.Read (ref lastTouch);
				Run (ScreenPass);
				// a request the pass started (the news page loads on its first draw) shows up from a pool thread
				if (Interlocked.Read (ref lastTouch) == before && !Busy) Thread.Sleep (50);
				if (Interlocked.Read (ref lastTouch) == before && !Busy) return true;
			}
			return true;
		}

		public static Activity Top { get { return Stack.LastOrDefault (); } }
		static void ScreenPass ()
		{
			var c = Top?.content;
			if (c == null) return;
			c.Layout ();
			c.Draw (new Android.Graphics.Canvas ());
		}

		public static void Exit (int status)
		{
			ExitStatus = status;
			Stack.Clear ();
			Dialogs.Clear ();
			throw new ExitException ();
		}

		// Activities.
		public static void StartActivity (Activity from, Intent intent, int requestCode)
		{
			if (intent.Component == null || !typeof (Activity).IsAssignableFrom (intent.Component)) {
				var e = new External { Intent = intent, From = from, RequestCode = requestCode };
				Externals.Add (e);
				if (requestCode >= 0) Waiting = e;
				return;
			}
			Post (() => Launch (intent, from, requestCode), 0);
		}
		public static void Launch (Intent intent, Activity caller, int requestCode)
		{
			var top = Top;
			if (top != null && top.GetType () == intent.Component && (intent.Flags & ActivityFlags.SingleTop) != 0) {
				top.DoNewIntent (intent);
				return;
			}
			var a = (Activity)Activator.CreateInstance (intent.Component);
			a.Intent = intent;
			a.caller = caller;
			a.requestCode = requestCode;
			top?.DoPause ();
			Stack.Add (a);
			a.DoCreate ();
			if (!Stack.Contains (a)) return;
			a.DoStart ();
			a.DoResume ();
			if (top != null && Stack.Contains (top)) top.DoStop ();
			InvalidateMenu (a);
		}
		public static void Finish (Activity a)
		{
			if (a.finishing) return;
			a.finishing = true;
			Post (() => {
				if (!Stack.Contains (a)) return;
				bool wasTop = a == Top;
				if (wasTop) a.DoPause ();
				Stack.Remove (a);
				var next = Top;
				if (wasTop && next != null) {
					next.DoStart ();
					if (a.caller == next && a.requestCode >= 0) next.DoResult (a.requestCode, a.resultCode, a.resultData);
					next.DoResume ();
					InvalidateMenu (next);
				}
				a.DoStop ();
				a.DoDestroy ();
			}, 0);
		}
		// A task stack (notification tap): the current task is cleared and the activity starts afresh.
		public static void StartTask (Intent intent)
		{
			Post (() => {
				EndActivities ();
				Launch (intent, null, -1);
			}, 0);
		}
		// Ends every activity of the task, the top first.
		static void EndActivities ()
		{
			foreach (var a in Stack.AsEnumerable ().Reverse ().ToList ()) { a.DoPause (); a.DoStop (); a.DoDestroy (); }
			Stack.Clear ();
		}
		public static void InvalidateMenu (Activity a)
		{
			Post (() => { if (Stack.Contains (a)) a.OnPrepareOptionsMenu (a.menu); }, 0);
		}

		// A reboot: the app's activities end; alarms, pending intents, services, notifications and queued work are gone; uptime starts at 0.
		public static void Reboot ()
		{
			// No BOOT_COMPLETED broadcast follows, unlike Android, which sends one to the
			// receivers registered for it once boot is done.
			EndActivities ();
			Dialogs.Clear (); Alarms.Clear (); Pending.Clear (); Services.Clear ();
			lock (Notifications) Notifications.Clear ();
			lock (queue) queue.Clear ();
			bootMillis = NowMillis ();
		}

		// Broadcasts, services, alarms, pending intents, notifications.
		public static void Broadcast (Intent intent)
		{
			IEnumerable<Type> targets = intent.Component != null ? new[] { intent.Component } : AppTypes ().Where (t =>
				typeof (BroadcastReceiver).IsAssignableFrom (t) && t.GetCustomAttributes<BroadcastReceiverAttribute> ().Any () &&
				t.GetCustomAttributes<IntentFilterAttribute> ().Any (f => f.Actions.Contains (intent.Action)));
			foreach (var t in targets.ToList ())
				Post (() => ((BroadcastReceiver)Activator.CreateInstance (t)).OnReceive (Application, intent), 0);
		}
		static int startId;
		public static ComponentName StartService (Intent intent)
		{
			Type t = intent.Component;
			Post (() => {
				Service s;
				// A new service gets no OnCreate call here, unlike Android, which calls onCreate
				// once before the first onStartCommand.
				if (!Services.TryGetValue (t, out s)) Services [t] = s = (Service)Activator.CreateInstance (t);
				s.OnStartCommand (intent, StartCommandFlags.None, ++startId);
			}, 0);
			return new ComponentName (t.FullName);
		}
		public static void StopService (Service s)
		{
			// The service is only dropped from Services and gets no OnDestroy call, unlike
			// Android, which calls onDestroy when a service stops.
			foreach (var k in Services.Where (p => p.Value == s).Select (p => p.Key).ToList ()) Services.Remove (k);
		}
		public static Java.Lang.Object SystemService (string name)
		{
			switch (name) {
			case Context.AlarmService: return alarmManager;
			case Context.NotificationService: return notificationManager;
			case Context.SensorService: return sensorManager;
			}
			// Any other name gives null here, while Android returns a manager for each of its
			// other system services, such as location or connectivity.
			return null;
		}
		public static Android.Hardware.SensorManager Sensors { get { return sensorManager; } }
		public static bool FilterEquals (Intent a, Intent b)
		{
			return a.Action == b.Action && a.Component == b.Component && a.Type == b.Type && a.Data?.ToString () == b.Data?.ToString () &&
				a.Categories.OrderBy (c => c).SequenceEqual (b.Categories.OrderBy (c => c));
		}
		public static PendingIntent GetPending (PendingIntent pi, PendingIntentFlags flags)
		{
			var old = Pending.FirstOrDefault (p => p.Same (pi));
			if (old != null) {
				if ((flags & PendingIntentFlags.UpdateCurrent) != 0) old.intent = pi.intent;
				return old;
			}
			// Only UpdateCurrent and NoCreate are acted on here, so CancelCurrent and OneShot are
			// ignored, though Android honours both.
			if ((flags & PendingIntentFlags.NoCreate) != 0) return null;
			Pending.Add (pi);
			return pi;
		}
		public static void SetAlarm (AlarmType type, long at, long interval, PendingIntent op)
		{
			Alarms.RemoveAll (a => a.Operation.Same (op));
			Alarms.Add (new Alarm { Type = type, At = at, Interval = interval, Operation = op });
		}
		static long AlarmNow (Alarm a) { return a.Type == AlarmType.Rtc || a.Type == AlarmType.RtcWakeup ? NowMillis () : ElapsedRealtime (); }
		public static int FireDueAlarms ()
		{
			var due = Alarms.Where (a => a.At <= AlarmNow (a)).OrderBy (a => a.At - AlarmNow (a)).ToList ();
			foreach (var a in due) {
				if (a.Interval > 0) { while (a.At <= AlarmNow (a)) a.At += a.Interval; }
				else Alarms.Remove (a);
				a.Operation.Send ();
			}
			return due.Count;
		}
		public static void Notify (int id, Notification n)
		{
			lock (Notifications) {
				Notifications.RemoveAll (x => x.Item1 == id);
				Notifications.Add (Tuple.Create (id, n));
			}
		}

		// Scanner.
		public static Task<ZXing.Result> Scan ()
		{
			if (scanText != null) {
				var r = Result (scanText);
				scanText = null;
				return Task.FromResult (r);
			}
			scan = new TaskCompletionSource<ZXing.Result> ();
			return scan.Task;
		}
		public static void ScanResult (string text)
		{
			if (scan != null) { var s = scan; scan = null; s.SetResult (Result (text)); }
			else scanText = text;
		}
		public static bool CancelScan ()
		{
			if (scan == null) return false;
			var s = scan; scan = null; s.SetResult (null);
			return true;
		}
		static ZXing.Result Result (string text) { return new ZXing.Result (text, null, null, ZXing.BarcodeFormat.QR_CODE); }

		// The app's own resources, found by reflection on its generated Resource class.
		static Type resourceClass;
		public static IEnumerable<Type> AppTypes ()
		{
			if (AppAssembly == null) return Enumerable.Empty<Type> ();
			try { return AppAssembly.GetTypes (); } catch (ReflectionTypeLoadException e) { return e.Types.Where (t => t != null); }
		}
		static Type ResourceKind (string kind)
		{
			if (resourceClass == null)
				resourceClass = AppTypes ().FirstOrDefault (t => t.Name == "Resource" && t.GetNestedType ("Layout") != null && t.GetNestedType ("Id") != null);
			return resourceClass?.GetNestedType (kind);
		}
		public static string ResourceName (string kind, int id)
		{
			var k = ResourceKind (kind);
			if (k == null) return null;
			return k.GetFields (BindingFlags.Public | BindingFlags.Static).FirstOrDefault (f => f.FieldType == typeof (int) && (int)f.GetValue (null) == id)?.Name;
		}
		public static int ResourceId (string kind, string name)
		{
			var f = ResourceKind (kind)?.GetField (name, BindingFlags.Public | BindingFlags.Static);
			if (f == null) throw new Resources.NotFoundException ("No " + kind.ToLowerInvariant () + " resource named " + name);
			return (int)f.GetValue (null);
		}
		public static IEnumerable<string> ResourceFiles (string folder, string pattern)
		{
			string d = Path.Combine (AppDir ?? ".", "Resources", folder);
			return Directory.Exists (d) ? Directory.GetFiles (d, pattern) : Enumerable.Empty<string> ();
		}
		public static string DrawableFile (int id) { return ResourceFile ("Drawable", id, ".*"); }
		// The file of resource ID under Resources/<kind in lower case>/, as on a device that has no such resource.
		public static string ResourceFile (string kind, int id, string extension)
		{
			string name = ResourceName (kind, id);
			// Only the folder named exactly for the kind is searched, so qualified folders such as
			// drawable-hdpi are never used, unlike Android, which picks the best-matching
			// qualified variant.
			string f = name == null ? null : ResourceFiles (kind.ToLowerInvariant (), name + extension).FirstOrDefault ();
			if (f == null) throw new Resources.NotFoundException ("Resource ID #0x" + id.ToString ("x"));
			return f;
		}
	}
}
