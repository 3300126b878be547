// Stands in for the Android Support v4 library (Android.Support.V4.*).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Device;

namespace Android.Support.V4.App
{
	public class NotificationCompat : Java.Lang.Object { }
}

namespace Android.Support.V4.Content
{
	public abstract class WakefulBroadcastReceiver : BroadcastReceiver
	{
		/// <summary>
		/// No wake lock is taken here; the service is simply started.
		/// </summary>
		public static ComponentName StartWakefulService (Context context, Intent intent) { return context.StartService (intent); }
		/// <summary>
		/// This stub always returns true; the real call returns false when the intent carries no
		/// wake lock.
		/// </summary>
		public static bool CompleteWakefulIntent (Intent intent) { return true; }
	}
}

namespace Android.Support.V4.View
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }
		public virtual Java.Lang.Object InstantiateItem (ViewGroup container, int position) { throw new NotSupportedException (); }
		public virtual void DestroyItem (ViewGroup container, int position, Java.Lang.Object @object) { }
		public abstract bool IsViewFromObject (Android.Views.View view, Java.Lang.Object @object);
	}
	// Keeps the current page and its neighbours instantiated, as the real pager does.
	public class ViewPager : ViewGroup
	{
		public class PageSelectedEventArgs : EventArgs
		{
			public PageSelectedEventArgs (int position) { Position = position; }
			public int Position { get; private set; }
		}
		readonly Dictionary<int, Java.Lang.Object> pages = new Dictionary<int, Java.Lang.Object> ();
		internal int current;
		public ViewPager (Context context) : base (context) { }
		public event EventHandler<PageSelectedEventArgs> PageSelected;
		public PagerAdapter Adapter { get; set; }
		internal override void Layout ()
		{
			if (Adapter != null) {
				foreach (var p in pages.Keys.ToList ())
					if (Math.Abs (p - current) > 1) { Adapter.DestroyItem (this, p, pages [p]); pages.Remove (p); }
				for (int p = Math.Max (0, current - 1); p <= Math.Min (Adapter.Count - 1, current + 1); p++)
					if (!pages.ContainsKey (p)) pages [p] = Adapter.InstantiateItem (this, p);
			}
			base.Layout ();
		}
		// Only the current page shows.
		internal override IEnumerable<Android.Views.View> Children
		{
			get { Java.Lang.Object o; return pages.TryGetValue (current, out o) ? children.Where (c => Adapter.IsViewFromObject (c, o)) : Enumerable.Empty<Android.Views.View> (); }
		}
		internal override string Describe () { return Adapter == null ? null : "page " + (current + 1) + "/" + Adapter.Count; }
		internal void Swipe (int page)
		{
			if (Adapter == null || page < 0 || page >= Adapter.Count || page == current) return;
			current = page;
			PageSelected?.Invoke (this, new PageSelectedEventArgs (page));
		}
	}
}

namespace Android.Support.V4.Widget
{
	public class SwipeRefreshLayout : ViewGroup
	{
		public interface IOnRefreshListener : Android.Runtime.IJavaObject { void OnRefresh (); }
		IOnRefreshListener listener;
		public SwipeRefreshLayout (Context context) : base (context) { }
		public bool Refreshing { get; set; }
		/// <summary>
		/// By default the content never counts as scrolled, so a pull always refreshes when a
		/// listener is set.
		/// </summary>
		public virtual bool CanChildScrollUp () { return false; }
		/// <summary>
		/// The colours are ignored here.
		/// </summary>
		public void SetColorSchemeResources (params int[] colorResIds) { }
		public void SetOnRefreshListener (IOnRefreshListener listener) { this.listener = listener; }
		// A pull down: refreshes unless the content can still scroll up.
		internal bool Pull ()
		{
			if (listener == null || CanChildScrollUp ()) return false;
			Refreshing = true;
			listener.OnRefresh ();
			return true;
		}
		internal override string Describe () { return Refreshing ? "refreshing" : null; }
	}
}
