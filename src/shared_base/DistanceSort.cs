using System;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Core;
using Android.Content;

namespace shared_base
{
	public class DistanceSort : TeltatiaSort
	{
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

		/// <summary>
		/// Items whose views have no point compare as if float.MaxValue meters away, so they sort
		/// after located ones.
		/// </summary>
		public override int Compare (ListItemModel v0, ListItemModel v1)
		{
			PageModel pm = AppModel.CurrentApp.lookupView(v0.getActionTarget());
			PageModel sm = AppModel.CurrentApp.lookupView(v1.getActionTarget());
			
			if(pm != null && sm != null && pm.hasPoint () && sm.hasPoint ())
			{
				double d1 = pm.getPoint().getDistanceInMeters(referencePoint);
				double d2 = sm.getPoint().getDistanceInMeters(referencePoint);
				return priorityCompare(v0, v1, d1.CompareTo(d2));
			}
			else if(pm != null && sm != null && pm.hasPoint ())
			{
				double d1 = pm.getPoint().getDistanceInMeters(referencePoint);
				// For example, a view 500 m away against one without a point gives -1, placing the
				// located view first.
				return priorityCompare(v0, v1, d1.CompareTo(float.MaxValue));
			}
			else if(pm != null && sm != null && sm.hasPoint ())
			{
				double d2 = sm.getPoint().getDistanceInMeters(referencePoint);
				return priorityCompare(v0, v1, ((double)float.MaxValue).CompareTo(d2));
			}
			// Also reached when either view lookup returns null; then only priority decides.
			return priorityCompare(v0, v1, 0);
			
		}
		#endregion

	}
}
