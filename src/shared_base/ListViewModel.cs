/*
 * Page model for list screens that builds its items from the "listitem" children of its node and
 * answers header, grid and color queries from node attributes. loadRawList filters the children,
 * getAllListitems copies and connects the result, and getListItems caches it unless caching is
 * off. Subclasses replace loadRawList to draw items from other sources. Edit operations do nothing
 * here and are overridden by editable lists. Header getters return empty strings or null when
 * attributes are absent, with "has" methods to check first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Locations;
using Android.Graphics;
using Android.Views;

namespace shared_base
{
    public class ListViewModel : PageModel, HeaderInfoModel
    {

        private PointInSpace referencePoint;
        private bool editable;
        private string emptyContentHint;
        /// <summary>
        /// Cached item list. Null means it has not been built or was cleared, and the next
        /// getListItems rebuilds it.
        /// </summary>
        private List<ListItemModel> listViewItems;

        /// <summary>
        /// When false, getListItems rebuilds the items on every call instead of reusing
        /// listViewItems.
        /// </summary>
        bool cacheChildModels = true;
        public ListViewModel(XmlNode node, PointInSpace referencePoint = null, bool cacheChildModels = true) : base(node)
        {

            this.referencePoint = referencePoint;
            this.editable = false;
            this.cacheChildModels = cacheChildModels;
            // By default, list items whose action target ends in "_UPDATE" are hidden;
            // getUpdateItem reaches them separately.
            SkipUpdateItem = true;
        }


        public bool SkipUpdateItem
        {
            get;set;
        }
        public string CurrentListSearch { get; set; }

        /// <summary>
        /// Only logs a warning when the value changes. The stored cache stays as it is until the
        /// next getListItems or reset.
        /// </summary>
        public void setCacheChildModels(bool v)
        {
            if (this.cacheChildModels != v)
            {
                AppModel.log("warn: cacheChildModels value changed!");
            }
            this.cacheChildModels = v;
        }

        /// <summary>
        /// Always rebuilds the cached items, even when caching is on, then notifies observers.
        /// </summary>
        public void reset(bool evenClearRawList = false)
        {
            if (evenClearRawList)
            {
            }
            listViewItems = getAllListitems();
            notifyModelUpdated();
        }

        public bool isEditable()
        {
            return editable;
        }

        public void setEditable(bool v)
        {
            editable = v;
        }

        public void setEmptyContentHint(string hint)
        {
            emptyContentHint = hint;
        }

        /// <summary>
        /// Falls back to the localized "list.empty.hint" text when no hint was set.
        /// </summary>
        public string getEmptyContentHint()
        {
            return (emptyContentHint == null) ? Strings.getString("list.empty.hint") : emptyContentHint;
        }

        public override bool isSearchable()
        {
            return node.getAttribute("searchable", "0").Equals("1");
        }

        /// <summary>
        /// Plain lists ignore edits; editable subclasses override this and moveItemBefore.
        /// </summary>
        public virtual void removeItem(ListItemModel item)
        {
        }

        public virtual void moveItemBefore(ListItemModel fromItem, ListItemModel toItem)
        {
        }

        public bool isCalendarList()
        {
            // True for any node not tagged "special" unless calendar_component is set to something
            // other than "1". Calling getListItems loads and caches the items as a side effect.
            if (!node.getTagName().Equals("special") &&
                node.getAttribute("calendar_component", "1").Equals("1"))
            {
                foreach (ListItemModel listItem in getListItems())
                {
                }
                return true;
            }
            return false;
        }

        protected virtual List<ListItemModel> loadRawList()
        {
            List<ListItemModel> list = new List<ListItemModel>();
            // A child is kept only if it is a "listitem", is not an update item while
            // SkipUpdateItem holds, does not target "_SETTINGS", is enabled by its own conditions,
            // and passes ItemFilter when one is set. The order follows the node's children.
            foreach (XmlNode child in node)
            {
                bool skip = !child.getTagName().Equals("listitem");
                // those cause more trouble than they bring convenience
                skip |= (SkipUpdateItem && (child.getAttribute("action_target", string.Empty).EndsWith("_UPDATE")));
                skip |= (child.getAttribute("action_target", string.Empty).EndsWith("_SETTINGS"));
                if (!skip)
                {
                    ListItemModel item = new ListItemModel(child, this);
                    if (!item.isEnabled())
                    {
                        continue;
                    }
                    // in another case filter delivers control path
                    if (ItemFilter != null && !ItemFilter.include(item))
                    {
                        continue;
                    }
                    list.Add(item);
                }
            }
            AppModel.log("all list item count: " + list.Count);
            return list;
        }

        public List<ListItemModel> getAllListitems()
        {
            List<ListItemModel> items = new List<ListItemModel>(loadRawList());
            ListItemModel.connect(items);
            return items;
        }

        /// <summary>
        /// Returns a fresh copy, so callers can sort or change the list without touching the cache.
        /// </summary>
        public List<ListItemModel> getListItems()
        {
            if (this.listViewItems == null || !this.cacheChildModels)
            {
                this.listViewItems = getAllListitems();
                ListItemModel.connect(this.listViewItems);
            }
            return new List<ListItemModel>(listViewItems);
        }

        /// <summary>
        /// The given list is copied in; passing null clears the cache so the next getListItems
        /// reloads from the node.
        /// </summary>
        public void setListItems(List<ListItemModel> listItems)
        {
            listViewItems = (listItems == null) ? null : new List<ListItemModel>(listItems);
            ListItemModel.connect(listViewItems);
        }

        /// <summary>
        /// Returns the first "listitem" child whose action target ends in "_UPDATE", or null. It
        /// does not check isEnabled or ItemFilter.
        /// </summary>
        public ListItemModel getUpdateItem()
        {
            foreach (XmlNode child in node)
            {
                if (child.getTagName().Equals("listitem") &&
                    child.getAttribute("action_target", string.Empty).EndsWith("_UPDATE"))
                {
                    return new ListItemModel(child, this);
                }
            }
            return null;
        }

        public bool hasHeaderAction()
        {
            return getHeaderActionTarget().Length > 0;
        }

        public string getHeaderActionTarget()
        {
            return node.getAttribute("header_action_target", string.Empty);
        }

        /// <summary>
        /// Looks up the view that the header action opens. A gallery gets the gallery overlay, and
        /// a map or a special list flagged as a map gets the map overlay. Any other view, or no
        /// header action, gives an empty string.
        /// </summary>
        public string getHeaderActionOverlay()
        {
            if (!hasHeaderAction())
            {
                return string.Empty;
            }
            PageModel pageModel = AppModel.CurrentApp.lookupView(getHeaderActionTarget());
            if (pageModel is GalleryViewModel)
            {
                return AppModel.CurrentApp.getGalleryHeaderOverlay();
            }
            if (pageModel is MapModel || (pageModel is SpecialListViewModel && ((SpecialListViewModel)pageModel).isMap()))
            {
                return AppModel.CurrentApp.getMapHeaderOverlay();
            }
            return string.Empty;
        }

        public string getHeaderImage()
        {
            return node.getAttribute("image", string.Empty);
        }

        public string getHeader()
        {
            return node.getAttribute("header_line", string.Empty);
        }

        public string getSubHeader()
        {
            return node.getAttribute("subheader_line", string.Empty);
        }

        public bool hasHeaderImage()
        {
            return node.hasNonEmptyAttribute("image");
        }

        public bool hasHeader()
        {
            return node.hasNonEmptyAttribute("header_line");
        }

        public bool hasSubHeader()
        {
            return node.hasNonEmptyAttribute("subheader_line");
        }

        public string getHeaderDetailActionTarget()
        {
            return node.getNonEmptyAttribute("header_detail_button_action_target");
        }

        public String getHeaderDetailImage()
        {
            return node.getNonEmptyAttribute("header_detail_button_icon");
        }

        /// <summary>
        /// Alignment defaults to "left" when absent, so only the left check is true then. An
        /// unknown value makes all three checks false.
        /// </summary>
        public bool isSubHeaderCenterAlignment()
        {
            return node.getAttribute("subheader_align", "left").Equals("center");
        }

        public bool isSubHeaderRightAlignment()
        {
            return node.getAttribute("subheader_align", "left").Equals("right");
        }

        public bool isSubHeaderLeftAlignment()
        {
            return node.getAttribute("subheader_align", "left").Equals("left");
        }

        public bool isHeaderCenterAlignment()
        {
            return node.getAttribute("header_align", "left").Equals("center");
        }

        public bool isHeaderRightAlignment()
        {
            return node.getAttribute("header_align", "left").Equals("right");
        }

        public bool isHeaderLeftAlignment()
        {
            return node.getAttribute("header_align", "left").Equals("left");
        }

        public string getHeaderFont()
        {
            return node.getNonEmptyAttribute("custom_header_font");
        }

        public string getSubHeaderFont()
        {
            return node.getNonEmptyAttribute("custom_subheader_font");
        }

        public bool isGrid()
        {
            return node.isEnabled("grid");
        }

        public bool isTGrid()
        {
            return node.isEnabled("tgrid");
        }

        /// <summary>
        /// Grid labels, and vertical tgrid scrolling below, stay on unless the attribute is set to
        /// something other than "1".
        /// </summary>
        public bool hasGridlabel()
        {
            return node.getAttribute("grid_label", "1").Equals("1");
        }

        public bool isVerticalGridScroll()
        {
            return node.getAttribute("tgrid_vertical", "1").Equals("1");
        }

        /// <summary>
        /// defaultColumns is used when grid_columns is absent or empty. A non-numeric value makes
        /// Convert.ToInt32 throw FormatException.
        /// </summary>
        public int getGridColumns(String defaultColumns = "4")
        {
            return Convert.ToInt32(node.hasNonEmptyAttribute("grid_columns") ? node.getAttribute("grid_columns") : defaultColumns);
        }

        public bool hasGridImage()
        {
            return node.hasNonEmptyAttribute("grid_background_image");
        }

        public string getGridImage()
        {
            return node.getNonEmptyAttribute("grid_background_image");
        }

        public Android.Graphics.Color getTgridSelectColor()
        {
            return node.getColor("tgrid_select_color");
        }

        public Android.Graphics.Color getHeaderBackgroundColor()
        {
            return node.getColor("header_background_color");
        }

        public Android.Graphics.Color getHeaderForegroundColor()
        {
            return node.getColor("header_line_foreground_color");
        }

        public Android.Graphics.Color getSubHeaderForegroundColor()
        {
            return node.getColor("subheader_line_foreground_color");
        }

        public bool hasHeaderBackgroundColor()
        {
            return node.hasNonEmptyAttribute("header_background_color");
        }

        public bool hasHeaderForegroundColor()
        {
            return node.hasNonEmptyAttribute("header_line_foreground_color");
        }

        public bool hasSubHeaderForegroundColor()
        {
            return node.hasNonEmptyAttribute("subheader_line_foreground_color");
        }

        public bool hasItemGradient()
        {
            String att = "itemgradient";
            return node.hasNonEmptyAttribute(att);
        }

        /// <summary>
        /// Builds a gradient drawable from the colors read from the itemgradient attribute;
        /// hasItemGradient tells whether that attribute is set.
        /// </summary>
        public Android.Graphics.Drawables.Drawable getItemGradient()
        {
            String att = "itemgradient";
            Android.Graphics.Color[] colors = node.getColors(att);
            return ImageUtils.createGradientDrawable(colors);
        }
    }

}
