/*
 * Base for the list sorts: subclasses supply Compare and a display name, and share priorityCompare
 * so higher-priority items come first whatever the sort key. getSorts builds the sorts a list node
 * enables and marks which of them is the default.
 */
using System.Collections.Generic;
using System;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Core;
using Android.Content;

namespace shared_base
{
public abstract class TeltatiaSort : Comparer<ListItemModel>
	{
		public abstract string getName();

		protected TeltatiaSort()
		{

		}
		
		/// <summary>
		/// Set by getSorts from the list node's default_sort attribute.
		/// </summary>
		public bool DefaultSort
		{
			get;
			set;
		}
		
		public virtual int getSkipCount (List<ListItemModel> items)
		{
			return 0;
		}
		
		/// <summary>
		/// For priorities 2 and 1, 2.CompareTo(1) is 1, negated to -1, so lhs comes first; equal
		/// priorities return defaultResult.
		/// </summary>
		protected int priorityCompare(ListItemModel lhs, ListItemModel rhs,  int defaultResult)
		{
			int lhsPriority = lhs.getPriority();
			int rhsPriority = rhs.getPriority();
			
			if(lhsPriority != rhsPriority)
			{
				return lhsPriority.CompareTo(rhsPriority) * -1;
			}
			return defaultResult;
		}
		

		
		/// <summary>
		/// Creates all sorts available for a listmodel
		/// </summary>
		/// <returns>The sorts.</returns>
		/// <param name="listModel">List model.</param>
		/// <param name="reference">an optional reference point. If empty, the current location will be used </param>
		public static List<TeltatiaSort> getSorts(DynamicListViewModel listModel, PointInSpace reference = null)
		{
			List<TeltatiaSort> sorts = new List<TeltatiaSort>();
			
			// Both built-in sorts are on unless their attribute is set to something other than 1.
			if(listModel.getNode().getAttribute("alphabet_sort", "1").Equals("1"))
			{
				sorts.Add(new AlphabetSort());
			}
			if(listModel.getNode().getAttribute("distance_sort", "1").Equals("1"))
			{		
				
				// With no reference given and no current location, the distance sort is left out.
				if (reference == null)
				{
					reference = State.CurrentLocation;
				}
				if(reference != null) 
				{
					sorts.Add(new DistanceSort(reference));
				}
			}
			
			foreach(ExtraSortOptsSort sort in ExtraSortOptsSort.getExtraSorts(listModel))
			{
				sorts.Add(sort);
			}
			
			
			string defaultSort = listModel.getNode().getNonEmptyAttribute("default_sort");
			
			if(defaultSort == null || defaultSort.Equals("alphabet"))
			{
				foreach(TeltatiaSort sort in sorts)
				{
					sort.DefaultSort = sort is AlphabetSort;
				}
			}
			else if (defaultSort.Equals("distance"))
			{
				// Falls back to the alphabet sort when no DistanceSort was added; if alphabet
				// sorting is disabled too, no sort is default.
				bool anyDefault = false;
				foreach(TeltatiaSort sort in sorts)
				{
					sort.DefaultSort = sort is DistanceSort;
					anyDefault |= sort.DefaultSort;
				}
				if(!anyDefault)
				{
					foreach(TeltatiaSort sort in sorts)
					{
						sort.DefaultSort = sort is AlphabetSort;
					}
				}
			}
			else 
			{
				// Any other value names an extra sort by its raw value, with the same alphabet
				// fallback.
				bool anyDefault = false;
				foreach(TeltatiaSort sort in sorts)
				{
					sort.DefaultSort = sort is ExtraSortOptsSort && ((ExtraSortOptsSort)sort).getRaw().Equals(defaultSort);
					anyDefault |= sort.DefaultSort;
				}
				if(!anyDefault)
				{
					foreach(TeltatiaSort sort in sorts)
					{
						sort.DefaultSort = sort is AlphabetSort;
					}
				}
			}
			
			return sorts;
		}
	}
}
