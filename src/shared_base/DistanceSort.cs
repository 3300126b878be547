/*
 * Orders list items by how far the page each item targets lies from a fixed reference point,
 * nearest first, after item priority has been compared.
 */
using System;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Core;
using Android.Content;

namespace shared_base
{
	public class DistanceSort : TeltatiaSort
	{
		/// <summary>
		/// Fixed at construction, so moving later does not change the order this instance produces.
		/// </summary>
		PointInSpace referencePoint;
		public DistanceSort (PointInSpace referencePoint)
		{
			this.referencePoint = referencePoint;
		}
		#region implemented abstract members of TeltatiaSort

		public override string getName ()
		{
			return Strings.getString("sort.distance");
		}

		public override int Compare (ListItemModel lhs, ListItemModel rhs)
		{
			PageModel lhsView = AppModel.CurrentApp.lookupView(lhs.getActionTarget());
			PageModel rhsView = AppModel.CurrentApp.lookupView(rhs.getActionTarget());
			
			if(lhsView != null && rhsView != null && lhsView.hasPoint () && rhsView.hasPoint ())
			{
				double lhsDistance = lhsView.getPoint().getDistanceInMeters(referencePoint);
				double rhsDistance = rhsView.getPoint().getDistanceInMeters(referencePoint);
				return priorityCompare(lhs, rhs, lhsDistance.CompareTo(rhsDistance));
			}
			else if(lhsView != null && rhsView != null && lhsView.hasPoint ())
			{
				double lhsDistance = lhsView.getPoint().getDistanceInMeters(referencePoint);
				return priorityCompare(lhs, rhs, lhsDistance.CompareTo(float.MaxValue));
			}
			else if(lhsView != null && rhsView != null && rhsView.hasPoint ())
			{
				double rhsDistance = rhsView.getPoint().getDistanceInMeters(referencePoint);
				return priorityCompare(lhs, rhs, ((double)float.MaxValue).CompareTo(rhsDistance));
			}
			return priorityCompare(lhs, rhs, 0);
			
		}
		#endregion

	}
}
