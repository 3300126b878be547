/*
 * A SearchView that reports expand and collapse of its action view to the linked ApListView's
 * search wrapper, after the base handling. It passes true on expand and false on collapse, and
 * reports nothing while any link in that chain is null.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Views;

namespace dradavex.android
{
	public class CustomSearchview : SearchView
	{
		public CustomSearchview () :base(MainActivity.CURRENT)
		{
		}

		public ApListView ListView {
			get;
			set;
		}

		public override void OnActionViewCollapsed ()
		{
			base.OnActionViewCollapsed ();
			if (ListView != null && ListView.SearchViewWrapper != null && ListView.SearchViewWrapper.ExpandCloseAction != null) {
				ListView.SearchViewWrapper.ExpandCloseAction (false);
			} 
		}

		public override void OnActionViewExpanded ()
		{
			base.OnActionViewExpanded ();
			if (ListView != null && ListView.SearchViewWrapper != null && ListView.SearchViewWrapper.ExpandCloseAction != null) {
				ListView.SearchViewWrapper.ExpandCloseAction (true);
			} 
		}
	}
}
