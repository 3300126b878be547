/*
 * Orders list items by title, after item priority has been compared.
 */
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
		/// Title order only matters between items of equal priority, because priorityCompare
		/// returns its third argument only when the priorities tie.
		/// </summary>
		public override int Compare (ListItemModel lhs, ListItemModel rhs)
		{
			String lhsTitle = lhs.Title;
			String rhsTitle = rhs.Title;
			// A null Title on lhs would throw here.
			return priorityCompare(lhs, rhs, lhsTitle.CompareTo(rhsTitle));
		}

		public override string getName ()
		{
			return Strings.getString("sort.alphabet");
		}
		#endregion
	}
}
