/*
 * Lists views near a reference point, each item showing its distance as a badge, sorted by
 * distance by default. The nearby views are looked up once in the constructor using the POI
 * filter. loadRawList turns them into list items each time the list is built.
 */
using System;
using System.Collections.Generic;
using Android.Widget;

namespace shared_base
{
    public class PointListViewModel : DynamicListViewModel
    {
        public PointListViewModel(XmlNode node, PointInSpace referencePoint, HashSet<string> poiFilter = null) : base(new XmlNode(node))
        {
            this.ReferencePoint = referencePoint;
            setPoiFilter(poiFilter, false);
            this.Views = PointInSpace.getNearViews(referencePoint, true, getPoiFilter());
            getNode().putAttribute("default_sort", "distance");
        }

        /// <summary>
        /// Pairs of a view and its distance; PointInSpace.getDistanceInfo turns the distance into
        /// badge text.
        /// </summary>
        public List<Tuple<ViewModel, double>> Views
        {
            get;set;
        }
        
        /// <summary>
        /// Skips views whose item is disabled or rejected by ItemFilter. Distances are not
        /// recomputed here, so they reflect the reference point given at construction.
        /// </summary>
        protected override List<ListItemModel> loadRawList()
        {
            List<ListItemModel> list = new List<ListItemModel>();
            foreach (Tuple<ViewModel, double> nearView in this.Views)
            {
                SpecialListItemModel listItemModel = new SpecialListItemModel(nearView.Item1.getNode(), this);
                if (!listItemModel.isEnabled())
                {
                    continue;
                }
                if (ItemFilter != null && !ItemFilter.include(listItemModel))
                {
                    continue;
                }
                            
                listItemModel.Badge = PointInSpace.getDistanceInfo(nearView.Item2);
                list.Add(listItemModel);
            }
            return list;

        }
    }
}
