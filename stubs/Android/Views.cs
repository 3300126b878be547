// Stands in for Mono.Android's Android.Views: a real in-memory view tree, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Device;

namespace Android.Views
{
	[Flags]
	public enum GravityFlags { Top = 48, Bottom = 80, Left = 3, Right = 5, CenterVertical = 16, CenterHorizontal = 1, Center = 17 }
	public enum Keycode { Back = 4 }
	public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824 }
	public enum OverScrollMode { Always = 0 }
	[Flags] public enum ShowAsAction { Never = 0, Always = 2, CollapseActionView = 8 }
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	public enum WindowFeatures { ActionBar = 8 }
	[Flags] public enum WindowManagerFlags { KeepScreenOn = 128 }

	public interface IViewParent : Android.Runtime.IJavaObject { }
	public interface IViewManager : Android.Runtime.IJavaObject { }
	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent (Keycode code) { KeyCode = code; }
		public Keycode KeyCode { get; private set; }
	}
	public class ContextThemeWrapper : ContextWrapper { }
	public abstract class Window : Java.Lang.Object
	{
		internal class PhoneWindow : Window { }
		public WindowManagerFlags Flags { get; private set; }
		public void AddFlags (WindowManagerFlags flags) { Flags |= flags; }
	}
	public class Display : Java.Lang.Object
	{
		public void GetMetrics (Android.Util.DisplayMetrics m)
		{
			// Only the width, height and DensityDpi are copied; Android's getMetrics also fills
			// Density, ScaledDensity and the Xdpi and Ydpi fields.
			m.WidthPixels = World.Resources.DisplayMetrics.WidthPixels;
			m.HeightPixels = World.Resources.DisplayMetrics.HeightPixels;
			m.DensityDpi = World.Resources.DisplayMetrics.DensityDpi;
		}
		public void GetSize (Point outSize)
		{
			outSize.X = World.Resources.DisplayMetrics.WidthPixels;
			outSize.Y = World.Resources.DisplayMetrics.HeightPixels;
		}
	}
	public interface IWindowManager : Android.Runtime.IJavaObject { Display DefaultDisplay { get; } }
	internal class WindowManagerImpl : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display ();
	}

	public interface IMenuItemOnMenuItemClickListener : Android.Runtime.IJavaObject { bool OnMenuItemClick (IMenuItem item); }
	public interface IMenuItem : Android.Runtime.IJavaObject
	{
		int ItemId { get; }
		IMenuItem SetActionView (View view);
		IMenuItem SetIcon (int iconRes);
		IMenuItem SetOnMenuItemClickListener (IMenuItemOnMenuItemClickListener menuItemClickListener);
		void SetShowAsAction (ShowAsAction actionEnum);
	}
	public interface IMenu : Android.Runtime.IJavaObject
	{
		void Clear ();
		IMenuItem Add (int groupId, int itemId, int order, string title);
	}
	internal class MenuItemImpl : Java.Lang.Object, IMenuItem
	{
		public int ItemId { get; set; }
		public string Title;
		public int Icon;
		public View ActionView;
		public bool Expanded;
		public ShowAsAction Show;
		public IMenuItemOnMenuItemClickListener Listener;
		public IMenuItem SetActionView (View view) { ActionView = view; return this; }
		public IMenuItem SetIcon (int iconRes) { Icon = iconRes; return this; }
		public IMenuItem SetOnMenuItemClickListener (IMenuItemOnMenuItemClickListener l) { Listener = l; return this; }
		public void SetShowAsAction (ShowAsAction a) { Show = a; }
		public string Label { get { return !string.IsNullOrEmpty (Title) ? Title : Icon != 0 ? World.ResourceName ("Drawable", Icon) ?? Icon.ToString () : "#" + ItemId; } }
	}
	internal class MenuImpl : Java.Lang.Object, IMenu
	{
		public List<MenuItemImpl> Items = new List<MenuItemImpl> ();
		public void Clear () { Items.Clear (); }
		public IMenuItem Add (int groupId, int itemId, int order, string title)
		{
			var i = new MenuItemImpl { ItemId = itemId, Title = title };
			Items.Add (i);
			return i;
		}
	}

	public class View : Java.Lang.Object
	{
		public interface IOnClickListener : Android.Runtime.IJavaObject { void OnClick (View v); }
		public sealed class MeasureSpec : Java.Lang.Object
		{
			public static int MakeMeasureSpec (int size, MeasureSpecMode mode) { return (size & 0x3FFFFFFF) | (int)mode; }
		}

		protected static IList<int> EmptyStateSet = new int[0];
		protected static IList<int> EnabledStateSet = new[] { 16842910 };
		protected static IList<int> FocusedStateSet = new[] { 16842908 };
		protected static IList<int> SelectedStateSet = new[] { 16842913 };
		protected static IList<int> PressedEnabledStateSet = new[] { 16842919, 16842910 };
		protected static IList<int> PressedFocusedStateSet = new[] { 16842919, 16842908 };
		protected static IList<int> PressedSelectedStateSet = new[] { 16842919, 16842913 };
		protected static IList<int> EnabledFocusedStateSet = new[] { 16842910, 16842908 };

		IOnClickListener clickListener;
		internal ViewGroup parent;
		internal bool attached;
		internal int minHeight, paddingTop, paddingBottom;

		public View (Context context) { Context = context; }

		public Context Context { get; private set; }
		public int Id { get; set; } = -1;
		public ViewStates Visibility { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Clickable { get; set; }
		public bool LongClickable { get; set; }
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public bool DuplicateParentStateEnabled { get; set; }
		public bool ScrollbarFadingEnabled { get; set; }
		public bool VerticalFadingEdgeEnabled { get; set; }
		public Drawable Background { get; set; }
		public float Rotation { get; set; }
		public OverScrollMode OverScrollMode { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public int MeasuredHeight { get; private set; }

		public event EventHandler Click;
		public void SetOnClickListener (IOnClickListener l) { clickListener = l; }
		internal bool HasClick { get { return Click != null || clickListener != null; } }
		internal bool PerformClick ()
		{
			if (!HasClick) return false;
			Click?.Invoke (this, EventArgs.Empty);
			clickListener?.OnClick (this);
			return true;
		}

		public bool Post (Action action) { World.Post (action, 0); return true; }
		public bool PostDelayed (Action action, long delayMillis) { World.Post (action, delayMillis); return true; }
		/// <summary>
		/// Focus is granted whatever Focusable says; Android returns false and leaves focus alone
		/// for a view that cannot take it.
		/// </summary>
		public bool RequestFocus () { World.Focused = this; return true; }
		public void Invalidate () { }
		public virtual bool CanScrollVertically (int direction) { return false; }
		public void SetBackgroundColor (Color color) { Background = new ColorDrawable (color); }
		public void SetBackgroundDrawable (Drawable background) { Background = background; }
		public void SetMinimumHeight (int minHeight) { this.minHeight = minHeight; }
		/// <summary>
		/// The minimum width is dropped, unlike Android, which keeps it for measuring.
		/// </summary>
		public void SetMinimumWidth (int minWidth) { }
		/// <summary>
		/// Only top and bottom padding are kept; left and right are dropped, while Android stores
		/// all four.
		/// </summary>
		public void SetPadding (int left, int top, int right, int bottom) { paddingTop = top; paddingBottom = bottom; }
		/// <summary>
		/// Both measure specs are ignored. The height is the larger of the minimum height and the
		/// content plus vertical padding: a minimum of 100 with content 80 and padding 10+10 gives
		/// 100. Android's onMeasure honours the specs.
		/// </summary>
		public void Measure (int widthMeasureSpec, int heightMeasureSpec) { MeasuredHeight = Math.Max (minHeight, MeasureHeight () + paddingTop + paddingBottom); }
		internal virtual int MeasureHeight () { return 0; }

		/// <summary>
		/// Android returns null for id -1 (NO_ID), but asking for -1 here matches the first view
		/// whose Id was never set.
		/// </summary>
		public View FindViewById (int id) { return Find (v => v.Id == id); }
		internal virtual View Find (Func<View, bool> match) { return match (this) ? this : null; }

		protected virtual void OnDraw (Canvas canvas) { }
		protected virtual void OnDetachedFromWindow () { }
		protected virtual void OnScrollChanged (int l, int t, int oldl, int oldt) { }
		internal void ScrollChanged (int l, int t, int oldl, int oldt) { OnScrollChanged (l, t, oldl, oldt); }

		// One screen pass: onDraw, then the children for a group.
		internal virtual void Draw (Canvas canvas) { OnDraw (canvas); }
		internal virtual void Layout () { }
		internal virtual void Detach ()
		{
			if (!attached) return;
			attached = false;
			OnDetachedFromWindow ();
		}
		internal virtual void Attach () { attached = true; }
		internal virtual IEnumerable<View> Children { get { return Enumerable.Empty<View> (); } }
		internal virtual string Describe () { return null; }
	}

	public abstract class ViewGroup : View, IViewParent, IViewManager
	{
		public class LayoutParams : Java.Lang.Object
		{
			public const int FillParent = -1;
			public const int MatchParent = -1;
			public const int WrapContent = -2;
			public LayoutParams (int width, int height) { Width = width; Height = height; }
			public int Width { get; set; }
			public int Height { get; set; }
		}
		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams (int width, int height) : base (width, height) { }
			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }
			public void SetMargins (int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
		}

		internal readonly List<View> children = new List<View> ();
		public ViewGroup (Context context) : base (context) { }

		/// <summary>
		/// Every group here defaults to WrapContent both ways, while Android lets each layout pick;
		/// a vertical LinearLayout, for example, defaults to MatchParent width.
		/// </summary>
		public void AddView (View child) { AddView (child, child.LayoutParameters ?? new LayoutParams (LayoutParams.WrapContent, LayoutParams.WrapContent)); }
		public void AddView (View child, LayoutParams @params)
		{
			if (child.parent != null)
				throw new Java.Lang.Exception ("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.LayoutParameters = @params;
			child.parent = this;
			children.Add (child);
			if (attached) child.Attach ();
		}
		public void RemoveAllViews ()
		{
			foreach (var c in children.ToList ()) RemoveView (c);
		}
		public void RemoveView (View view)
		{
			if (!children.Remove (view)) return;
			view.parent = null;
			view.Detach ();
		}
		protected virtual void DispatchDraw (Canvas canvas)
		{
			foreach (var c in children.ToList ())
				if (c.Visibility == ViewStates.Visible) c.Draw (canvas);
		}
		internal override void Draw (Canvas canvas) { OnDraw (canvas); DispatchDraw (canvas); }
		internal override void Layout ()
		{
			foreach (var c in children.ToList ()) c.Layout ();
		}
		internal override View Find (Func<View, bool> match)
		{
			if (match (this)) return this;
			foreach (var c in children.ToList ()) {
				var f = c.Find (match);
				if (f != null) return f;
			}
			return null;
		}
		internal override void Attach () { base.Attach (); foreach (var c in children) c.Attach (); }
		internal override void Detach ()
		{
			if (!attached) return;
			foreach (var c in children) c.Detach ();
			base.Detach ();
		}
		internal override IEnumerable<View> Children { get { return children; } }
		internal override int MeasureHeight ()
		{
			int h = 0;
			foreach (var c in children)
				if (c.Visibility != ViewStates.Gone) { c.Measure (0, 0); h += c.MeasuredHeight; }
			return h;
		}
	}

	// Builds views from the app's Resources/layout/*.xml.
	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;
		internal LayoutInflater (Context context) { this.context = context; }
		public static LayoutInflater From (Context context) { return new LayoutInflater (context); }
		public View Inflate (int resource, ViewGroup root) { return Inflate (resource, root, root != null); }
		public View Inflate (int resource, ViewGroup root, bool attachToRoot)
		{
			View v = Inflater.Inflate (context, resource);
			if (root != null && attachToRoot) {
				root.AddView (v);
				return root;
			}
			return v;
		}
	}
}
