// Stands in for Mono.Android's Android.Text, Android.Text.Method and Android.Text.Style: text with its spans.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Views;

namespace Android.Text
{
	public enum SpanTypes { ExclusiveExclusive = 33 }
	public class AfterTextChangedEventArgs : EventArgs { }
	public class TextPaint : Paint { }
	public class Layout : Java.Lang.Object
	{
		public sealed class Alignment : Java.Lang.Object
		{
			readonly string name;
			Alignment (string name) { this.name = name; }
			public static Alignment AlignCenter { get; } = new Alignment ("center");
			public static Alignment AlignOpposite { get; } = new Alignment ("opposite");
			public override string ToString () { return name; }
		}
	}
	public interface ISpanned : Java.Lang.ICharSequence { }
	public interface ISpannable : ISpanned { }

	public class SpannableString : Java.Lang.Object, ISpannable
	{
		internal readonly string text;
		internal readonly List<Tuple<Java.Lang.Object, int, int>> spans = new List<Tuple<Java.Lang.Object, int, int>> ();
		public SpannableString (string source) { text = source ?? string.Empty; }
		public int Length () { return text.Length; }
		/// <summary>
		/// Flags are ignored, and any bad range throws a plain Java.Lang.Exception with this one
		/// message, whereas Android throws IndexOutOfBoundsException.
		/// </summary>
		public void SetSpan (Java.Lang.Object what, int start, int end, SpanTypes flags)
		{
			if (start < 0 || end > text.Length || start > end)
				throw new Java.Lang.Exception ("setSpan (" + start + " ... " + end + ") ends beyond length " + text.Length);
			spans.Add (Tuple.Create (what, start, end));
		}
		public override string ToString () { return text; }
		public IEnumerator<char> GetEnumerator () { return text.GetEnumerator (); }
		IEnumerator IEnumerable.GetEnumerator () { return text.GetEnumerator (); }
	}

	public class TextUtils : Java.Lang.Object
	{
		// Concatenates the texts and keeps every span, shifted to its new place.
		public static Java.Lang.ICharSequence ConcatFormatted (params Java.Lang.ICharSequence[] text)
		{
			var r = new SpannableString (string.Concat (text.Select (t => t.ToString ())));
			int offset = 0;
			foreach (var t in text) {
				// Only SpannableString inputs give up their spans here; Android's concat keeps the
				// spans of any Spanned and returns a plain String when none is spanned.
				if (t is SpannableString s)
					foreach (var sp in s.spans) r.spans.Add (Tuple.Create (sp.Item1, sp.Item2 + offset, sp.Item3 + offset));
				offset += t.ToString ().Length;
			}
			return r;
		}
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod : Android.Runtime.IJavaObject { }
	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		public static IMovementMethod Instance { get; } = new LinkMovementMethod ();
	}
}

namespace Android.Text.Style
{
	public interface IParagraphStyle : Android.Runtime.IJavaObject { }
	public interface IAlignmentSpan : IParagraphStyle { }
	public interface ILeadingMarginSpan : IParagraphStyle { }
	public abstract class CharacterStyle : Java.Lang.Object
	{
		public virtual void UpdateDrawState (TextPaint tp) { }
	}
	public abstract class MetricAffectingSpan : CharacterStyle
	{
		public abstract void UpdateMeasureState (TextPaint p);
	}
	public abstract class ClickableSpan : CharacterStyle
	{
		public abstract void OnClick (View widget);
	}
	public class URLSpan : ClickableSpan
	{
		public URLSpan (string url) { URL = url; }
		public string URL { get; private set; }
		public override void OnClick (View widget) { widget.Context.StartActivity (new Android.Content.Intent (Android.Content.Intent.ActionView, Android.Net.Uri.Parse (URL))); }
	}
	public class ForegroundColorSpan : CharacterStyle
	{
		public ForegroundColorSpan (Color color) { ForegroundColor = color; }
		public Color ForegroundColor { get; private set; }
	}
	public class UnderlineSpan : CharacterStyle { public UnderlineSpan () { } }
	public class AlignmentSpanStandard : Java.Lang.Object, IAlignmentSpan
	{
		public AlignmentSpanStandard (Android.Text.Layout.Alignment align) { Alignment = align; }
		public Android.Text.Layout.Alignment Alignment { get; private set; }
	}
	public class LeadingMarginSpanStandard : Java.Lang.Object, ILeadingMarginSpan
	{
		public LeadingMarginSpanStandard (int first, int rest) { First = first; Rest = rest; }
		public int First { get; private set; }
		public int Rest { get; private set; }
	}
}
