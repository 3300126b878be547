/*
 * Abstract base for page models built on an XML view node; it reads page attributes and caches the
 * parsed point and geofencing settings on first use. The geofencing message and radius fall back
 * to AppModel.CurrentApp when the page lacks its own attribute. notifyModelUpdated fires all
 * registered ModelUpdateListeners together on the UI thread. A POI filter can come from the page's
 * category attributes, resolved through the app's categories, or be set from code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace shared_base
{
    public abstract class PageModel : ConditionalModel
    {
        /// <summary>
        /// Caches for getPoint, getGeofencingRadius and isGeofencingEnabled. -1 marks an int cache
        /// that is not filled yet, and for the enabled flag 0 and 1 stand for false and true.
        /// </summary>
        private PointInSpace cachedPoint;
        private int cachedGeofencingRadius = -1;
        private int cachedGeofencingEnabled = -1;

        private List<ModelUpdateListener> listeners = new List<ModelUpdateListener>();

        public PageModel(XmlNode node)
            : base(node, null)
        {
        }

        public ExtraEmailOption ExtraEmailOption
        {
            get;
            set;
        }

        protected override void rewriteAttributes()
        {
            State.rewriteActionAttributes(getNode(), this);
        }

        /// <summary>
        /// Null listeners are ignored. The same listener added twice is fired twice, and each
        /// remove call takes out one occurrence.
        /// </summary>
        public void addModelUpdateListener(ModelUpdateListener listener)
        {
            if (listener != null)
            {
                listeners.Add(listener);
            }
        }

        public void removeModelUpdateListener(ModelUpdateListener listener)
        {
            if (listener != null)
            {
                listeners.Remove(listener);
            }
        }

        public virtual bool isWetter()
        {
            return this.node.getNonEmptyAttribute("wetter_ort") != null;
        }

        public ModelFilter ItemFilter
        {
            get;
            set;
        }

        public PointInSpace ReferencePoint
        {
            get;
            set;
        }

        /// <summary>
        /// Posts the loop to the UI thread of MainActivity.CURRENT, so listeners run there and not
        /// on the caller's thread. The list is read when the posted action runs, not when it is
        /// posted.
        /// </summary>
        public void notifyModelUpdated()
        {
            Action act = delegate
            {
                foreach (var listener in listeners)
                {
                    listener.fire();
                }
            };
            dradavex.android.MainActivity.CURRENT.RunOnUiThread(act);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when a point is cached or when both
        /// latitude and longitude are non-empty.
        /// </summary>
        public bool hasPoint()
        {
            return cachedPoint != null || this.node.hasNonEmptyAttribute("latitude") && this.node.hasNonEmptyAttribute("longitude");
        }

        public virtual bool isSearchable()
        {
            return false;
        }

        /// <summary>
        /// Parses the point once and keeps it. When there is no point, null is returned and nothing
        /// is cached, so the check runs again on the next call.
        /// </summary>
        public PointInSpace getPoint()
        {
            if (cachedPoint != null)
            {
                return cachedPoint;
            }

            cachedPoint = hasPoint()
                ? new PointInSpace(this.node.getAttribute("latitude"), this.node.getAttribute("longitude"))
                : null;
            return cachedPoint;
        }

        /// <summary>
        /// Enabled unless geofencing_enabled is set to something other than "1", and only when the
        /// page has a point. The answer is fixed after the first call.
        /// </summary>
        public bool isGeofencingEnabled()
        {
            if (cachedGeofencingEnabled == -1)
            {
                bool enabled = this.node.getAttribute("geofencing_enabled", "1").Equals("1") && hasPoint();
                this.cachedGeofencingEnabled = enabled ? 1 : 0;
            }

            return cachedGeofencingEnabled == 1;
        }

        /// <summary>
        /// The page's own message wins. Without it the app-wide message is used, and the result is
        /// null when neither exists or no current app is set.
        /// </summary>
        public String getGeofencingMessage()
        {
            if (this.node.getNonEmptyAttribute("geofencing_message") == null && AppModel.CurrentApp != null)
            {
                return AppModel.CurrentApp.getGeofencingMessage();
            }
            return this.node.getNonEmptyAttribute("geofencing_message");
        }

        public bool hasGeofencingMessage()
        {
            return getGeofencingMessage() != null;
        }

        /// <summary>
        /// Resolution order: the page attribute, then the app's radius, then 50 when no current app
        /// is set. Whatever is found first is kept, so later changes to the app value are not seen
        /// by this page.
        /// </summary>
        public int getGeofencingRadius()
        {
            if (cachedGeofencingRadius != -1)
            {
                return cachedGeofencingRadius;
            }

            if (this.node.getNonEmptyAttribute("geofencing_radius") == null && AppModel.CurrentApp != null)
            {
                this.cachedGeofencingRadius = AppModel.CurrentApp.getGeofencingRadius();
                return this.cachedGeofencingRadius;
            }

            this.cachedGeofencingRadius = Convert.ToInt32(this.node.getAttribute("geofencing_radius", "50"));
            return this.cachedGeofencingRadius;
        }

        public string getFont()
        {
            return this.node.getNonEmptyAttribute("custom_font");
        }

        public string getID()
        {
            return this.node.getAttribute("id");
        }

        public string getCopyright()
        {
            return this.node.getNonEmptyAttribute("copyright");
        }

        public bool hasCopyright()
        {
            return getCopyright() != null;
        }

        public XmlNode getNode()
        {
            return this.node;
        }

        public bool hasBgColor()
        {
            return this.node.hasNonEmptyAttribute("background_color");
        }

        public bool hasFgColor()
        {
            return this.node.hasNonEmptyAttribute("foreground_color");
        }

        public Android.Graphics.Color getBgColor()
        {
            return this.node.getColor("background_color");
        }


        public Android.Graphics.Color getFgColor()
        {
            return this.node.getColor("foreground_color");
        }

        public int getPriority()
        {
            return this.node.hasNonEmptyAttribute("priority") ? Convert.ToInt32(this.node.getAttribute("priority")) : 0;
        }

        public string getListIcon()
        {
            return this.node.getNonEmptyAttribute("list_icon");
        }

        /// <summary>
        /// Only the first child is examined. A Menu child there becomes a MenuItemModel, flagged as
        /// a news item when this page is a SpecialViewModel of type news; any other first child
        /// gives null.
        /// </summary>
        public MenuItemModel getMenuItem()
        {
            XmlNode child = this.node.getChild(0);
            if (child != null && child.getTagName().Equals("Menu"))
            {
                return new MenuItemModel(child, this)
                {
                    IsNewsItem = this is SpecialViewModel &&
                                 ((SpecialViewModel) this).isNews()
                };
            }
            return null;
        }

        public virtual bool hasAutoAction()
        {
            return this.node.hasNonEmptyAttribute("auto_action");
        }

        public virtual string getAutoAction()
        {
            return this.node.getNonEmptyAttribute("auto_action");
        }

        public bool hasNavbarImage()
        {
            return getNavbarImage() != null;
        }

        public string getNavbarImage()
        {
            return this.node.getNonEmptyAttribute("navbar_image");
        }

        public bool hasNavbarTitle()
        {
            return getNavbarTitle() != null;
        }

        public string getNavbarTitle()
        {
            return this.node.getNonEmptyAttribute("navbar_title");
        }

        /// <summary>
        /// Filter set from code. forcedPoiFilterOverride lets it take precedence over the
        /// XML-derived filter in getPoiFilter.
        /// </summary>
        private HashSet<string> poiFilter;
        private bool forcedPoiFilterOverride;

        public void setPoiFilter(HashSet<string> poiFilter, bool forcedPoiFilterOverride = false)
        {
            this.poiFilter = poiFilter;
            this.forcedPoiFilterOverride = forcedPoiFilterOverride;
        }

        /// <summary>
        /// A forced, non-null code filter wins. Otherwise the XML filter is used whenever either
        /// attribute exists, and the code filter, which may be null, is used only when neither
        /// does.
        /// </summary>
        public HashSet<string> getPoiFilter()
        {
            if (forcedPoiFilterOverride && poiFilter != null)
            {
                return poiFilter;
            }

            HashSet<string> xmlSettings = loadPoiFilter();
            return xmlSettings != null ? xmlSettings : poiFilter;
        }

        public bool overrideOtherPoiFilters()
        {
            return this.node.getAttribute("poi_filter_override", "0").Equals("1");
        }

        /// <summary>
        /// Returns null only when both attributes are missing. If just one is present the result is
        /// an empty set, which still counts as a filter in getPoiFilter.
        /// </summary>
        public HashSet<string> loadPoiFilter()
        {
            string cat = this.node.getNonEmptyAttribute("poi_filter_top");
            string subcat = this.node.getNonEmptyAttribute("poi_filter");
            AppModel.log("poi_filter_top: " + cat);
            AppModel.log("poi_filter: " + subcat);
            if (cat == null && subcat == null)
            {
                return null;
            }

            HashSet<string> ret = new HashSet<string>();
            if (subcat != null && cat != null)
            {
                string[] cats, subcats;
                // Commas are split only when poi_filter_top contains one; otherwise both values
                // are taken whole, even if poi_filter has commas.
                if (cat.Contains(","))
                {
                    cats = cat.Split(new char[] { ',' });
                    subcats = subcat.Split(new char[] { ',' });
                }
                else
                {
                    cats = new string[] { cat };
                    subcats = new string[] { subcat };
                }
                // Positions pair up: "a,b" with "x,y" looks up categories (a,x) and (b,y) and adds
                // every view ID of each pair. Unequal counts log a message and leave the set
                // empty. The lookup needs AppModel.CurrentApp to be set.
                if (subcats.Length == cats.Length)
                {
                    for (int i = 0; i < cats.Length; i++)
                    {
                        CategoryPair pair = AppModel.CurrentApp.Categories.get(cats[i], subcats[i]);
                        foreach (ViewModel vm in pair.Views)
                        {
                            ret.Add(vm.getID());
                        }
                    }
                }
                else
                {
                    AppModel.log("uneven category info! " + cat + "|" + subcat);
                }
            }

            return ret;
        }
    }
}
