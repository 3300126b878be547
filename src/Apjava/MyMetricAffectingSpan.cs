using System;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;

namespace Apjava
{
	/// <summary>
	/// A span that draws and measures its text in the given typeface.
	/// </summary>
	public class MyMetricAffectingSpan : MetricAffectingSpan
	{
		private Typeface typeface;

		public MyMetricAffectingSpan (Typeface typeface)
		{
			this.typeface = typeface;
		}

		public override void UpdateDrawState (TextPaint tp)
		{
			tp.SetTypeface (typeface);
		}

		public override void UpdateMeasureState (TextPaint tp)
		{
			tp.SetTypeface (typeface);
		}
	}
}
