/*
 * Builds a list from category pairs named in the node's available_listings_top and
 * available_listings attributes, and can turn that list into a map of the views it opens.
 * loadRawList resolves each top and fine category pair through the app's categories and merges
 * their views without duplicates. asMapModel applies the last sort remembered for this pair of
 * attributes before collecting the views that can be mapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using Android.Locations;
using Android.Content;

namespace shared_base
{
    public class SpecialListViewModel : DynamicListViewModel
    {
        public SpecialListViewModel(XmlNode node) : base(node)
        {
            //nothing to see here
        }

        public bool isMap()
        {
            return node.getAttribute("map", "0").Equals("1");
        }

        public MapModel asMapModel()
        {

            List<ListItemModel> items = getListItems();

            // Key for the remembered sort. Example: available_listings "x,y" and
            // available_listings_top "a,b" give "x,y#a,b".
            string sorting_key = node.getAttribute("available_listings", string.Empty) + "#" + node.getAttribute("available_listings_top", string.Empty);


            // Without a remembered sort the items keep their list order. Sorting the copy from
            // getListItems leaves the cached list unchanged.
            TeltatiaSort sort = sorting_key != null && State.getState().LatestSorts.ContainsKey(sorting_key) ? State.getState().LatestSorts[sorting_key] : null;


            if (sort != null)
            {
                items.Sort(sort);
            }
            List<ViewModel> views = new List<ViewModel>();
            foreach (ListItemModel listItem in items)
            {
                String actionTarget = listItem.getActionTarget();
                // Only items whose target resolves to a ViewModel with a point end up on the map;
                // the rest are dropped.
                if (actionTarget != null)
                {
                    PageModel pageModel = AppModel.CurrentApp.lookupView(actionTarget);
                    if (pageModel != null && pageModel.hasPoint() && (pageModel is ViewModel))
                    {
                        views.Add(pageModel as ViewModel);
                    }
                }
            }
            return new MapModel(this, views.ToArray());
        }

        protected override List<ListItemModel> loadRawList()
        {

            List<ListItemModel> list = new List<ListItemModel>();

            string availableListingsTop = node.getNonEmptyAttribute("available_listings_top");
            string availableListings = node.getNonEmptyAttribute("available_listings");
            AppModel.log("available_listings_top: " + availableListingsTop);
            AppModel.log("available_listings: " + availableListings);
            HashSet<string> idSet = new HashSet<string>();
            // Both attributes are required; without either, the list is empty.
            if (availableListings != null && availableListingsTop != null)
            {
                String[] topIDs;
                String[] fineIDs;
                // Splitting depends only on the top attribute: with no comma there, each attribute
                // is taken whole as a single ID. Example: top "a,b" with fine "x,y" gives the
                // pairs (a, x) and (b, y).
                if (availableListingsTop.Contains(","))
                {
                    topIDs = availableListingsTop.Split(',');
                    fineIDs = availableListings.Split(',');
                }
                else
                {
                    topIDs = new string[1];
                    topIDs[0] = availableListingsTop;
                    fineIDs = new string[1];
                    fineIDs[0] = availableListings;
                }
                // Pairs are matched by position, so the counts must agree; otherwise the mismatch
                // is logged and no items are produced.
                if (fineIDs.Length == topIDs.Length)
                {
                    for (int i = 0; i < topIDs.Length; i++)
                    {
                        CategoryPair pair = AppModel.CurrentApp.Categories.get(topIDs[i], fineIDs[i]);
                        foreach (ViewModel view in pair.Views)
                        {
                            // A view listed under several pairs appears once, at its first
                            // accepted position. Its ID is recorded only after it passes the
                            // enabled and filter checks.
                            if (idSet.Contains(view.getID()))
                            {
                                continue;
                            }
                            SpecialListItemModel listItemModel = new SpecialListItemModel(view.getNode(), this);

                            if (!listItemModel.isEnabled())
                            {
                                continue;
                            }
                            if ((ItemFilter != null) && (!ItemFilter.include(listItemModel)))
                            {
                                continue;
                            }
                            list.Add(listItemModel);
                            idSet.Add(view.getID());
                        }

                    }

                }
                else
                {
                    AppModel.log("uneven category info! " + availableListingsTop + "|" + availableListings);
                }
            }

            return list;
        }

    }
}
