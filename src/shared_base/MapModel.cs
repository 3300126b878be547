/*
 * Describes what a map screen shows: points of interest, optionally a route between a source and a
 * destination view, and a center point. Each constructor builds a FakeXmlNode tagged "view" that
 * is given the source page's node, or null when there is no page. It then fills only the fields
 * its case needs.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Content;
using ZXing.Mobile;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Support.V4.App;
using Android.Gms.Extensions;
using Android.Locations;
using Android.Util;
using Android.OS;
using Java.Lang;
using Android.Graphics;

namespace shared_base
{
    public class MapModel : PageModel
    {
        /// <summary>
        /// Route case: no points of interest, only the route and its two end views.
        /// </summary>
        public MapModel(PageModel pageModel, PointInSpace[] route, ViewModel src, ViewModel dest) :
            base(new FakeXmlNode("view", string.Empty, null, pageModel == null ? null : pageModel.getNode()))
        {
            this.Pois = new ViewModel[] { };
            this.Route = route;
            ViewModelDest = dest;
            ViewModelSrc = src;
        }

        /// <summary>
        /// pageModel must not be null here because its POI filter is read. Points keep the order
        /// returned by getNearViews, and Route, source and destination stay null.
        /// </summary>
        public MapModel(PageModel pageModel, PointInSpace referencePoint) :
            base(new FakeXmlNode("view", string.Empty, null, pageModel == null ? null : pageModel.getNode()))
        {

            List<Tuple<ViewModel, double>> nearViews = PointInSpace.getNearViews(referencePoint, false, pageModel.getPoiFilter());
            this.Pois = new ViewModel[nearViews.Count];
            for (int i = 0; i < nearViews.Count; i++)
            {
                Pois[i] = nearViews[i].Item1;
            }
        }

        /// <summary>
        /// Shows the given views as they are, such as the sorted ones from
        /// SpecialListViewModel.asMapModel.
        /// </summary>
        public MapModel(PageModel pageModel, ViewModel[] pois) :
            base(new FakeXmlNode("view", string.Empty, null, pageModel == null ? null : pageModel.getNode()))
        {

            this.Pois = pois;
        }

        public ViewModel[] Pois
        {
            get;set;
        }

        /// <summary>
        /// No constructor sets Center, so it stays null until assigned.
        /// </summary>
        public PointInSpace Center { get; set; }

        public PointInSpace[] Route { get; set; }
        public ViewModel ViewModelSrc { get; set; }
        public ViewModel ViewModelDest { get; set; }
    }
}
