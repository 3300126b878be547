// Stands in for Mono.Android's Android.App: activities, action bar, dialogs, services, alarms, notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Device;

namespace Android.App
{
	public enum ActionBarNavigationMode { Tabs = 2 }
	public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2 }
	[Flags] public enum NotificationDefaults { Sound = 1, Lights = 4 }
	[Flags] public enum PendingIntentFlags { NoCreate = 0x20000000, UpdateCurrent = 0x8000000 }
	public enum ProgressDialogStyle { Horizontal = 1 }
	public enum Result { Canceled = 0, Ok = -1 }
	[Flags] public enum StartCommandFlags { None = 0 }
	public enum StartCommandResult { NotSticky = 2 }

	[AttributeUsage (AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public bool ExcludeFromRecents { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public string Label { get; set; }
		public string Theme { get; set; }
	}
	[AttributeUsage (AttributeTargets.Class)]
	public class ServiceAttribute : Attribute { }
	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
	public class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute (string[] actions) { Actions = actions; }
		public string[] Actions { get; private set; }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
	}

	public class Application : ContextWrapper
	{
		public interface IActivityLifecycleCallbacks : Android.Runtime.IJavaObject
		{
			void OnActivityCreated (Activity activity, Bundle savedInstanceState);
			void OnActivityDestroyed (Activity activity);
			void OnActivityPaused (Activity activity);
			void OnActivityResumed (Activity activity);
			void OnActivitySaveInstanceState (Activity activity, Bundle outState);
			void OnActivityStarted (Activity activity);
			void OnActivityStopped (Activity activity);
		}
		internal readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks> ();
		public void RegisterActivityLifecycleCallbacks (IActivityLifecycleCallbacks callback) { callbacks.Add (callback); }
		public void UnregisterActivityLifecycleCallbacks (IActivityLifecycleCallbacks callback) { callbacks.Remove (callback); }
		internal void Each (Action<IActivityLifecycleCallbacks> a) { foreach (var c in callbacks.ToList ()) a (c); }
	}

	public abstract class ActionBar : Java.Lang.Object
	{
		public interface ITabListener : Android.Runtime.IJavaObject
		{
			void OnTabReselected (Tab tab, FragmentTransaction ft);
			void OnTabSelected (Tab tab, FragmentTransaction ft);
			void OnTabUnselected (Tab tab, FragmentTransaction ft);
		}
		public abstract class Tab : Java.Lang.Object
		{
			internal class Impl : Tab { }
			internal string Text;
			internal ITabListener Listener;
			public Tab SetText (string text) { Text = text; return this; }
			public Tab SetTabListener (ITabListener listener) { Listener = listener; return this; }
		}
		internal class Impl : ActionBar { }
		internal readonly List<Tab> tabs = new List<Tab> ();
		internal Tab selected;
		internal bool homeAsUp;
		public ActionBarNavigationMode NavigationMode { get; set; }
		public Tab NewTab () { return new Tab.Impl (); }
		public void AddTab (Tab tab, int position, bool setSelected)
		{
			tabs.Insert (position, tab);
			if (setSelected) SelectTab (tab);
		}
		public void RemoveAllTabs () { tabs.Clear (); selected = null; }
		public void SetDisplayHomeAsUpEnabled (bool showHomeAsUp) { homeAsUp = showHomeAsUp; }
		internal void SelectTab (Tab tab)
		{
			var ft = new FragmentTransaction.Impl ();
			if (selected == tab) {
				tab.Listener?.OnTabReselected (tab, ft);
				return;
			}
			var old = selected;
			selected = tab;
			old?.Listener?.OnTabUnselected (old, ft);
			tab.Listener?.OnTabSelected (tab, ft);
		}
	}

	public class Fragment : Java.Lang.Object
	{
		internal View view;
	}
	public abstract class FragmentManager : Java.Lang.Object
	{
		internal class Impl : FragmentManager { }
		internal readonly Dictionary<int, Fragment> fragments = new Dictionary<int, Fragment> ();
		public Fragment FindFragmentById (int id) { Fragment f; return fragments.TryGetValue (id, out f) ? f : null; }
	}
	public abstract class FragmentTransaction : Java.Lang.Object { internal class Impl : FragmentTransaction { } }

	public class Activity : ContextThemeWrapper
	{
		internal MenuImpl menu = new MenuImpl ();
		internal View content;
		internal bool finishing, backTracked, started, resumed;
		internal Result resultCode = Result.Canceled;
		internal Intent resultData;
		internal Activity caller;
		internal int requestCode = -1;
		readonly ActionBar actionBar = new ActionBar.Impl ();
		readonly FragmentManager fragmentManager = new FragmentManager.Impl ();
		readonly Window window = new Window.PhoneWindow ();

		public Intent Intent { get; set; }
		public ActionBar ActionBar { get { return actionBar; } }
		public Application Application { get { return World.Application; } }
		public FragmentManager FragmentManager { get { return fragmentManager; } }
		public IWindowManager WindowManager { get { return World.WindowManager; } }
		public LayoutInflater LayoutInflater { get { return LayoutInflater.From (this); } }
		public Window Window { get { return window; } }

		public View FindViewById (int id) { return content?.FindViewById (id); }
		public void Finish () { World.Finish (this); }
		public void InvalidateOptionsMenu () { World.InvalidateMenu (this); }
		/// <summary>
		/// This stub always returns true with no checks. Android returns whether the feature is
		/// supported and throws once content has been set.
		/// </summary>
		public bool RequestWindowFeature (WindowFeatures featureId) { return true; }
		public void RunOnUiThread (Action action) { World.RunOnUiThread (action); }
		public void SetContentView (int layoutResID) { SetContentView (Inflater.Inflate (this, layoutResID)); }
		public void SetContentView (View view)
		{
			if (content == view) return;
			content?.Detach ();
			content = view;
			if (content != null) {
				if (content.parent != null) content.parent.RemoveView (content);
				content.Attach ();
			}
		}
		public void SetResult (Result resultCode) { SetResult (resultCode, null); }
		public void SetResult (Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }
		public void StartActivityForResult (Intent intent, int requestCode) { World.StartActivity (this, intent, requestCode); }

		public virtual bool OnKeyDown (Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back) backTracked = true;
			return keyCode == Keycode.Back;
		}
		public virtual bool OnMenuItemSelected (int featureId, IMenuItem item) { return false; }
		public virtual bool OnPrepareOptionsMenu (IMenu menu) { return true; }
		protected virtual void OnActivityResult (int requestCode, Result resultCode, Intent data) { }
		protected virtual void OnCreate (Bundle savedInstanceState) { Application.Each (c => c.OnActivityCreated (this, savedInstanceState)); }
		protected virtual void OnStart () { Application.Each (c => c.OnActivityStarted (this)); }
		protected virtual void OnRestart () { }
		protected virtual void OnResume () { Application.Each (c => c.OnActivityResumed (this)); }
		protected virtual void OnPause () { Application.Each (c => c.OnActivityPaused (this)); }
		protected virtual void OnStop () { Application.Each (c => c.OnActivityStopped (this)); }
		protected virtual void OnDestroy () { Application.Each (c => c.OnActivityDestroyed (this)); }
		protected virtual void OnNewIntent (Intent intent) { }

		internal void DoCreate () { OnCreate (null); }
		internal void DoStart () { if (started) OnRestart (); OnStart (); started = true; }
		internal void DoResume () { OnResume (); resumed = true; }
		internal void DoPause () { if (resumed) OnPause (); resumed = false; }
		internal void DoStop () { OnStop (); }
		internal void DoDestroy () { content?.Detach (); OnDestroy (); }
		internal void DoNewIntent (Intent i) { OnNewIntent (i); }
		internal void DoResult (int code, Result r, Intent data) { OnActivityResult (code, r, data); }
	}

	public class Dialog : Java.Lang.Object
	{
		internal string title;
		internal bool cancelable = true;
		public Dialog () { }
		public event EventHandler<DialogKeyEventArgs> KeyPress;
		public bool IsShowing { get { return World.Dialogs.Contains (this); } }
		public void Show () { if (!IsShowing) World.Dialogs.Add (this); }
		public void Dismiss () { World.Dialogs.Remove (this); }
		public void Cancel () { Dismiss (); }
		public void SetCancelable (bool flag) { cancelable = flag; }
		/// <summary>
		/// Ignored in this stub. On Android, passing true lets a touch outside the dialog cancel
		/// it.
		/// </summary>
		public void SetCanceledOnTouchOutside (bool cancel) { }
		public void SetTitle (string title) { this.title = title; }
		// Back goes to the key listener first; without one a cancelable dialog is cancelled.
		internal void Back ()
		{
			// A listener here always consumes the key. On Android, the dialog still handles back
			// when the listener returns false.
			if (KeyPress != null) {
				KeyPress (this, new DialogKeyEventArgs (Keycode.Back));
				return;
			}
			if (cancelable) Cancel ();
		}
		internal virtual IEnumerable<string> Lines () { yield return "dialog \"" + title + "\""; }
		internal virtual bool Press (string text) { return false; }
	}

	public class AlertDialog : Dialog
	{
		internal string message;
		internal View view;
		internal string[] items;
		internal EventHandler<DialogClickEventArgs> itemHandler;
		internal readonly SortedDictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>> buttons = new SortedDictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>> ();
		public void SetButton (int whichButton, string text, EventHandler<DialogClickEventArgs> handler) { buttons [whichButton] = Tuple.Create (text, handler); }
		public void SetMessage (string message) { this.message = message; }

		internal override IEnumerable<string> Lines ()
		{
			yield return "dialog" + (string.IsNullOrEmpty (title) ? string.Empty : " \"" + title + "\"") + (string.IsNullOrEmpty (message) ? string.Empty : " \"" + message + "\"") + Extra ();
			if (items != null) yield return "  items: " + string.Join (" | ", items);
			if (buttons.Count > 0) yield return "  buttons: " + string.Join (" | ", buttons.Values.Select (b => b.Item1));
		}
		internal virtual string Extra () { return string.Empty; }
		// A button or an item: its handler runs and the dialog closes.
		internal override bool Press (string text)
		{
			var b = buttons.FirstOrDefault (x => x.Value.Item1 == text);
			if (b.Value != null) {
				Dismiss ();
				b.Value.Item2?.Invoke (this, new DialogClickEventArgs (b.Key));
				return true;
			}
			int i = items == null ? -1 : Array.IndexOf (items, text);
			if (i < 0) return false;
			Dismiss ();
			itemHandler?.Invoke (this, new DialogClickEventArgs (i));
			return true;
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog d = new AlertDialog ();
			public Builder (Context context) { }
			public Builder SetTitle (string title) { d.SetTitle (title); return this; }
			public Builder SetMessage (string message) { d.message = message; return this; }
			public Builder SetView (View view) { d.view = view; return this; }
			public Builder SetItems (string[] items, EventHandler<DialogClickEventArgs> handler) { d.items = items; d.itemHandler = handler; return this; }
			public Builder SetPositiveButton (string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton ((int)DialogButtonType.Positive, text, handler); return this; }
			public Builder SetNegativeButton (string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton ((int)DialogButtonType.Negative, text, handler); return this; }
			public AlertDialog Show () { d.Show (); return d; }
		}
	}

	public class ProgressDialog : AlertDialog
	{
		int progress;
		public ProgressDialog (Context context) { }
		public bool Indeterminate { get; set; }
		public int Progress { get { return progress; } set { progress = value; } }
		public void SetProgressNumberFormat (string format) { }
		public void SetProgressPercentFormat (Java.Text.NumberFormat format) { }
		public void SetProgressStyle (ProgressDialogStyle style) { }
		internal override string Extra () { return Indeterminate ? " (progress)" : " (" + progress + "%)"; }
	}

	public abstract class Service : ContextWrapper
	{
		protected Service () { }
		public abstract IBinder OnBind (Intent intent);
		public virtual StartCommandResult OnStartCommand (Intent intent, StartCommandFlags flags, int startId) { return StartCommandResult.NotSticky; }
		public void StopSelf () { World.StopService (this); }
	}
	public abstract class IntentService : Service
	{
		protected IntentService () { }
		public override IBinder OnBind (Intent intent) { return null; }
		// Each intent is handled on a worker, then the service stops.
		public override StartCommandResult OnStartCommand (Intent intent, StartCommandFlags flags, int startId)
		{
			// StopSelf takes no start id here. Android's IntentService passes its start id, so
			// intents queued meanwhile keep the service running.
			World.Background (() => { try { OnHandleIntent (intent); } finally { StopSelf (); } });
			return StartCommandResult.NotSticky;
		}
		protected abstract void OnHandleIntent (Intent intent);
	}

	public class Notification : Java.Lang.Object
	{
		internal string title, text;
		internal bool autoCancel;
		internal PendingIntent contentIntent;
		public abstract class Style : Java.Lang.Object { internal string text; }
		public class BigTextStyle : Style
		{
			public BigTextStyle () { }
			public BigTextStyle BigText (string cs) { text = cs; return this; }
		}
		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification ();
			Style style;
			public Builder (Context context) { }
			public Notification Build () { if (style?.text != null) n.text = style.text; return n; }
			public Builder SetAutoCancel (bool autoCancel) { n.autoCancel = autoCancel; return this; }
			public Builder SetContentIntent (PendingIntent intent) { n.contentIntent = intent; return this; }
			public Builder SetContentText (string text) { n.text = text; return this; }
			public Builder SetContentTitle (string title) { n.title = title; return this; }
			public Builder SetDefaults (NotificationDefaults defaults) { return this; }
			public Builder SetSmallIcon (int icon) { return this; }
			public Builder SetStyle (Style style) { this.style = style; return this; }
		}
		public override string ToString () { return (string.IsNullOrEmpty (title) ? string.Empty : title + ": ") + text; }
	}
	public class NotificationManager : Java.Lang.Object
	{
		public void Notify (int id, Notification notification) { World.Notify (id, notification); }
	}

	// kind: broadcast or activity (a task stack).
	public sealed class PendingIntent : Java.Lang.Object
	{
		internal bool activity;
		internal int requestCode;
		internal Intent intent;
		internal bool Same (PendingIntent o) { return o.activity == activity && o.requestCode == requestCode && World.FilterEquals (o.intent, intent); }
		public static PendingIntent GetBroadcast (Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return World.GetPending (new PendingIntent { requestCode = requestCode, intent = new Intent (intent) }, flags);
		}
		public void Cancel () { World.Pending.RemoveAll (p => p.Same (this)); }
		internal void Send ()
		{
			if (!World.Pending.Any (p => p.Same (this))) return;
			if (activity) World.StartTask (new Intent (intent));
			else World.Broadcast (new Intent (intent));
		}
	}
	public sealed class TaskStackBuilder : Java.Lang.Object
	{
		readonly List<Intent> intents = new List<Intent> ();
		public static TaskStackBuilder Create (Context context) { return new TaskStackBuilder (); }
		public TaskStackBuilder AddNextIntent (Intent nextIntent) { intents.Add (new Intent (nextIntent)); return this; }
		/// <summary>
		/// Nothing is added here. On Android, this adds the parent activities declared in the
		/// manifest.
		/// </summary>
		public TaskStackBuilder AddParentStack (Java.Lang.Class sourceActivityClass) { return this; }
		public PendingIntent GetPendingIntent (int requestCode, PendingIntentFlags flags)
		{
			// Only the last intent is kept. Android's pending intent from this builder starts the
			// whole stack.
			return World.GetPending (new PendingIntent { activity = true, requestCode = requestCode, intent = intents.Last () }, flags);
		}
	}

	public class AlarmManager : Java.Lang.Object
	{
		public void Cancel (PendingIntent operation) { World.Alarms.RemoveAll (a => a.Operation.Same (operation)); }
		public void Set (AlarmType type, long triggerAtMillis, PendingIntent operation) { World.SetAlarm (type, triggerAtMillis, 0, operation); }
		public void SetInexactRepeating (AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) { World.SetAlarm (type, triggerAtMillis, intervalMillis, operation); }
		/// <summary>
		/// The window length is ignored and the alarm is due at the window start. Android may
		/// deliver it anywhere in the window.
		/// </summary>
		public void SetWindow (AlarmType type, long windowStartMillis, long windowLengthMillis, PendingIntent operation) { World.SetAlarm (type, windowStartMillis, 0, operation); }
	}
}
