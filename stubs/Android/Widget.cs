// Stands in for Mono.Android's Android.Widget: widgets keep their state and listeners for the device.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Device;

namespace Android.Widget
{
	public enum ChoiceMode { None = 0 }
	public enum GridOrientation { Vertical = 1 }
	public enum Orientation { Horizontal = 0, Vertical = 1 }
	public enum SpinnerMode { Dialog = 0 }
	public enum ToastLength { Short = 0, Long = 1 }
	public enum LayoutRules
	{
		LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignBottom = 8, AlignParentLeft = 9, AlignParentTop = 10,
		AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15
	}

	public class Toast : Java.Lang.Object
	{
		string text;
		/// <summary>
		/// The duration and context are ignored; the text goes to World.Toast when shown.
		/// </summary>
		public static Toast MakeText (Context context, string text, ToastLength duration) { return new Toast { text = text }; }
		public void Show () { World.Toast (text); }
	}

	public class FrameLayout : ViewGroup
	{
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams (int width, int height) : base (width, height) { }
			public GravityFlags Gravity { get; set; }
		}
		public FrameLayout (Context context) : base (context) { }
		internal override int MeasureHeight () { return children.Where (c => c.Visibility != ViewStates.Gone).Select (c => { c.Measure (0, 0); return c.MeasuredHeight; }).DefaultIfEmpty (0).Max (); }
	}
	public class LinearLayout : ViewGroup
	{
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams (int width, int height) : base (width, height) { }
		}
		public LinearLayout (Context context) : base (context) { }
		public Orientation Orientation { get; set; }
		/// <summary>
		/// Gravity is dropped here and in RelativeLayout, where Android uses it to place children.
		/// </summary>
		public void SetGravity (GravityFlags gravity) { }
	}
	public class RelativeLayout : ViewGroup
	{
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams (int w, int h) : base (w, h) { }
			public Dictionary<LayoutRules, int> Rules { get; } = new Dictionary<LayoutRules, int> ();
			public void AddRule (LayoutRules verb) { Rules [verb] = -1; }
			public void AddRule (LayoutRules verb, int anchor) { Rules [verb] = anchor; }
		}
		public RelativeLayout (Context context) : base (context) { }
		public void SetGravity (GravityFlags gravity) { }
	}
	public class AbsoluteLayout : ViewGroup { public AbsoluteLayout (Context context) : base (context) { } }
	public class GridLayout : ViewGroup
	{
		public class Spec : Java.Lang.Object { internal int start, size; }
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams () : base (WrapContent, WrapContent) { }
			public Spec ColumnSpec { get; set; }
			public Spec RowSpec { get; set; }
		}
		public GridLayout (Context context) : base (context) { }
		public bool UseDefaultMargins { get; set; }
		public GridOrientation Orientation { get; set; }
		public int ColumnCount { get; set; }
		public int RowCount { get; set; }
		public static Spec InvokeSpec (int start, int size) { return new Spec { start = start, size = size }; }
	}
	public class ScrollView : FrameLayout
	{
		int scrollY;
		public ScrollView (Context context) : base (context) { }
		public bool FillViewport { get; set; }
		/// <summary>
		/// Any y is kept without Android's clamping to the content range. Only a change of y calls
		/// OnScrollChanged, with the old left passed as 0; Android also reports a change of x.
		/// </summary>
		public void ScrollTo (int x, int y)
		{
			int old = scrollY;
			scrollY = y;
			if (old != y) ScrollChanged (x, y, 0, old);
		}
		/// <summary>
		/// Only scrolling up is ever reported; Android also reports downward scrolling while
		/// content remains below.
		/// </summary>
		public override bool CanScrollVertically (int direction) { return direction < 0 && scrollY > 0; }
	}
	public class CalendarView : FrameLayout
	{
		public CalendarView (Context context) : base (context) { }
		public long MaxDate { get; set; }
		public long MinDate { get; set; }
		internal override string Describe ()
		{
			return DateTimeOffset.FromUnixTimeMilliseconds (MinDate).LocalDateTime.ToString ("yyyy-MM-dd") + ".." + DateTimeOffset.FromUnixTimeMilliseconds (MaxDate).LocalDateTime.ToString ("yyyy-MM-dd");
		}
	}

	public class TextView : View
	{
		Java.Lang.ICharSequence text = new Java.Lang.String (string.Empty);
		float textSize = 42;
		public TextView (Context context) : base (context) { }

		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
		public string Text { get { return text.ToString (); } set { TextFormatted = new Java.Lang.String (value); } }
		public Java.Lang.ICharSequence TextFormatted
		{
			get { return text; }
			set {
				text = value ?? new Java.Lang.String (string.Empty);
				AfterTextChanged?.Invoke (this, new AfterTextChangedEventArgs ());
			}
		}
		public float TextSize { get { return textSize; } }
		public GravityFlags Gravity { get; set; }
		public Typeface Typeface { get; set; } = Typeface.Default;
		public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
		public string Hint { get; set; }
		/// <summary>
		/// These setters ignore their arguments, unlike Android's TextView, which applies the
		/// colours and line limits.
		/// </summary>
		public void SetLinkTextColor (Color color) { }
		public void SetMaxLines (int maxlines) { }
		public void SetSingleLine () { }
		public void SetSingleLine (bool singleLine) { }
		public void SetTextColor (Color color) { }
		public void SetTextColor (ColorStateList colors) { }
		public void SetTextSize (Android.Util.ComplexUnitType unit, float size) { textSize = Android.Util.TypedValue.ApplyDimension (unit, size, World.Resources.DisplayMetrics); }
		internal override int MeasureHeight () { return (int)(Math.Max (1, Text.Split ('\n').Length) * textSize * 1.2f); }
	}
	public class EditText : TextView { public EditText (Context context) : base (context) { Focusable = true; } }
	public class Button : TextView { public Button (Context context) : base (context) { } }
	public abstract class CompoundButton : Button
	{
		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs (bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; private set; }
		}
		bool isChecked;
		protected CompoundButton (Context context) : base (context) { Click += (s, e) => Checked = !Checked; }
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;
		public bool Checked
		{
			get { return isChecked; }
			set {
				if (isChecked == value) return;
				isChecked = value;
				CheckedChange?.Invoke (this, new CheckedChangeEventArgs (value));
			}
		}
	}
	public class Switch : CompoundButton { public Switch (Context context) : base (context) { } }

	public class ImageView : View
	{
		public sealed class ScaleType : Java.Lang.Object
		{
			public static ScaleType Center { get; } = new ScaleType ();
			public static ScaleType CenterInside { get; } = new ScaleType ();
			public static ScaleType FitCenter { get; } = new ScaleType ();
			public static ScaleType FitXy { get; } = new ScaleType ();
		}
		public ImageView (Context context) : base (context) { }
		internal Bitmap Bitmap { get; private set; }
		internal Drawable Drawable { get; private set; }
		public void SetAdjustViewBounds (bool adjustViewBounds) { }
		public void SetImageBitmap (Bitmap bm) { Bitmap = bm; Drawable = null; }
		public void SetImageDrawable (Drawable drawable) { Drawable = drawable; Bitmap = null; }
		public void SetImageResource (int resId) { SetImageDrawable (Context.Resources.GetDrawable (resId)); }
		public void SetMaxHeight (int maxHeight) { }
		public void SetMaxWidth (int maxWidth) { }
		public void SetScaleType (ScaleType scaleType) { }
		internal override int MeasureHeight () { return Bitmap != null ? Bitmap.Height : 0; }
	}
	public class ImageButton : ImageView { public ImageButton (Context context) : base (context) { Clickable = true; } }

	public class ProgressBar : View
	{
		int progress;
		public ProgressBar (Context context) : base (context) { }
		public bool Indeterminate { get; set; }
		/// <summary>
		/// Lowering Max leaves a larger Progress as it is; Android's setMax clamps the progress
		/// down to the new maximum.
		/// </summary>
		public int Max { get; set; } = 100;
		public virtual int Progress { get { return progress; } set { progress = Math.Max (0, Math.Min (Max, value)); } }
	}
	public abstract class AbsSeekBar : ProgressBar { protected AbsSeekBar (Context context) : base (context) { } }
	public class SeekBar : AbsSeekBar
	{
		/// <summary>
		/// Empty here, where Android's event carries the seek bar, the progress and whether the
		/// user made the change.
		/// </summary>
		public class ProgressChangedEventArgs : EventArgs { }
		public SeekBar (Context context) : base (context) { }
		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
		public override int Progress
		{
			get { return base.Progress; }
			set { int old = base.Progress; base.Progress = value; if (old != base.Progress) ProgressChanged?.Invoke (this, new ProgressChangedEventArgs ()); }
		}
	}

	public interface IAdapter : Android.Runtime.IJavaObject
	{
		int Count { get; }
		Java.Lang.Object GetItem (int position);
		long GetItemId (int position);
		View GetView (int position, View convertView, ViewGroup parent);
		bool IsEmpty { get; }
	}
	public interface IListAdapter : IAdapter { }
	public interface ISpinnerAdapter : IAdapter { }
	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem (int position);
		public abstract long GetItemId (int position);
		public abstract View GetView (int position, View convertView, ViewGroup parent);
		public virtual bool IsEmpty { get { return Count == 0; } }
		public virtual bool HasStableIds { get { return false; } }
		public virtual int ViewTypeCount { get { return 1; } }
		public virtual int GetItemViewType (int position) { return 0; }
		public virtual bool AreAllItemsEnabled () { return true; }
		public virtual bool IsEnabled (int position) { return true; }
		// The list views pull their rows again on every screen pass.
		public void NotifyDataSetChanged () { }
	}
	public class ArrayAdapter : BaseAdapter
	{
		protected System.Collections.IList items;
		/// <summary>
		/// The resource is ignored; GetView makes a bare TextView, while Android inflates this
		/// layout for each row.
		/// </summary>
		public ArrayAdapter (Context context, int resource) { Context = context; }
		internal Context Context { get; private set; }
		public void SetDropDownViewResource (int resource) { }
		public override int Count { get { return items.Count; } }
		public override Java.Lang.Object GetItem (int position) { return items [position] as Java.Lang.Object; }
		public override long GetItemId (int position) { return position; }
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var tv = convertView as TextView ?? new TextView (Context);
			tv.Text = items [position].ToString ();
			return tv;
		}
	}
	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter (Context context, int textViewResourceId, T[] objects) : base (context, textViewResourceId) { items = objects.ToList (); }
	}

	public abstract class AdapterView : ViewGroup
	{
		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs (AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}
		public class ItemLongClickEventArgs : ItemClickEventArgs
		{
			public ItemLongClickEventArgs (AdapterView parent, View view, int position, long id) : base (parent, view, position, id) { }
		}
		public class ItemSelectedEventArgs : ItemClickEventArgs
		{
			public ItemSelectedEventArgs (AdapterView parent, View view, int position, long id) : base (parent, view, position, id) { }
		}
		protected AdapterView (Context context) : base (context) { }
		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		public View EmptyView { get; set; }
		internal int selection;
		public virtual void SetSelection (int position) { selection = position; }
		internal abstract IAdapter RawAdapter { get; }
		internal bool HasItemClick { get { return ItemClick != null; } }
		internal bool HasItemLongClick { get { return ItemLongClick != null; } }
		internal void RaiseItemClick (View row, int position, long id) { ItemClick?.Invoke (this, new ItemClickEventArgs (this, row, position, id)); }
		internal void RaiseItemLongClick (View row, int position, long id) { ItemLongClick?.Invoke (this, new ItemLongClickEventArgs (this, row, position, id)); }
		internal void RaiseItemSelected (int position) { ItemSelected?.Invoke (this, new ItemSelectedEventArgs (this, null, position, RawAdapter.GetItemId (position))); }
		// Rows are this view's children: headers, the adapter's rows, footers. Returns the row's position and id.
		internal virtual bool RowOf (View child, out int position, out long id) { position = -1; id = -1; return false; }

		internal override void Layout ()
		{
			var a = RawAdapter;
			bool empty = a == null || a.IsEmpty;
			if (EmptyView != null) {
				EmptyView.Visibility = empty ? ViewStates.Visible : ViewStates.Gone;
				Visibility = empty ? ViewStates.Gone : ViewStates.Visible;
			}
			base.Layout ();
		}
	}
	public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
	{
		protected AdapterView (Context context) : base (context) { }
		public T Adapter { get; set; }
		internal override IAdapter RawAdapter { get { return Adapter; } }
	}
	public abstract class AbsListView : AdapterView<IListAdapter>
	{
		public class ScrollEventArgs : EventArgs
		{
			/// <summary>
			/// Only the first visible item is carried; Android's arguments also give the visible
			/// and total item counts.
			/// </summary>
			public ScrollEventArgs (int first) { FirstVisibleItem = first; }
			public int FirstVisibleItem { get; private set; }
		}
		protected AbsListView (Context context) : base (context) { }
		public ChoiceMode ChoiceMode { get; set; }
		public Color CacheColorHint { get; set; }
		public Drawable Selector { get; set; }
		public event EventHandler<ScrollEventArgs> Scroll;
		public override void SetSelection (int position) { base.SetSelection (position); Scroll?.Invoke (this, new ScrollEventArgs (position)); }
	}
	public class ListView : AbsListView
	{
		readonly List<View> headers = new List<View> (), footers = new List<View> ();
		List<View> rows = new List<View> ();
		public ListView (Context context) : base (context) { }
		public bool ItemsCanFocus { get; set; }
		/// <summary>
		/// The data and isSelectable arguments are ignored here; Android keeps them for the
		/// header's row.
		/// </summary>
		public void AddHeaderView (View v, Java.Lang.Object data, bool isSelectable) { headers.Add (v); AddView (v); }
		public void AddFooterView (View v, Java.Lang.Object data, bool isSelectable) { footers.Add (v); AddView (v); }
		public void SetHeaderDividersEnabled (bool headerDividersEnabled) { }

		// Pulls every row from the adapter, handing back the row built last time as convertView.
		internal override void Layout ()
		{
			var a = Adapter;
			var fresh = new List<View> ();
			for (int i = 0; a != null && i < a.Count; i++) {
				View old = i < rows.Count ? rows [i] : null;
				if (old != null) old.parent = null;
				fresh.Add (a.GetView (i, old, this));
			}
			foreach (var r in rows.Except (fresh)) r.Detach ();
			rows = fresh;
			children.Clear ();
			children.AddRange (headers);
			foreach (var r in rows) {
				r.LayoutParameters = r.LayoutParameters ?? new LayoutParams (LayoutParams.MatchParent, LayoutParams.WrapContent);
				r.parent = this;
				if (attached) r.Attach ();
				children.Add (r);
			}
			children.AddRange (footers);
			base.Layout ();
		}
		internal override bool RowOf (View child, out int position, out long id)
		{
			position = children.IndexOf (child);
			int row = rows.IndexOf (child);
			id = row >= 0 ? Adapter.GetItemId (row) : -1;
			return position >= 0;
		}
	}
	public abstract class AbsSpinner : AdapterView<ISpinnerAdapter> { protected AbsSpinner (Context context) : base (context) { } }
	public class Spinner : AbsSpinner
	{
		bool selectedOnce;
		View shown;
		/// <summary>
		/// The mode is ignored, unlike Android, where Dialog shows the choices in a dialog.
		/// </summary>
		public Spinner (Context context, SpinnerMode mode) : base (context) { Clickable = true; }
		// Shows the selected item; the first layout reports the initial selection, as Android does.
		internal override void Layout ()
		{
			var a = Adapter;
			if (a != null && a.Count > 0) {
				if (shown != null) { children.Remove (shown); shown.parent = null; }
				shown = a.GetView (Math.Min (selection, a.Count - 1), shown, this);
				shown.parent = this;
				children.Clear ();
				children.Add (shown);
				if (!selectedOnce) { selectedOnce = true; World.Post (() => RaiseItemSelected (selection), 0); }
			}
			base.Layout ();
		}
		internal void Select (int position)
		{
			selection = position;
			RaiseItemSelected (position);
		}
		internal IEnumerable<string> ItemTexts ()
		{
			var a = Adapter;
			for (int i = 0; a != null && i < a.Count; i++) yield return a.GetItem (i)?.ToString () ?? string.Empty;
		}
	}

	public class SearchView : LinearLayout
	{
		public interface IOnQueryTextListener : Android.Runtime.IJavaObject
		{
			bool OnQueryTextChange (string newText);
			bool OnQueryTextSubmit (string query);
		}
		IOnQueryTextListener listener;
		public SearchView (Context context) : base (context) { }
		public bool Iconified { get; set; }
		internal string Query { get; private set; } = string.Empty;
		public virtual void OnActionViewCollapsed () { SetQuery (string.Empty, false); Iconified = true; }
		public virtual void OnActionViewExpanded () { Iconified = false; }
		public void SetOnQueryTextListener (IOnQueryTextListener listener) { this.listener = listener; }
		public void SetQuery (string query, bool submit)
		{
			query = query ?? string.Empty;
			bool changed = query != Query;
			Query = query;
			if (changed && listener != null) listener.OnQueryTextChange (query);
			// Submits even an empty query, whereas Android's SearchView submits only when the
			// query has text.
			if (submit && listener != null) listener.OnQueryTextSubmit (query);
		}
	}
}
