using System;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Core;
using Android.Content;

namespace shared_base
{
	public class AlphabetSort : TeltatiaSort
	{
		public AlphabetSort ()
		{
		}
		#region implemented abstract members of TeltatiaSort
		
		/// <summary>
		/// Orders by priority first, then by Title using culture-sensitive string comparison.
		/// </summary>
		public override int Compare (ListItemModel v0, ListItemModel v1)
		{
			String s0 = v0.Title;
			String s1 = v1.Title;
			// A null Title on v0 would throw here.
			return priorityCompare(v0, v1, s0.CompareTo(s1));
		}

		public override string getName ()
		{
			return Strings.getString("sort.alphabet");
		}
		#endregion
	}
}
