/*
 * Wraps the app's root XML node and turns its attributes into typed settings, using a default when
 * an attribute is absent. It also holds the registry of page models keyed by view ID: pages are
 * registered through addView and found again through lookupView. notifyGeofenceEnter scans that
 * same registry to pick the nearest page whose geofence contains a position, and shows that page's
 * message once per new hit. A static CurrentApp lets page models fall back to app-wide values such
 * as the geofencing message and radius. Static factories build list and content models from
 * synthetic FakeXmlNode trees instead of parsed XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using shared_base;


namespace shared_base
{
    public class AppModel
    {
        /// <summary>
        /// Root app node. Every getter reads its attributes, and the constructor builds Categories
        /// from it.
        /// </summary>
        private XmlNode node;
        /// <summary>
        /// Registry of page models keyed by view ID. addView overwrites an existing ID, and
        /// getModelMap hands out this same dictionary, so changes made through it affect lookups
        /// and geofence scans.
        /// </summary>
        private Dictionary<string, PageModel> nodeMap = new Dictionary<string, PageModel>();
        /// <summary>
        /// Maps an original image name to its replacement. A later addImageReplacement for the same
        /// name overwrites the earlier entry.
        /// </summary>
        private Dictionary<string, string> imageReplacements = new Dictionary<string, string>();
        /// <summary>
        /// -1 means the radius has not been read yet. getGeofencingRadius fills it on the first
        /// call and returns the stored value afterwards.
        /// </summary>
        private int cachedGeofencingRadius = -1;

        public AppModel(XmlNode node)
        {
            this.node = node;
            this.Categories = new ViewCategories(node);
        }

        public bool IsSubapp
        {
            get;
            set;
        }

        public BookmarkListViewModel BookmarkModel
        {
            get;
            set;
        }

        public Settings Settings
        {
            get;
            set;
        }

        /// <summary>
        /// Set by notifyGeofenceEnter to the page whose message was last shown, so the message is
        /// not repeated while the nearest hit stays the same.
        /// </summary>
        public PageModel LastGeofenceHit
        {
            get;
            set;
        }

        public PageModel LastGeofenceShown
        {
            get;
            set;
        }

        public ViewCategories Categories
        {
            get;
            private set;
        }

        public static void log(string message)
        {
            Console.WriteLine("dradavex: " + message);
        }

        /// <summary>
        /// Boolean flags here are true only when the attribute is exactly "1"; this one defaults to
        /// "0" when absent.
        /// </summary>
        public bool isAndroidUpdateExtra()
        {
            return this.node.getAttribute("android_update_extra", "0").Equals("1");
        }

        /// <summary>
        /// Among registered pages that have geofencing enabled, a point and a positive radius,
        /// picks the one nearest to the given point that lies strictly inside its own radius.
        /// Example: page A 30 m away with radius 50 and page B 10 m away with radius 20 both
        /// qualify, and B wins as the nearer one; a page 60 m away with radius 50 is skipped.
        /// </summary>
        public void notifyGeofenceEnter(PointInSpace point)
        {
            PageModel closest = null;
            double closestDistance = double.MaxValue;

            foreach (PageModel pm in nodeMap.Values)
            {
                if (pm.isGeofencingEnabled())
                {
                    PointInSpace p = pm.getPoint();
                    if (p != null)
                    {
                        int radius = pm.getGeofencingRadius();
                        if (radius > 0)
                        {
                            double d = p.getDistanceInMeters(point);
                            if (d < radius && closestDistance > d)
                            {
                                closestDistance = d;
                                closest = pm;
                            }
                        }
                    }
                }
            }

            // When no page contains the point, LastGeofenceHit keeps its previous value and
            // nothing is shown.
            if (closest != null)
            {
                // Pages are compared by ID, so entering the same page again in a row shows no
                // second toast. A different page replaces the last hit and shows its message,
                // which may come from the app-wide fallback in PageModel.
                if (LastGeofenceHit == null || !LastGeofenceHit.getID().Equals(closest.getID()))
                {
                    LastGeofenceHit = closest;
                    string msg = LastGeofenceHit.getGeofencingMessage();
                    Toast.toast(msg, false);
                }
            }
        }

        public bool getGeofencingDefault()
        {
            return this.node.getAttribute("geofencing_default", "0").Equals("1");
        }

        /// <summary>
        /// Unlike most flags here, this one defaults to "1", so it is on unless the attribute says
        /// otherwise.
        /// </summary>
        public bool hasListRedirect()
        {
            return this.node.getAttribute("list_redirect", "1").Equals("1");
        }

        /// <summary>
        /// Returns null when the attribute is missing or empty. hasGeofencingMessage tests for that
        /// null, and PageModel uses this value when a page has no message of its own.
        /// </summary>
        public String getGeofencingMessage()
        {
            return this.node.getNonEmptyAttribute("geofencing_message");
        }

        public bool hasGeofencingMessage()
        {
            return getGeofencingMessage() != null;
        }

        /// <summary>
        /// The radius is compared with distances in meters in notifyGeofenceEnter and defaults to
        /// 50. The first call parses and stores it; a non-numeric value makes Convert.ToInt32 throw
        /// a FormatException.
        /// </summary>
        public int getGeofencingRadius()
        {
            if (cachedGeofencingRadius != -1)
            {
                return cachedGeofencingRadius;
            }

            this.cachedGeofencingRadius = Convert.ToInt32(this.node.getAttribute("geofencing_radius", "50"));
            return this.cachedGeofencingRadius;
        }

        public string getAugrealFlipIcon()
        {
            return this.node.getNonEmptyAttribute("augreal_flip_icon");
        }

        public string getAugrealCategoryIcon()
        {
            return this.node.getNonEmptyAttribute("augreal_category_icon");
        }

        public int getMinimumSplashTime()
        {
            return Convert.ToInt32(this.node.getAttribute("min_splash_time", "0"));
        }

        /// <summary>
        /// The caller's default is turned into a string so it can pass through getAttribute and be
        /// parsed back. A missing attribute therefore returns defaultValue unchanged; the other
        /// text margin getters work the same way.
        /// </summary>
        public int getTextMarginIOS(int defaultValue)
        {
            return Convert.ToInt32(this.node.getAttribute("text_margin_ios", "" + defaultValue));
        }

        public int getTextMarginWideIOS(int defaultValue)
        {
            return Convert.ToInt32(this.node.getAttribute("text_margin_wide_ios", "" + defaultValue));
        }

        public int getTextMarginAndroid(int defaultValue)
        {
            return Convert.ToInt32(this.node.getAttribute("text_margin_android", "" + defaultValue));
        }

        public int getTextMarginWideAndroid(int defaultValue)
        {
            return Convert.ToInt32(this.node.getAttribute("text_margin_wide_android", "" + defaultValue));
        }

        /// <summary>
        /// Each font getter returns the literal "system" when its attribute is absent.
        /// </summary>
        public string getFontHeader()
        {
            return this.node.getAttribute("font_header", "system");
        }

        public string getFontSubheader()
        {
            return this.node.getAttribute("font_subheader", "system");
        }

        public string getFontContent()
        {
            return this.node.getAttribute("font_content", "system");
        }

        public string getFontContentBold()
        {
            return this.node.getAttribute("font_content_bold", "system");
        }

        public string getFontContentItalic()
        {
            return this.node.getAttribute("font_content_italic", "system");
        }

        /// <summary>
        /// Parsed with the invariant culture, so "1.25" reads as one and a quarter whatever the
        /// device locale. A missing or empty attribute gives a factor of 1.
        /// </summary>
        public float getFontFactorHeader()
        {
            string key = "android_font_factor_header";
            return this.node.hasNonEmptyAttribute(key) ? (float)(Convert.ToDouble(this.node.getAttribute(key), CultureInfo.InvariantCulture.NumberFormat)) : 1f;
        }

        public float getFontFactorSubheader()
        {
            string key = "android_font_factor_subheader";
            return this.node.hasNonEmptyAttribute(key) ? (float)(Convert.ToDouble(this.node.getAttribute(key), CultureInfo.InvariantCulture.NumberFormat)) : 1f;
        }

        public float getFontFactorContent()
        {
            string key = "android_font_factor_content";
            return this.node.hasNonEmptyAttribute(key) ? (float)(Convert.ToDouble(this.node.getAttribute(key), CultureInfo.InvariantCulture.NumberFormat)) : 1f;
        }

        /// <summary>
        /// Returns 0 when no interval is configured.
        /// </summary>
        public int getAutoUpdateIntervalHours()
        {
            return this.node.hasNonEmptyAttribute("auto_update_interval") ? Convert.ToInt32(this.node.getAttribute("auto_update_interval")) : 0;
        }

        /// <summary>
        /// Falls back to auto_update_interval, and then to 0, when no initial interval is set.
        /// </summary>
        public int getInitialAutoUpdateIntervalHours()
        {
            return this.node.hasNonEmptyAttribute("initial_auto_update_interval") ? Convert.ToInt32(this.node.getAttribute("initial_auto_update_interval")) : this.getAutoUpdateIntervalHours();
        }

        public bool getInitialAutoUpdate()
        {
            return this.node.getAttribute("initial_auto_update", "0").Equals("1");
        }

        public bool getAutoUpdate()
        {
            return this.node.getAttribute("auto_update", "0").Equals("1");
        }

        public void addImageReplacement(String origImage, string replacement)
        {
            imageReplacements[origImage] = replacement;
        }

        /// <summary>
        /// Returns the name unchanged when no replacement is registered, so any image name can be
        /// passed through it.
        /// </summary>
        public String getImageReplacement(String origImage)
        {
            if (imageReplacements.ContainsKey(origImage))
            {
                return imageReplacements[origImage];
            }
            return origImage;
        }

        public bool hasImageReplacement(String origImage)
        {
            return imageReplacements.ContainsKey(origImage);
        }

        public Uri getServerUri(string path)
        {
            string url = "http://" + this.node.getAttribute("server_host") + ":" + this.node.getAttribute("server_port") + ((path.StartsWith("/")) ? "" : "/") + path;
            AppModel.log("uri: " + url);
            return new Uri(url);
        }
        /// <summary>
        /// Static current app. PageModel and SpecialViewModel read it for fallbacks and view
        /// lookups, so it must be set before those calls need it.
        /// </summary>
        public static AppModel CurrentApp
        {
            get;
            set;
        }

        /// <summary>
        /// A null or unknown ID returns null instead of throwing.
        /// </summary>
        public PageModel lookupView(string viewID)
        {
            if (viewID == null)
            {
                return null;
            }
            else
            {
                return nodeMap.ContainsKey(viewID) ? nodeMap[viewID] : null;
            }
        }

        public XmlNode getRootNode()
        {
            return this.node;
        }

        public void addView(string viewID, PageModel view)
        {
            nodeMap[viewID] = view;
        }

        public Dictionary<string, PageModel> getModelMap()
        {
            return this.nodeMap;
        }

        public List<string> getWebContexts()
        {
            List<string> ret = new List<string>();
            if (this.node.hasNonEmptyAttribute("web_context"))
            {
                string list = this.node.getNonEmptyAttribute("web_context");
                foreach (string s in list.Split(new char[] { ';' }))
                {
                    ret.Add(s.Trim().Replace("http://", "").Replace("https://", ""));
                }
            }
            return ret;
        }

        public string getFont()
        {
            return this.node.getNonEmptyAttribute("custom_font");
        }

        public bool userInteractionEnabled()
        {
            return this.node.getAttribute("user_interaction", "0").Equals("1");
        }

        public bool hasCompassIcon()
        {
            return (getCompassIcon() != null);
        }

        public string getCompassIcon()
        {
            return this.node.getNonEmptyAttribute("compass_icon");
        }

        public bool hasBackToTopAppIcon()
        {
            return (getBackToTopAppIcon() != null);
        }

        public string getBackToTopAppIcon()
        {
            return this.node.getNonEmptyAttribute("back_to_topapp_icon");
        }

        public bool hasLinkColor()
        {
            return this.node.hasNonEmptyAttribute("link_color");
        }

        public MenuItemModel[] MenuItems
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to 100 when the attribute is missing or empty.
        /// </summary>
        public int getNearthisCount()
        {
            return this.node.hasNonEmptyAttribute("nearthis_count") ? Convert.ToInt32(this.node.getNonEmptyAttribute("nearthis_count")) : 100;
        }

        /// <summary>
        /// Priority-specific keys are formed by appending the number, so priority 2 reads
        /// priority_color_2. The has/get pairs let callers check for the attribute before parsing a
        /// color.
        /// </summary>
        public bool hasPriorityColor(int priority)
        {
            string key = "priority_color_" + priority;
            return this.node.hasNonEmptyAttribute(key);
        }

        public bool hasPriorityGradient(int priority)
        {
            string key = "priority_gradient_" + priority;
            return this.node.hasNonEmptyAttribute(key);
        }

        public string getGalleryHeaderOverlay()
        {
            return this.node.getAttribute("gallery_image_overlay_icon", "internal:badge.png");
        }

        public string getMapHeaderOverlay()
        {
            return this.node.getAttribute("map_image_overlay_icon", "internal:Karte.png");
        }

        /// <summary>
        /// Defaults to 30000 when the attribute is absent.
        /// </summary>
        public int getSearchMaxDistance()
        {
            return Convert.ToInt32(this.node.getAttribute("search_max_distance", "30000"));
        }

        public bool hasItemGradient()
        {
            string key = "itemgradient";
            return this.node.hasNonEmptyAttribute(key);
        }

        public Android.Graphics.Color getLinkColor()
        {
            return this.node.getColor("link_color");
        }

        public Android.Graphics.Color getPriorityColor(int priority)
        {
            string key = "priority_color_" + priority;
            return this.node.getColor(key);
        }

        /// <summary>
        /// Reads a color list from the priority-specific attribute and turns it into a gradient
        /// drawable through ImageUtils.
        /// </summary>
        public Android.Graphics.Drawables.Drawable getPriorityGradient(int priority)
        {
            string key = "priority_gradient_" + priority;
            Android.Graphics.Color[] colors = this.node.getColors(key);
            return ImageUtils.createGradientDrawable(colors);
        }

        public Android.Graphics.Drawables.Drawable getItemGradient()
        {
            string key = "itemgradient";
            Android.Graphics.Color[] colors = this.node.getColors(key);
            return ImageUtils.createGradientDrawable(colors);
        }

        public bool hasPageDotUnselectedColor()
        {
            return this.node.hasNonEmptyAttribute("page_dot_unselected_color");
        }

        public Android.Graphics.Color getPageDotUnselectedColor()
        {
            return this.node.getColor("page_dot_unselected_color");
        }

        public bool hasPageDotSelectedColor()
        {
            return this.node.hasNonEmptyAttribute("page_dot_selected_color");
        }

        public Android.Graphics.Color getPageDotSelectedColor()
        {
            return this.node.getColor("page_dot_selected_color");
        }

        public bool topBarIconTint()
        {
            return this.node.getAttribute("top_bar_icon_tint", "1").Equals("1");
        }

        /// <summary>
        /// True if either attribute is set. The getters below prefer app_control_color when both
        /// are present.
        /// </summary>
        public bool hasAppControlTintColor()
        {
            return this.node.hasNonEmptyAttribute("top_bar_tint_color") || this.node.hasNonEmptyAttribute("app_control_color");
        }

        public string getAppControlTintColorRaw()
        {
            return this.node.hasNonEmptyAttribute("app_control_color")
                ? this.node.getNonEmptyAttribute("app_control_color")
                : this.node.getNonEmptyAttribute("top_bar_tint_color");
        }

        public Android.Graphics.Color getAppControlTintColor()
        {
            return this.node.hasNonEmptyAttribute("app_control_color")
                ? this.node.getColor("app_control_color")
                : this.node.getColor("top_bar_tint_color");
        }

        public bool hasAppFixedTitleColor()
        {
            return this.node.hasNonEmptyAttribute("app_fixed_title_color");
        }

        public Android.Graphics.Color getAppFixedTitleColor()
        {
            return this.node.getColor("app_fixed_title_color");
        }

        public bool hasBottomBarTintColor()
        {
            return this.node.hasNonEmptyAttribute("bottom_bar_tint_color");
        }

        public Android.Graphics.Color getBottomBarTintColor()
        {
            return this.node.getColor("bottom_bar_tint_color");
        }

        public int getXmlVersion()
        {
            return Convert.ToInt32(this.node.getAttribute("xml_version"));
        }

        public int getXmlVersionFunctional()
        {
            return Convert.ToInt32(this.node.getAttribute("xml_version_functional"));
        }

        public string getID()
        {
            return this.node.getAttribute("id");
        }

        /// <summary>
        /// Builds a ListViewModel from parallel arrays: item i gets titles[i] as its text and
        /// actions[i] as its action_target, so actions must be at least as long as titles. The list
        /// node carries pageTitle as header_line.
        /// </summary>
        public static ListViewModel createListModel(String[] titles, String[] actions, String pageTitle = "",
                                                    String[] additionalOptionPairs = null)
        {
            FakeXmlNode list = new FakeXmlNode("list", "", new string[] { "header_line", pageTitle }, null);
            for (int i = 0; i < titles.Length; i++)
            {
                FakeXmlNode item = new FakeXmlNode("listitem", titles[i], new string[] { "action_target", actions[i] }, null);
                if (additionalOptionPairs != null)
                {
                    // additionalOptionPairs is read as a name at each even index and its value at
                    // the next index, and each pair is put on the list node. An odd length throws
                    // IndexOutOfRangeException.
                    for (int j = 0; j < additionalOptionPairs.Length; j += 2)
                    {
                        list.putAttribute(additionalOptionPairs[j], additionalOptionPairs[j + 1]);
                    }
                }
                list.addChild(item);
            }
            return new ListViewModel(list, null, true);
        }

        /// <summary>
        /// Builds a ContentModel from a synthetic chain of view, block and content nodes, wrapping
        /// each level so the content has a BlockModel parent whose ViewModel carries an id.
        /// </summary>
        public static ContentModel createContentModel()
        {
            FakeXmlNode view = new FakeXmlNode("view", "", new string[] { "id", "xxx" }, null);
            FakeXmlNode block = new FakeXmlNode("block", "", new string[] { }, null);
            FakeXmlNode content = new FakeXmlNode("content", "", new string[] { }, null);
            ViewModel view_model = new ViewModel(view);
            BlockModel block_model = new BlockModel(block, view_model);
            return new ContentModel(content, block_model);
        }
    }
}
