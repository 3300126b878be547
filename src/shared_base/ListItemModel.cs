/*
 * Represents one entry of a list view, read from its XML node: title and subtext, grid placement,
 * image, badge and gradient. Items can be chained to their neighbours with connect. An item whose
 * action points at a subapp that is not yet available uses a separate download icon, and
 * getSubappDownloadOverlayIconName derives that icon's file name from the normal one. When no
 * image attribute is set, the image is taken from the list icon of the view the action targets.
 */
using System;
using System.Xml;
using Android.Graphics;
using Android.Graphics.Drawables;
using dradavex.android;
using System.Collections.Generic;
using Android.Util;

namespace shared_base
{
    /// <summary>
    /// A list item as part of a ListViewModel. Can trigger an action.
    /// </summary>
    public class ListItemModel : PageItemModel
    {
        private ListViewModel parentModel;

        public ListItemModel(XmlNode node, ListViewModel parentModel)
            : base(node,parentModel)
        {
            this.parentModel = parentModel;
        }

        /// <summary>
        /// Neighbour links filled in by connect. They are null at the ends of the list and before
        /// connect is called.
        /// </summary>
        public ListItemModel Previous { get; set; }
        public ListItemModel Next { get; set; }

        /// <summary>
        /// Links every item to its neighbours in list order. For A, B, C this gives A.Next = B,
        /// B.Previous = A, B.Next = C and C.Previous = B, with null at both ends. A null or empty
        /// list is left alone.
        /// </summary>
        public static void connect(List<ListItemModel> items)
        {
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].Previous = (i > 0) ? items[i - 1] : null;
                    items[i].Next = (i < items.Count - 1) ? items[i + 1] : null;
                }
            }
        }

        string badge;
        public string Badge
        {
            // Until a badge is assigned, the action hint serves as the badge. Assigning null
            // restores that fallback.
            get { return badge == null ? getActionHint() : badge; }
            set { badge = value; }
        }

        public ListViewModel getParentModel()
        {
            return parentModel;
        }

        public string getGridText()
        {            
            return node.getAttribute("grid_text", string.Empty);
        }

        public bool hasSubText()
        {
            return node.hasNonEmptyAttribute("subtext");
        }

        /// <summary>
        /// Returns whether this list item refers to a subapp association that can install
        /// the new app version data.
        /// </summary>
        /// <remarks>Not worth the hassle to create a new ListItemModel impl </remarks>
        public bool requiresSubappDownloadOverlay()
        {
            // Requires an action whose target starts with SUBAPP: and a subapp that the state
            // reports as not available.
            return hasAction() && getActionTarget().StartsWith("SUBAPP:") && !State.getState().subappAvailable(getActionTarget());
        }

        /// <summary>
        /// Converts an item image name into the corresponding file name for the download icon state.
        /// </summary>
        public static string getSubappDownloadOverlayIconName(string normalIcon)
        {
            // The name must contain a dot. For "icon.png" the suffix goes before the last dot,
            // giving "icon_subappinstall.png". Without a dot, LastIndexOf returns -1 and Substring
            // throws.
            int insertionPoint = normalIcon.LastIndexOf('.');
            return normalIcon.Substring(0, insertionPoint) + "_subappinstall" + normalIcon.Substring(insertionPoint);
        }
        
        public virtual int getPriority()
        {
            return 0;
        }

        public string getImageName()
        {
            // Attributes are tried in the order image, icon, list_icon, grid_image, and the first
            // non-empty one wins.
            string imageName = node.getNonEmptyAttribute("image");           
            if (imageName == null)
            {
                imageName = node.getNonEmptyAttribute("icon");
            }  
            if (imageName == null)
            {
                imageName = node.getNonEmptyAttribute("list_icon");
            }
            if (imageName == null)
            {
                imageName = node.getNonEmptyAttribute("grid_image");
            }                        
            if (imageName == null)
            {
                // no image? try the target and use their icon if any
                string action_target = getActionTarget();
                if (action_target != null)
                {
                    // Falls back to the list icon of the target view. An unknown target leaves the
                    // result null.
                    PageModel target_view_model = AppModel.CurrentApp.lookupView(action_target);
                    if (target_view_model != null)
                    {
                        imageName = target_view_model.getListIcon();
                    }
                }
            }       
            return imageName;
        }

        public int getGridWidth()
        {
            // Grid size defaults to 1 by 1 and position to 0,0. Non-numeric attribute values make
            // Convert.ToInt32 throw.
            return System.Convert.ToInt32(node.getAttribute("grid_width", "1"));
        }

        public int getGridHeight()
        {
            return System.Convert.ToInt32(node.getAttribute("grid_height", "1"));
        }

        public int getGridX()
        {
            return System.Convert.ToInt32(node.getAttribute("grid_x", "0"));
        }

        public int getGridY()
        {
            return System.Convert.ToInt32(node.getAttribute("grid_y","0"));
        }

        public bool hasImage()
        {
            // Includes the fallbacks of getImageName, so this can be true without any image
            // attribute when the action target has a list icon.
            return getImageName() != null;
        }

        public bool hasGridImage()
        {
            return getGridImage() != null;
        }

        public string getGridImage()
        {            
            return node.getNonEmptyAttribute("grid_image");
        }

        public virtual string Title
        {
            get { return node.getText(); }
        }

        public virtual string SubTitle
        {
            get { return node.getAttribute("subtext", string.Empty); }
        }

        /// <summary>
        /// Exposes the item itself as a property.
        /// </summary>
        public ListItemModel ListItem
        {
            get
            {
                return this;
            }
        }

        public bool hasItemGradient()
        {
            string key = "itemgradient";
            return node.hasNonEmptyAttribute(key);
        }

        public Android.Graphics.Drawables.Drawable getItemGradient()
        {
            string key = "itemgradient";
            // Colors come from the itemgradient attribute; check hasItemGradient before building
            // the drawable.
            Color[] colors = node.getColors(key);
            return ImageUtils.createGradientDrawable(colors);
        }
    }
}
